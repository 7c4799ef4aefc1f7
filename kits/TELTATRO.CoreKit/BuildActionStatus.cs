namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The state of a step of a build (compiling, publishing): both the states a build goes through
    /// (NotStarted, Started, Complete, Error, the Publish ones, Cancelled) and those of a step's progress
    /// (Queued, Pending, Postponed, Running, Success, CacheValid).
    /// </summary>
    public enum BuildActionStatus
    {
        Unknown,
        NotStarted,
        Started,
        Complete,
        Error,
        PublishStarted,
        PublishComplete,
        PublishError,
        CancelRequested,
        Cancelled,
        Queued,
        Pending,
        Postponed,
        Running,
        Success,
        CacheValid
    }
}
