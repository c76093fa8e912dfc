using NLog.Common;

namespace NLog.Targets.Wrappers;

/// <summary>
/// Distributes log events to targets in a round-robin fashion.
/// </summary>
/// <seealso href="https://github.com/NLog/NLog/wiki/RoundRobinGroup-target">Documentation on NLog Wiki</seealso>
/// <example>
/// This configuration example will distribute logevents between 3 file - changing the file on 
/// log event basis.
/// Notice it uses the same toplevel FileTarget that it distributes the logging over.
/// <code lang="XML">
/// <![CDATA[
/// <nlog xmlns="http://www.nlog-project.org/schemas/NLog.xsd"
///       xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" >
///   <targets>
///       <target name="file1" fileName="file1.txt" layout="${counter} ${message}" type="File" />
///       <target name="file2" fileName="file2.txt" layout="${counter} ${message}" type="File" />
///       <target name="file3" fileName="file3.txt" layout="${counter} ${message}" type="File" />
///       <target name="file" type="RoundRobinGroup">
///           <target-ref name="file1" />
///           <target-ref name="file2" />
///           <target-ref name="file3" />
///       </target>
///   </targets>
/// 
///   <rules>
///       <logger name="*" levels="Warn" writeTo="file" />
///   </rules>
/// </nlog>
/// ]]>
/// </code>
/// <p>
/// This configuration file will distribute the logging equally
/// between different log files.
/// </p>
/// <code lang="XML" source="examples/targets/Configuration File/Single Layout Multiple Files/NLog.config" />
/// 
/// <p>
/// To set up the log target programmatically you could call  as follows:
/// </p>
/// <p>
/// This configuration will distribute the logging equally
/// between different log files.
/// </p>
/// <code lang="C#" source="examples/targets/Configuration API/Single Layout Multiple Files/Demo1.cs" />
/// </example>
[Target("RoundRobinGroup", IsCompound = true)]
public class RoundRobinGroupTarget : CompoundTargetBase
{
    private int currentTarget;

    private readonly object lockObject = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="RoundRobinGroupTarget" /> class.
    /// </summary>
    public RoundRobinGroupTarget()
        : this(new Target[0])
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RoundRobinGroupTarget" /> class.
    /// </summary>
    /// <param name="targets">Round-robin targets.</param>
    public RoundRobinGroupTarget(params Target[] targets)
        : base(targets)
    {
    }

    /// <summary>
    /// Writes the specified log event to one of the wrapped targets in a round-robin fashion.
    /// </summary>
    /// <param name="logEvent">The log event.</param>
    protected override void Write(AsyncLogEventInfo logEvent)
    {
        // With no targets the event is reported as written and dropped. This also avoids a modulo
        // by zero below.
        if (Targets.Count == 0)
        {
            logEvent.Continuation(null);
            return;
        }

        int selectedTarget;
        // Reading and advancing the index under one lock gives concurrent writers distinct targets
        // in strict turn.
        lock (lockObject)
        {
            selectedTarget = currentTarget;
            // With 3 targets the selections run 0, 1, 2, 0, 1, and so on.
            currentTarget = (currentTarget + 1) % Targets.Count;
        }

        // The write runs outside the lock, so a slow target does not hold up selection for other
        // threads. The event goes on unchanged, with its own continuation.
        Targets[selectedTarget].WriteAsyncLogEvent(logEvent);
    }
}
