using System.Text.Json.Serialization;
using Norrolia.Core.Models;

namespace Norrolia.Core.Services;

/// <summary>
/// Property names are pinned so renaming C# members does not change the file format.
/// </summary>
public sealed class VaultBackupRoot
{
    /// <summary>
    /// The Kind that export writes and import demands; any other Kind is a foreign file.
    /// </summary>
    public const string CanonicalKind = "Norrolia.PlainBackup";

    [JsonPropertyName("Kind")]
    public string Kind { get; set; } = CanonicalKind;

    [JsonPropertyName("Schema")]
    public int Schema { get; set; } = 1;

    [JsonPropertyName("CreatedUtc")]
    public string CreatedUtc { get; set; } = string.Empty;

    [JsonPropertyName("AppVersion")]
    public string AppVersion { get; set; } = string.Empty;

    [JsonPropertyName("Notes")]
    public List<VaultBackupNote> Notes { get; set; } = new();
}

public sealed class VaultBackupNote
{
    [JsonPropertyName("Title")]
    public string Title { get; set; } = string.Empty;

    [JsonPropertyName("Content")]
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// New notes get the confidential-note category when the file has no Category.
    /// </summary>
    [JsonPropertyName("Category")]
    public string Category { get; set; } = SecureNote.CategoryToString(SecureNoteCategory.NoteConfidentielle);

    [JsonPropertyName("CreatedAtUtc")]
    public string CreatedAtUtc { get; set; } = string.Empty;
}
