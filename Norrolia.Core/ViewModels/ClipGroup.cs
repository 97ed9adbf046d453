/*
 * Groups ClipItem objects under a fixed string key in an observable collection that starts with
 * the supplied items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Norrolia.Core.Models;

namespace Norrolia.Core.ViewModels;

public class ClipGroup : ObservableCollection<ClipItem>
{
    private readonly string _key;

    public ClipGroup(string key, IEnumerable<ClipItem> items) : base(items)
    {
        _key = key;
    }

    public string Key => _key;
}
