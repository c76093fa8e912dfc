/*
 * Options for target wrappers: async overflow handling, log-on and impersonation.
 */
namespace NLog.Targets.Wrappers
{
    public enum AsyncTargetWrapperOverflowAction
    {
        Grow,
        Discard,
        Block,
    }

    public enum LogOnProviderType
    {
        Default = 0,
    }

    public enum SecurityImpersonationLevel
    {
        Anonymous = 0,
        Identification = 1,
        Impersonation = 2,
        Delegation = 3,
    }

    /// <summary>
    /// Values are explicit and skip 0, 1, 6 and 7, so default(SecurityLogOnType) is 0 and matches
    /// no named member.
    /// </summary>
    public enum SecurityLogOnType
    {
        Interactive = 2,
        Network = 3,
        Batch = 4,
        Service = 5,
        NetworkClearText = 8,
        NewCredentials = 9,
    }
}
