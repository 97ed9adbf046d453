/*
 * Describes one clip as written to a backup's JSON; fixed property names keep the stored keys
 * stable if the C# properties are renamed.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;
using Norrolia.Core.Models;

namespace Norrolia.Core.Services;

/// <summary>
/// Clip tel qu'enregistré dans une sauvegarde.
/// </summary>
public sealed class BackupClip
{
    [JsonPropertyName("Content")]
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// Kept as text rather than DateTime, so serialization does not check or convert its format.
    /// </summary>
    [JsonPropertyName("TimestampUtc")]
    public string TimestampUtc { get; set; } = string.Empty;

    [JsonPropertyName("IsPinned")]
    public bool IsPinned { get; set; }

    [JsonPropertyName("IsSensitive")]
    public bool IsSensitive { get; set; }

    [JsonPropertyName("SensitiveType")]
    public string SensitiveType { get; set; } = string.Empty;
}
