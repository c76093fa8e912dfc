// Stand-in for the members of Windows PowerShell's System.Management.Automation that the connectors
// call (PowerShell, PSObject, PSCredential, error records). Written from the callers; the commands
// run against the in-memory shell of Shell.cs.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Security;

namespace System.Management.Automation
{
    public class PSPropertyInfo
    {
        public PSPropertyInfo(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; set; }
        public override string ToString() { return Name + " = " + Value; }
    }

    public class PSNoteProperty : PSPropertyInfo
    {
        public PSNoteProperty(string name, object value) : base(name, value) { }
    }

    /// <summary>Properties by name, names without regard to case; a missing name gives null.</summary>
    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
    {
        readonly List<T> items = new List<T>();
        public T this[string name] { get { return items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); } }
        public void Add(T member)
        {
            items.RemoveAll(x => string.Equals(x.Name, member.Name, StringComparison.OrdinalIgnoreCase));
            items.Add(member);
        }
        public void Remove(string name) { items.RemoveAll(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// A property bag (new PSObject()) or a wrapper of a .NET object, whose public properties it
    /// shows.
    /// </summary>
    public class PSObject
    {
        readonly object baseObject;
        readonly PSMemberInfoCollection<PSPropertyInfo> properties = new PSMemberInfoCollection<PSPropertyInfo>();

        public PSObject() { }

        public PSObject(object obj)
        {
            var ps = obj as PSObject;
            if (ps != null)
            {
                baseObject = ps.BaseObject;
                foreach (var p in ps.Properties) properties.Add(new PSNoteProperty(p.Name, p.Value));
                return;
            }
            baseObject = obj;
            if (obj != null && !(obj is string) && !obj.GetType().IsPrimitive && !(obj is IEnumerable))
            {
                foreach (var p in obj.GetType().GetProperties())
                    if (p.GetIndexParameters().Length == 0)
                        properties.Add(new PSNoteProperty(p.Name, p.GetValue(obj, null)));
            }
        }

        public object BaseObject { get { return baseObject ?? this; } }
        public object ImmediateBaseObject { get { return BaseObject; } }
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get { return properties; } }
        public PSMemberInfoCollection<PSPropertyInfo> Members { get { return properties; } }

        public override string ToString()
        {
            if (baseObject != null) return baseObject.ToString();
            return "@{" + string.Join("; ", properties.Select(p => p.Name + "=" + p.Value)) + "}";
        }
    }

    public sealed class PSCredential
    {
        public static readonly PSCredential Empty = new PSCredential();
        PSCredential() { UserName = string.Empty; }
        public PSCredential(string userName, SecureString password) { UserName = userName; Password = password; }
        public string UserName { get; private set; }
        public SecureString Password { get; private set; }
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception; FullyQualifiedErrorId = errorId; CategoryInfo = errorCategory; TargetObject = targetObject;
        }
        public Exception Exception { get; private set; }
        public string FullyQualifiedErrorId { get; private set; }
        public ErrorCategory CategoryInfo { get; private set; }
        public object TargetObject { get; private set; }
        public override string ToString() { return Exception.Message; }
    }

    public enum ErrorCategory { NotSpecified = 0, ObjectNotFound = 13, InvalidArgument = 5, ResourceExists = 29 }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, Exception inner) : base(message, inner) { }
    }

    public class PSArgumentException : ArgumentException
    {
        public PSArgumentException(string message, string paramName) : base(message, paramName) { }
    }

    public class PSSnapInException : RuntimeException
    {
        public PSSnapInException(string message) : base(message) { }
    }

    public class CommandNotFoundException : RuntimeException
    {
        public CommandNotFoundException(string message) : base(message) { }
    }

    public class PSDataCollection<T> : Collection<T>
    {
        public Collection<T> ReadAll()
        {
            var all = new Collection<T>(this.ToList());
            Clear();
            return all;
        }
    }

    public sealed class PSDataStreams
    {
        readonly PSDataCollection<ErrorRecord> error = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<ErrorRecord> Error { get { return error; } }
    }

    /// <summary>The commands of one PowerShell instance, run as one pipeline.</summary>
    public sealed class PSCommand
    {
        readonly CommandCollection commands = new CommandCollection();
        public CommandCollection Commands { get { return commands; } }
        public PSCommand AddCommand(Command command) { commands.Add(command); return this; }
        public PSCommand AddCommand(string command) { return AddCommand(new Command(command)); }
        public PSCommand AddScript(string script) { return AddCommand(new Command(script, true)); }
        public PSCommand AddParameter(string name, object value)
        {
            if (commands.Count == 0) throw new InvalidOperationException("A command is required to add a parameter.");
            commands[commands.Count - 1].Parameters.Add(name, value);
            return this;
        }
        public void Clear() { commands.Clear(); }
    }

    public sealed class PowerShell : IDisposable
    {
        readonly PSCommand commands = new PSCommand();
        readonly PSDataStreams streams = new PSDataStreams();

        PowerShell() { }

        public static PowerShell Create() { return new PowerShell(); }

        public Runspace Runspace { get; set; }
        public PSCommand Commands { get { return commands; } }
        public PSDataStreams Streams { get { return streams; } }
        public bool HadErrors { get { return streams.Error.Count > 0; } }

        public PowerShell AddCommand(string cmdlet) { commands.AddCommand(cmdlet); return this; }
        public PowerShell AddCommand(Command command) { commands.AddCommand(command); return this; }
        public PowerShell AddScript(string script) { commands.AddScript(script); return this; }
        public PowerShell AddParameter(string name, object value) { commands.AddParameter(name, value); return this; }
        public PowerShell AddParameter(string name) { commands.AddParameter(name, true); return this; }

        /// <summary>Runs the commands on the runspace; errors that a command reports go to Streams.Error.</summary>
        public Collection<PSObject> Invoke()
        {
            if (Runspace == null) throw new InvalidOperationException("The PowerShell instance has no runspace.");
            if (Runspace.RunspaceStateInfo != RunspaceState.Opened) throw new InvalidOperationException("The runspace is not open.");
            return Runspace.Shell.Run(commands.Commands, streams.Error, Runspace.Variables);
        }

        public void Dispose() { }
    }
}
