internal interface IShutdownable
{
    /// <summary>
    /// Called to stop the implementer; the contract sets no rule on repeated calls.
    /// </summary>
    void Shutdown();
}
