using System.Threading;
using NLog.Common;

namespace NLog.Targets.Wrappers;

/// <summary>
/// Provides ability to repeat the call to underlying target if the call failed.
/// </summary>
/// <seealso href="https://github.com/NLog/NLog/wiki/RetryingWrapper-target">Documentation on NLog Wiki</seealso>
/// <example>
/// <p>
/// This configuration file will retry to write up to 3 times if it failed.
/// It will pause for 0.1 seconds before retrying
/// </p>
/// <code lang="XML" source="examples/targets/Configuration File/Repeating/NLog.config" />
/// <p>
/// To set up the log target programmatically you could call  as follows:
/// </p>
/// <p>
/// This configuration will retry the logging to mytarget within 3 attempts, pausing 0.1 seconds between retries.
/// </p>
/// <code lang="C#" source="examples/targets/Configuration API/Repeating/Simple/Example.cs" />
/// <p>
/// This configuration will retry 3 times before failing - then try the other attempts.
/// </p>
/// <code lang="C#" source="examples/targets/Configuration API/Repeating/UsingFallback/Example.cs" />
/// </example>
[Target("RetryingWrapper", IsWrapper = true)]
public class RetryingTargetWrapper : WrapperTargetBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RetryingTargetWrapper" /> class.
    /// </summary>
    public RetryingTargetWrapper()
        : this(null, 3, 100)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RetryingTargetWrapper" /> class.
    /// </summary>
    /// <param name="wrappedTarget">The wrapped target.</param>
    /// <param name="retryCount">The retry count.</param>
    /// <param name="retryDelayMilliseconds">The retry delay milliseconds.</param>
    public RetryingTargetWrapper(Target wrappedTarget, int retryCount, int retryDelayMilliseconds)
    {
        WrappedTarget = wrappedTarget;
        RetryCount = retryCount;
        RetryDelayMilliseconds = retryDelayMilliseconds;
    }

    /// <summary>
    /// Gets or sets the number of retries that should be attempted on the wrapped target in case of a failure.
    /// </summary>
    /// <docgen category='Wrapper Options' order='10' />
    [System.ComponentModel.DefaultValue(3)]
    public int RetryCount
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the time to wait between retries in milliseconds.
    /// </summary>
    /// <docgen category='Wrapper Options' order='11' />
    [System.ComponentModel.DefaultValue(100)]
    public int RetryDelayMilliseconds
    {
        get; set;
    }

    /// <summary>
    /// Writes the specified log event to the wrapped target, retrying and pausing in case of an error.
    /// </summary>
    /// <param name="logEvent">Log event to write.</param>
    protected override void Write(AsyncLogEventInfo logEvent)
    {
        // This is declared before it is assigned so the lambda can pass itself to the next
        // attempt.
        AsyncContinuation? continuation = null;
        var retryCounter = 0;
        continuation = ex =>
        {
            if (ex == null)
            {
                // success
                logEvent.Continuation(null);
                return;
            }

            // The continuation may run on whichever thread the wrapped target completes on, so the
            // shared counter is advanced atomically.
            var nextRetry = Interlocked.Increment(ref retryCounter);
            InternalLogger.Warn("Error while writing to '{0}': {1}. Try {2}/{3}", WrappedTarget, ex, nextRetry, RetryCount);

            // RetryCount counts every attempt, the first one included. With 3, the initial write
            // and two retries run; the third failure makes nextRetry 3 and aborts. A count of 0 or
            // 1 allows only the first attempt.
            if (nextRetry >= RetryCount)
            {
                InternalLogger.Warn("Too many retries. Aborting.");
                logEvent.Continuation(ex);
                return;
            }

            // This blocks the thread that runs the continuation for the whole delay. Thread.Sleep
            // accepts 0 (no pause) and -1 (infinite), and throws for other negative values.
            Thread.Sleep(RetryDelayMilliseconds);
            // Reusing the same continuation keeps retryCounter shared across all attempts of this
            // event.
            WrappedTarget!.WriteAsyncLogEvent(logEvent.LogEvent.WithContinuation(continuation));
        };

        // initial invocation of retry logic
        WrappedTarget!.WriteAsyncLogEvent(logEvent.LogEvent.WithContinuation(continuation));
    }
}
