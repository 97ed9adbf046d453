/*
 * Collects copied text into a list of up to 20 entries while stack mode is active, and hands it
 * back one entry at a time or all joined at once. Pop takes the newest entry when Mode is LIFO and
 * the oldest otherwise. Turning the mode on needs HasProAccess to return true and empties the
 * list. Popping the last item, PopAll and Clear turn the mode off again. ItemPushed reports the
 * count after each push or removal.
 */
namespace Norrolia.Core.Services;

using System.Collections.Generic;

// LIFO/FIFO clipboard stack with mode switching.
public class ClipStackService()
{
    public static Func<bool>? HasProAccess { get; set; }
    public event Action<bool>? StackModeChanged;
    public event Action<int>? ItemPushed;
    public event Action? StackCleared;

    private readonly List<string> stack = [];
    public int Count => stack.Count;

    private bool isActive;
    private ClipStackMode mode;

    public ClipStackMode Mode { get => mode; set => mode = value; }
    /// <summary>
    /// A null HasProAccess counts as no access, so activation is silently ignored; StackModeChanged
    /// fires only when the value actually changes.
    /// </summary>
    public bool IsActive { get => isActive; set { if (value && !(HasProAccess?.Invoke() ?? false)) return; if (isActive != value) { isActive = value; if (isActive) stack.Clear(); StackModeChanged?.Invoke(isActive); } } }

    public void Toggle() => IsActive = !IsActive;

    public ClipStackService Push(string text)
    {
        if (!IsActive || string.IsNullOrWhiteSpace(text))
            return this;

        // Avoid duplicate consecutive entries
        if (stack.Count > 0 && stack.Last() == text)
            return this;

        // Cap stack size at 20
        int maxSize = 20;
        // Trimming drops index 0, the oldest entry, in either mode; e.g. a 21st push removes the
        // first item so Count stays 20.
        if (stack.Count >= maxSize)
            stack.RemoveAt(0);

        stack.Add(text);
        ItemPushed?.Invoke(stack.Count);
        return this;
    }

    public string Pop()
    {
        if (stack.Count == 0)
            return string.Empty;

        string item;
        if (Mode == ClipStackMode.LIFO)
        {
            int lastIndex = stack.Count - 1;
            item = stack[lastIndex];
            stack.RemoveAt(lastIndex);
        }
        else // FIFO
        {
            item = stack[0];
            stack.RemoveAt(0);
        }

        ItemPushed?.Invoke(stack.Count);

        // Auto-disable stack mode when empty
        if (stack.Count == 0 && IsActive)
            IsActive = false;

        return item;
    }

    public string? Peek()
    {
        if (stack.Count == 0)
            return null;

        return Mode == ClipStackMode.LIFO
            ? stack[^1]
            : stack[0];
    }

    public List<string> PeekAll() => new(stack);

    public string PopAll()
    {
        if (stack.Count == 0)
            return string.Empty;

        // Joins entries oldest to newest regardless of Mode; an empty stack returns an empty
        // string and leaves the mode unchanged.
        var all = string.Join(Environment.NewLine, stack);
        stack.Clear();
        IsActive = false;
        ItemPushed?.Invoke(0);
        StackCleared?.Invoke();
        return all;
    }

    public ClipStackService Clear()
    {
        stack.Clear();
        IsActive = false;
        ItemPushed?.Invoke(0);
        StackCleared?.Invoke();
        return this;
    }

    public List<string> GetStack() => PeekAll();
}
