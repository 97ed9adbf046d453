/*
 * Caches clip and snippet lists behind a validity flag: both getters return null until Update
 * stores them, and Invalidate clears them and raises Invalidated.
 */
using Norrolia.Core.Models;

namespace Norrolia.Core.Services;

public class ClipCacheService
{
    public event EventHandler? Invalidated;

    private List<ClipItem>? clips;
    private List<SnippetItem>? snippets;
    private bool valid;

    public bool IsValid => valid;
    private void SetValid(bool v) => valid = v;

    public List<ClipItem>? Clips => IsValid ? clips : null;
    public List<SnippetItem>? Snippets => IsValid ? snippets : null;

    public void Update(List<ClipItem> clips, List<SnippetItem> snippets)
    {
        this.clips = clips;
        this.snippets = snippets;
        SetValid(true);
    }

    public void Invalidate()
    {
        // The early return makes Invalidated fire only once per switch from valid to invalid.
        if (!IsValid) return;
        SetValid(false);
        this.clips = null;
        this.snippets = null;
        Invalidated?.Invoke(this, EventArgs.Empty);
    }
}
