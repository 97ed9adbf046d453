/*
 * Three model classes with identical fields describe a clipboard entry shown in the list, kept in
 * the library, or held as sensitive. Each new instance gets a fresh Guid and a UTC creation time.
 * The classes differ only in SecureItem starting with IsSecure set to true.
 */
namespace Norrolia.Core.Models;

/// <summary>
/// Represents an item displayed inside the list.
/// </summary>
public sealed class ClipboardItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string ContentText { get; set; } = string.Empty;
    public ClipboardContentType ContentType { get; set; } = ClipboardContentType.Text;
    /// <summary>
    /// This is UTC time, unlike SecureNote.CreatedAt, which uses local time; convert one before
    /// comparing the two.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public bool IsPinned { get; set; }
    public bool IsSecure { get; set; }
    /// <summary>
    /// Nullable, so it stays null unless a caller sets it; check it before use.
    /// </summary>
    public string? FilePath { get; set; }
}

/// <summary>
/// Represents an item stored permanently in the user's library.
/// </summary>
public sealed class SavedItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string ContentText { get; set; } = string.Empty;
    public ClipboardContentType ContentType { get; set; } = ClipboardContentType.Text;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public bool IsPinned { get; set; }
    public bool IsSecure { get; set; }
    public string? FilePath { get; set; }
}

/// <summary>
/// Represents a secure/sensitive item.
/// </summary>
public sealed class SecureItem
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string ContentText { get; set; } = string.Empty;
    public ClipboardContentType ContentType { get; set; } = ClipboardContentType.Text;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public bool IsPinned { get; set; }
    /// <summary>
    /// Defaults to true here, whereas ClipboardItem and SavedItem default to false.
    /// </summary>
    public bool IsSecure { get; set; } = true;
    public string? FilePath { get; set; }
}
