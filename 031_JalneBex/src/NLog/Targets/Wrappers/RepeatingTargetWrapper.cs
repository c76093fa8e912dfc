using NLog.Common;

namespace NLog.Targets.Wrappers;

/// <summary>
/// Repeats each log event the specified number of times.
/// </summary>
/// <seealso href="https://github.com/NLog/NLog/wiki/RepeatingWrapper-target">Documentation on NLog Wiki</seealso>
/// <example>
/// <p>
/// This configuration file will repeat each log message 3 times.
/// </p>
/// <code lang="XML" source="examples/targets/Configuration File/Repeating/NLog.config" />
/// <p>
/// To set up the log target programmatically you could call  as follows:
/// </p>
/// <p>
/// This configuration will repeat each log message 3 times:
/// </p>
/// <code lang="C#" source="examples/targets/Configuration API/Repeating/Simple/Example.cs" />
/// <p>
/// This configuration will repeat each log message 2 times - then try the other attempts if failed:
/// </p>
/// <code lang="C#" source="examples/targets/Configuration API/Repeating/UsingFallback/Example.cs" />
/// </example>
[Target("RepeatingWrapper", IsWrapper = true)]
public class RepeatingTargetWrapper : WrapperTargetBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RepeatingTargetWrapper" /> class.
    /// </summary>
    public RepeatingTargetWrapper()
        : this(null, 3)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RepeatingTargetWrapper" /> class.
    /// </summary>
    /// <param name="wrappedTarget">The wrapped target.</param>
    /// <param name="repeatCount">The retry count.</param>
    public RepeatingTargetWrapper(Target? wrappedTarget, int repeatCount)
    {
        WrappedTarget = wrappedTarget;
        // RepeatCount is stored as given, with no range check here.
        RepeatCount = repeatCount;
    }

    /// <summary>
    /// Gets or sets the number of times in which we will repeat to attempt the write
    /// </summary>
    /// <docgen category='Wrapper Options' order='10' />
    [System.ComponentModel.DefaultValue(3)]
    public int RepeatCount
    {
        get; set;
    }

    /// <summary>
    /// Writes the specified log event to the wrapped target by
    /// repeating the log event the configured number of times.
    /// </summary>
    /// <param name="logEvent">Log event.</param>
    /// <remarks>
    /// Typically it will be used in debugging, it is unlikely you would use
    /// this is in a production environment.
    /// </remarks>
    protected override void Write(AsyncLogEventInfo logEvent)
    {
        // The caller's continuation goes to AsyncHelpers.Repeat, not to the wrapped target, so it
        // is signalled once for the whole series rather than once per copy. Each copy gets its own
        // continuation. WrappedTarget must be set before the first write, because the
        // parameterless constructor leaves it null.
        AsyncHelpers.Repeat(RepeatCount, logEvent.Continuation, cont => WrappedTarget!.WriteAsyncLogEvent(logEvent.LogEvent.WithContinuation(cont)));
    }
}
