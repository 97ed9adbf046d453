/// <summary>
/// Stored as int, so 0 and 1 are the only named values.
/// </summary>
public enum AccessMode : int
{
    Access = 0,
    Secure = 1,
}
