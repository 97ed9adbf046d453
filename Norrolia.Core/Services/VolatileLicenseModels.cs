namespace Norrolia.Core.Services;

/// <summary>
/// Reply of the license server to "activate". Read with case-insensitive names; a missing member
/// keeps its default, so an empty reply reads as not valid.
/// </summary>
public sealed class VolatileActivateResponse
{
    public bool Valid { get; set; }
    public string? Reason { get; set; }
    /// <summary>
    /// The payload JSON exactly as signed; it is trusted only once <see cref="Signature"/> verifies.
    /// </summary>
    public string? SignedPayload { get; set; }
    public string? Signature { get; set; }
}

/// <summary>
/// Signed payload inside <see cref="VolatileActivateResponse.SignedPayload"/>.
/// </summary>
public sealed class VolatilePayload
{
    /// <summary>
    /// 0 when absent, which maps to the free tier.
    /// </summary>
    public int ProductID { get; set; }
    public string? HWID { get; set; }
    /// <summary>
    /// Milliseconds since the Unix epoch; null when the license does not expire.
    /// </summary>
    public long? ExpiresAt { get; set; }
    public string? InstanceID { get; set; }
}
