/// <summary>
/// HasState reports whether GetState has something to return; Reset clears it.
/// </summary>
internal interface IStateProvider
{
    bool HasState();
    object GetState();
    void Reset();
}
