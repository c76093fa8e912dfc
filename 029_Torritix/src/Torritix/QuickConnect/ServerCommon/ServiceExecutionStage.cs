namespace Torritix.QuickConnect.ServerCommon
{
    /// <summary>
    /// Stages of a server's life reported through ServiceExecutionEventArgs.
    /// </summary>
    public enum ServiceExecutionStage
    {
        Initializing,
        EnvironmentConfiguration,
        Initialization,
        Started,
        Running,
        StartingFailed,
        ExecutionFailed,
        ExecutionStopping,
        Stopped
    }
}
