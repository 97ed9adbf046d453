/*
 * Carries an activation outcome: Ok records success with the granted tier, and Fail records a
 * message while Tier keeps its Free default.
 */
namespace Norrolia.Core.Services;

public class LicenseActivationResult
{
    public bool Success { get; set; }
    public string Tier { get; set; } = LicenseTiers.Free;
    public string ErrorMessage { get; set; } = string.Empty;

    public static LicenseActivationResult Ok(string tier)
        => new() { Success = true, Tier = tier };

    public static LicenseActivationResult Fail(string message)
        => new() { Success = false, ErrorMessage = message };
}
