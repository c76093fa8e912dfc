// Stand-in for the runspace members of Windows PowerShell's System.Management.Automation that the
// connectors call (remote WSMan runspaces, pipelines, commands and their parameters). A runspace
// opened on a server URI runs its commands in that server's in-memory shell (Shell.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PowerShellStandIn;

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism { Default = 0, Basic = 1, Negotiate = 2, NegotiateWithImplicitCredential = 3, Credssp = 4, Digest = 5, Kerberos = 6 }

    public enum PSThreadOptions { Default = 0, UseNewThread = 1, ReuseThread = 2, UseCurrentThread = 3 }

    public enum RunspaceState { BeforeOpen = 0, Opening = 1, Opened = 2, Closed = 3, Closing = 4, Broken = 5 }

    public abstract class RunspaceConnectionInfo
    {
        public PSCredential Credential { get; set; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }

    public sealed class WSManConnectionInfo : RunspaceConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri; ShellUri = shellUri; Credential = credential;
        }
        public Uri ConnectionUri { get; private set; }
        public string ShellUri { get; private set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public bool SkipRevocationCheck { get; set; }
    }

    /// <summary>Local sessions load snap-ins, which this machine has none of.</summary>
    public class InitialSessionState
    {
        public static InitialSessionState CreateDefault() { return new InitialSessionState(); }
        public void ImportPSSnapIn(string name, out PSSnapInException warning)
        {
            warning = null;
            throw new PSArgumentException("The Windows PowerShell snap-in '" + name + "' is not installed on this computer.", "psVersion");
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo) { return new Runspace(connectionInfo); }
        public static Runspace CreateRunspace(InitialSessionState state) { return new Runspace(null); }
        public static Runspace CreateRunspace() { return new Runspace(null); }
    }

    public class RunspaceStateInfo
    {
        internal RunspaceStateInfo(RunspaceState state) { State = state; }
        public RunspaceState State { get; private set; }
        public static bool operator ==(RunspaceStateInfo info, RunspaceState state) { return !ReferenceEquals(info, null) && info.State == state; }
        public static bool operator !=(RunspaceStateInfo info, RunspaceState state) { return !(info == state); }
        public override bool Equals(object obj) { return obj is RunspaceStateInfo && ((RunspaceStateInfo)obj).State == State; }
        public override int GetHashCode() { return State.GetHashCode(); }
    }

    public class Runspace : IDisposable
    {
        RunspaceState state = RunspaceState.BeforeOpen;

        internal Runspace(RunspaceConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
            Variables["ExecutionContext"] = new EngineIntrinsics();
        }

        /// <summary>The variables that Set-Variable and scripts set, kept while the runspace lives.</summary>
        internal Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public SessionStateProxy SessionStateProxy { get { return new SessionStateProxy(Variables); } }

        public RunspaceConnectionInfo ConnectionInfo { get; private set; }
        public PSThreadOptions ThreadOptions { get; set; }
        public RunspaceStateInfo RunspaceStateInfo { get { return new RunspaceStateInfo(state); } }
        internal Shell Shell { get; private set; }

        /// <summary>Connects to the shell of the URI's host; a local runspace gets the local shell.</summary>
        public void Open()
        {
            var wsman = ConnectionInfo as WSManConnectionInfo;
            Shell = Shell.Connect(wsman == null ? null : wsman.ConnectionUri, ConnectionInfo == null ? null : ConnectionInfo.Credential);
            state = RunspaceState.Opened;
        }

        public void Close() { state = RunspaceState.Closed; }
        public void Dispose() { Close(); }
        public Pipeline CreatePipeline() { return new Pipeline(this); }
    }

    public class PipelineReader<T>
    {
        readonly Collection<T> items;
        internal PipelineReader(Collection<T> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public Collection<T> ReadToEnd()
        {
            var all = new Collection<T>(items.ToList());
            items.Clear();
            return all;
        }
    }

    public class Pipeline : IDisposable
    {
        readonly Runspace runspace;
        readonly CommandCollection commands = new CommandCollection();
        readonly Collection<object> errors = new Collection<object>();

        internal Pipeline(Runspace runspace) { this.runspace = runspace; }

        public CommandCollection Commands { get { return commands; } }
        public PipelineReader<object> Error { get { return new PipelineReader<object>(errors); } }

        public Collection<PSObject> Invoke()
        {
            if (runspace.RunspaceStateInfo != RunspaceState.Opened) throw new InvalidOperationException("The runspace is not open.");
            var records = new PSDataCollection<ErrorRecord>();
            var output = runspace.Shell.Run(commands, records, runspace.Variables);
            foreach (var r in records) errors.Add(r);
            return output;
        }

        public void Dispose() { }
    }

    public sealed class CommandParameter
    {
        public CommandParameter(string name, object value) { Name = name; Value = value; }
        public CommandParameter(string name) : this(name, null) { }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name, object value) { Add(new CommandParameter(name, value)); }
        public void Add(string name) { Add(new CommandParameter(name)); }
    }

    public sealed class Command
    {
        public Command(string command) : this(command, false) { }
        public Command(string command, bool isScript)
        {
            CommandText = command; IsScript = isScript; Parameters = new CommandParameterCollection();
        }
        public string CommandText { get; private set; }
        public bool IsScript { get; private set; }
        public CommandParameterCollection Parameters { get; private set; }
        public override string ToString() { return CommandText; }
    }

    public sealed class CommandCollection : Collection<Command>
    {
        public void Add(string command) { Add(new Command(command)); }
        public void AddScript(string script) { Add(new Command(script, true)); }
    }
}

namespace System.Management.Automation.Remoting
{
    /// <summary>Options of a remote session; the stand-in's shells use none of them.</summary>
    public sealed class PSSessionOption
    {
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public bool SkipRevocationCheck { get; set; }
    }
}
