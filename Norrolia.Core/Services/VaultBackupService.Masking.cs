namespace Norrolia.Core.Services;

public sealed partial class VaultBackupService
{
    /// <summary>
    /// What a note's Content holds while it is masked in the view. Export refuses a note equal to
    /// it, so the placeholder is never written in place of the real content.
    /// </summary>
    private const string MaskedCredentialIndicator = "●●●●●●●●";
}
