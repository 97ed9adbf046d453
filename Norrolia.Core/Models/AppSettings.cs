/*
 * Holds the user settings as a plain object for System.Text.Json. Each property carries a
 * JsonPropertyName that pins its JSON key, and the initializers supply the value kept when a key
 * is missing from the stored JSON. Nothing here validates or clamps values, so whatever the JSON
 * holds is kept as is. ShouldAutoEncrypt maps a sensitive type name to its AutoEncrypt flag by
 * exact, case-sensitive match. A null or unmatched name, such as "Email" or "iban", falls to the
 * default arm and returns true.
 */
using System.Text.Json.Serialization;

namespace Norrolia.Core.Models;

public class AppSettings
{
    [JsonPropertyName("StartWithWindows")]
    public bool StartWithWindows { get; set; } = true;

    [JsonPropertyName("LicenseTier")]
    public string LicenseTier { get; set; } = "Free";

    [JsonPropertyName("AppTheme")]
    public string AppTheme { get; set; } = "Blue";

    [JsonPropertyName("SelectedDesign")]
    public string SelectedDesign { get; set; } = "Aero";

    [JsonPropertyName("Language")]
    public string Language { get; set; } = "fr";

    /// <summary>
    /// With no initializer, this flag and GroupPinnedInAllTab are false when their keys are absent,
    /// unlike GroupPinnedInTypedTabs, which starts true.
    /// </summary>
    [JsonPropertyName("TimelineModeEnabled")]
    public bool TimelineModeEnabled { get; set; }

    [JsonPropertyName("GroupPinnedInAllTab")]
    public bool GroupPinnedInAllTab { get; set; }

    [JsonPropertyName("GroupPinnedInTypedTabs")]
    public bool GroupPinnedInTypedTabs { get; set; } = true;

    [JsonPropertyName("HistoryLimit")]
    public int HistoryLimit { get; set; } = 100;

    [JsonPropertyName("SensitiveClipClearDelaySeconds")]
    public int SensitiveClipClearDelaySeconds { get; set; } = 30;

    /// <summary>
    /// The shortcut is kept as one upper-case, plus-joined string and is not parsed or checked in
    /// this class.
    /// </summary>
    [JsonPropertyName("QPWShortcut")]
    public string QPWShortcut { get; set; } = "CTRL+SHIFT+SPACE";

    [JsonPropertyName("ClipStackShortcut")]
    public string ClipStackShortcut { get; set; } = "CTRL+SHIFT+B";

    /// <summary>
    /// Defaults to 120 seconds, that is two minutes.
    /// </summary>
    [JsonPropertyName("VaultAutoLockTimeoutSeconds")]
    public int VaultAutoLockTimeoutSeconds { get; set; } = 120;

    [JsonPropertyName("WindowsHelloEnabled")]
    public bool WindowsHelloEnabled { get; set; } = true;

    /// <summary>
    /// Empty string rather than null, so JSON without this key still gives a non-null hint.
    /// </summary>
    [JsonPropertyName("VaultPasswordHint")]
    public string VaultPasswordHint { get; set; } = string.Empty;

    [JsonPropertyName("QPWAlwaysOnTop")]
    public bool QPWAlwaysOnTop { get; set; } = true;

    /// <summary>
    /// A plain int with no initializer, so it reads 0 when the key is absent.
    /// </summary>
    [JsonPropertyName("ClipStackMode")]
    public int ClipStackMode { get; set; }

    // ── Rétention automatique ─────────────────────────────────────────────────
    [JsonPropertyName("RetentionDays")]
    public int RetentionDays { get; set; } = 30;

    // ── Exclusions par application ────────────────────────────────────────────────
    [JsonPropertyName("ExcludedApps")]
    public string ExcludedApps { get; set; } = string.Empty;

    // ── Chiffrement automatique (Vault) ───────────────────────────────────────────
    [JsonPropertyName("AutoEncryptMotDePasse")]
    public bool AutoEncryptMotDePasse { get; set; } = true;

    [JsonPropertyName("AutoEncryptCleApi")]
    public bool AutoEncryptCleApi { get; set; } = true;

    [JsonPropertyName("AutoEncryptIBAN")]
    public bool AutoEncryptIBAN { get; set; } = true;

    [JsonPropertyName("AutoEncryptCarteBancaire")]
    public bool AutoEncryptCarteBancaire { get; set; } = true;

    [JsonPropertyName("AutoEncryptTokenCrypto")]
    public bool AutoEncryptTokenCrypto { get; set; } = true;

    /// <summary>
    /// From here the flags default to false, unlike the five above, so ShouldAutoEncrypt returns
    /// false for LicenceLogiciel, CodeWiFi and NoteConfidentielle until they are turned on.
    /// </summary>
    [JsonPropertyName("AutoEncryptLicenceLogiciel")]
    public bool AutoEncryptLicenceLogiciel { get; set; } = false;

    [JsonPropertyName("AutoEncryptCodeWiFi")]
    public bool AutoEncryptCodeWiFi { get; set; } = false;

    [JsonPropertyName("AutoEncryptNoteConfidentielle")]
    public bool AutoEncryptNoteConfidentielle { get; set; } = false;

    /// <summary>Retourne true si le type sensible doit être chiffré automatiquement.</summary>
    public bool ShouldAutoEncrypt(string sensitiveType) => sensitiveType switch
    {
        "MotDePasse" => AutoEncryptMotDePasse,
        "CleApi" => AutoEncryptCleApi,
        "IBAN" => AutoEncryptIBAN,
        "CarteBancaire" => AutoEncryptCarteBancaire,
        "TokenCrypto" => AutoEncryptTokenCrypto,
        "LicenceLogiciel" => AutoEncryptLicenceLogiciel,
        "CodeWiFi" => AutoEncryptCodeWiFi,
        "NoteConfidentielle" => AutoEncryptNoteConfidentielle,
        _ => true
    };
}
