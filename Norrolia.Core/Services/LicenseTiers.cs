namespace Norrolia.Core.Services;

/// <summary>
/// Tier names of a license. Free is the same text as the default of
/// <see cref="Models.AppSettings.LicenseTier"/>, so the tier copied into the settings and the
/// settings file agree.
/// </summary>
public static class LicenseTiers
{
    public const string Free = "Free";
    public const string Pro = "Pro";
    public const string Ultimate = "Ultimate";
}
