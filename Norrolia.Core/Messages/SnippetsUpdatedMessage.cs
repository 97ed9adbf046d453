using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Norrolia.Core.Messages;

/// <summary>
/// Message : notifie les listeners que les snippets ont changé.
/// </summary>
public class SnippetsUpdatedMessage
    : ValueChangedMessage<Dictionary<string, string>>
{
    /// <summary>
    /// Listeners read this dictionary through Value.
    /// </summary>
    public SnippetsUpdatedMessage(Dictionary<string, string> value)
        : base(value) { }
}
