/*
 * Outcome of vault setup: success, hash and Base64 salt to persist, or error.
 */
namespace Norrolia.Core;

public sealed class VaultSetupResult
{
    public bool Success { get; init; }
    public string? PasswordHash { get; init; }
    public string? SaltBase64 { get; init; }
    public string? ErrorMessage { get; init; }
}
