namespace alroVel.Api
{
    /// <summary>
    /// State of a server-side job as /async/state names it.
    /// </summary>
    public enum dravivioApiAsyncState
    {
        Pending,
        Running,
        Succeeded,
        Failed
    }
}
