/*
 * Holds the saved license state as JSON, including the four stored fingerprint hashes and the
 * signed payload, and derives grace-period and fingerprint views from it; the derived properties
 * carry JsonIgnore so they are never written.
 */
namespace Norrolia.Core.Services;

using System.Text.Json.Serialization;

public class LicenseData
{
    [JsonPropertyName("LicenseKey")]
    public string LicenseKey { get; set; } = string.Empty;

    [JsonPropertyName("Tier")]
    public string Tier { get; set; } = LicenseTiers.Free;

    [JsonPropertyName("InstanceId")]
    public string InstanceId { get; set; } = string.Empty;

    [JsonPropertyName("CustomerEmail")]
    public string CustomerEmail { get; set; } = string.Empty;

    [JsonPropertyName("LastValidatedAt")]
    public DateTime? LastValidatedAt { get; set; }

    [JsonPropertyName("ExpiresAt")]
    public DateTime? ExpiresAt { get; set; }

    [JsonPropertyName("HwidCpu")]
    public string HwidCpu { get; set; } = string.Empty;

    [JsonPropertyName("HwidSmbios")]
    public string HwidSmbios { get; set; } = string.Empty;

    [JsonPropertyName("HwidVolume")]
    public string HwidVolume { get; set; } = string.Empty;

    [JsonPropertyName("HwidMac")]
    public string HwidMac { get; set; } = string.Empty;

    [JsonPropertyName("BinaryHash")]
    public string? BinaryHash { get; set; } = string.Empty;

    [JsonPropertyName("SignedPayload")]
    public string SignedPayload { get; set; } = string.Empty;

    [JsonPropertyName("PayloadSignature")]
    public string PayloadSignature { get; set; } = string.Empty;

    [JsonPropertyName("HwidSent")]
    public string HwidSent { get; set; } = string.Empty;

    [JsonIgnore]
    public int GraceDaysRemaining
    {
        get
        {
            if (LastValidatedAt == null)
                return 0;
            // Whole days are truncated, so a validation 10.9 days ago counts as 10 and leaves 20;
            // LastValidatedAt is compared with UtcNow, so it is expected in UTC, and a missing
            // date means no grace.
            var daysSince = (int)(DateTime.UtcNow - LastValidatedAt.Value).TotalDays;
            return Math.Max(0, 30 - daysSince);
        }
    }

    [JsonIgnore]
    public bool IsInGracePeriod => GraceDaysRemaining > 0;

    /// <summary>
    /// Builds a new HwidComponents on each read, with its Real flags left at their true defaults,
    /// so it can be passed to HwidService.CountMatches against a fresh reading.
    /// </summary>
    [JsonIgnore]
    public HwidComponents StoredHwid => new()
    {
        Cpu = HwidCpu,
        Smbios = HwidSmbios,
        Volume = HwidVolume,
        Mac = HwidMac
    };

    [JsonIgnore]
    public bool HasHwid => !string.IsNullOrEmpty(HwidCpu)
        && !string.IsNullOrEmpty(HwidSmbios)
        && !string.IsNullOrEmpty(HwidVolume)
        && !string.IsNullOrEmpty(HwidMac);
}
