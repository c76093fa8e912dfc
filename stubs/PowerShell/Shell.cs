// Stand-in for the remote management shells of the Exchange and Lync servers (Windows PowerShell
// remoting), which can't be had here. Each server is an in-memory shell, found by the host name of
// the URI a runspace opens: it receives the commands and parameters that the callers build, keeps
// them in Received, and answers them from a small store of objects (recipients, users, policies,
// permissions...). Commands are dispatched by name: a handler registered under the full name (or a
// "Verb-*" pattern) wins, else the verb's generic rule runs on the objects of the noun's kind:
// Get (Identity or Filter), New, Set, Remove, Enable, Disable, Add (an association entry), Grant;
// and for an "XMember" noun, the member list of the X object: Get, Add, Remove, Update.
// A host that no caller has set up is looked up in ExampleServers.xml (embedded), the example
// Exchange and Lync servers that a process such as the running server finds.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PowerShellStandIn
{
    /// <summary>One command as the shell received it.</summary>
    public sealed class ReceivedCommand
    {
        internal ReceivedCommand(Command command, object input)
        {
            Name = command.CommandText;
            int dash = Name.IndexOf('-');
            Verb = dash > 0 ? Name.Substring(0, dash) : Name;
            Noun = dash > 0 ? Name.Substring(dash + 1) : string.Empty;
            Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in command.Parameters) Parameters[p.Name] = p.Value is PSObject ? ((PSObject)p.Value).BaseObject : p.Value;
            Input = input;
        }
        public string Name { get; private set; }
        public string Verb { get; private set; }
        public string Noun { get; private set; }
        public Dictionary<string, object> Parameters { get; private set; }
        /// <summary>The pipeline object this command runs for, if any.</summary>
        public object Input { get; private set; }
        public object this[string name] { get { object v; return Parameters.TryGetValue(name, out v) ? v : null; } }
        public bool Has(string name) { return Parameters.ContainsKey(name); }
        public override string ToString() { return Name + string.Concat(Parameters.Select(p => " -" + p.Key + " " + p.Value)); }
    }

    /// <summary>An object of the store: its kinds (nouns it answers to) and its properties.</summary>
    public sealed class StoredObject
    {
        internal StoredObject() { }
        public HashSet<string> Kinds { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public object this[string name] { get { object v; return Properties.TryGetValue(name, out v) ? v : null; } set { if (value == null) Properties.Remove(name); else Properties[name] = value; } }

        internal PSObject ToPSObject()
        {
            var ps = new PSObject();
            foreach (var p in Properties) ps.Properties.Add(new PSNoteProperty(p.Key, p.Value));
            return ps;
        }
    }

    /// <summary>A command's own failure: reported as an error record, the pipeline goes on.</summary>
    public class ShellError : Exception
    {
        public ShellError(string message, ErrorCategory category = ErrorCategory.NotSpecified) : base(message) { Category = category; }
        public ErrorCategory Category { get; private set; }
    }

    public delegate IEnumerable<object> CommandHandler(Shell shell, ReceivedCommand command);

    public sealed class Shell
    {
        static readonly Dictionary<string, Shell> servers = new Dictionary<string, Shell>(StringComparer.OrdinalIgnoreCase);
        static Shell local = new Shell("localhost");

        /// <summary>Parameters that steer a command and are no property of an object.</summary>
        public static readonly HashSet<string> CommonParameters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "Identity", "DomainController", "Confirm", "Force", "WhatIf", "ErrorAction", "WarningAction", "ResultSize", "Filter", "IgnoreDefaultScope", "Password", "Permanent" };

        /// <summary>Properties an identity is matched against, without regard to case.</summary>
        public static readonly string[] IdentityProperties =
            { "Identity", "Guid", "Name", "Alias", "DistinguishedName", "PrimarySmtpAddress", "SamAccountName", "UserPrincipalName", "SipAddress", "Fqdn", "DisplayName" };

        Shell(string host)
        {
            Host = host;
            Handlers["Move-*"] = MoveTo;
        }

        public string Host { get; private set; }
        public List<StoredObject> Objects { get; } = new List<StoredObject>();
        public List<ReceivedCommand> Received { get; } = new List<ReceivedCommand>();
        public Dictionary<string, CommandHandler> Handlers { get; } = new Dictionary<string, CommandHandler>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Nouns that read the objects of other kinds (e.g. a per-feature view of a mailbox).</summary>
        public Dictionary<string, string[]> Views { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Prefix of a module's nouns ("Cs" for Grant-CsXPolicy, which sets property XPolicy).</summary>
        public string NounPrefix { get; set; } = string.Empty;
        /// <summary>Properties that hold a list of values (a single value given is stored as a one-item list).</summary>
        public HashSet<string> ListProperties { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Property values that new objects and entries of a kind start with.</summary>
        public Dictionary<string, Dictionary<string, object>> Defaults { get; } = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>For Move-X: the property that the Target parameter sets.</summary>
        public Dictionary<string, string> MoveTargets { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The shell of a server, created on first use.</summary>
        public static Shell Server(string host)
        {
            Shell shell;
            if (!servers.TryGetValue(host, out shell)) servers[host] = shell = new Shell(host);
            return shell;
        }

        /// <summary>Forgets every server and the local shell.</summary>
        public static void Reset() { servers.Clear(); local = new Shell("localhost"); }

        internal static Shell Connect(Uri uri, PSCredential credential)
        {
            if (uri == null) return local;
            Shell shell;
            lock (servers)
                if (!servers.TryGetValue(uri.Host, out shell) && (shell = ExampleServer(uri.Host)) == null)
                    throw new RuntimeException(string.Format("Connecting to remote server {0} failed with the following error message : The WinRM client cannot complete the operation within the time specified.", uri.Host));
            return shell;
        }

        /// <summary>The server of that host in ExampleServers.xml, set up with its objects; null when there is none.</summary>
        static Shell ExampleServer(string host)
        {
            XElement example;
            using (var stream = typeof(Shell).Assembly.GetManifestResourceStream("PowerShellStandIn.ExampleServers.xml"))
                example = XDocument.Load(stream).Root.Elements("server").FirstOrDefault(s => string.Equals((string)s.Attribute("host"), host, StringComparison.OrdinalIgnoreCase));
            if (example == null) return null;
            var shell = Server(host);
            shell.NounPrefix = (string)example.Attribute("nounPrefix") ?? string.Empty;
            foreach (var move in example.Elements("moveTarget")) shell.MoveTargets[(string)move.Attribute("noun")] = (string)move.Attribute("property");
            foreach (var o in example.Elements("object"))
            {
                var obj = new StoredObject();
                obj.Kinds.UnionWith(((string)o.Attribute("kinds")).Split(' '));
                obj["Guid"] = Guid.NewGuid();
                foreach (var a in o.Attributes().Where(a => a.Name != "kinds")) obj[a.Name.LocalName] = a.Value;
                shell.Objects.Add(obj);
            }
            return shell;
        }

        public StoredObject Add(string kind, params object[] nameValues)
        {
            var obj = new StoredObject();
            obj.Kinds.Add(kind);
            for (int i = 0; i + 1 < nameValues.Length; i += 2) obj[(string)nameValues[i]] = nameValues[i + 1];
            Objects.Add(obj);
            return obj;
        }

        public IEnumerable<StoredObject> OfKind(string noun)
        {
            string[] kinds;
            if (!Views.TryGetValue(noun, out kinds)) kinds = new[] { noun };
            return Objects.Where(o => kinds.Any(k => k == "*" || o.Kinds.Contains(k))).ToList();
        }

        public StoredObject Find(string noun, object identity)
        {
            return identity == null ? null : OfKind(noun).FirstOrDefault(o => Matches(o, identity));
        }

        public static bool Matches(StoredObject obj, object identity)
        {
            var id = identity.ToString();
            return IdentityProperties.Any(p => obj[p] != null && string.Equals(obj[p].ToString(), id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs the commands as one pipeline on a runspace's variables: Set-Variable sets one, a
        /// script (Script.cs) runs once on the objects piped into it.
        /// </summary>
        internal Collection<PSObject> Run(IEnumerable<Command> commands, PSDataCollection<ErrorRecord> errors, IDictionary<string, object> variables)
        {
            List<object> input = null;
            foreach (var command in commands)
            {
                if (command.IsScript)
                {
                    input = ScriptRun.Run(ScriptParser.Parse(command.CommandText), this, variables, input, errors);
                    continue;
                }
                if (string.Equals(command.CommandText, "Set-Variable", StringComparison.OrdinalIgnoreCase))
                {
                    var set = new ReceivedCommand(command, null);
                    variables[Convert.ToString(set["Name"])] = set["Value"];
                    input = new List<object>();
                    continue;
                }
                var output = new List<object>();
                // A command without an Identity runs once for each object piped into it.
                var runs = input == null || command.Parameters.Any(p => string.Equals(p.Name, "Identity", StringComparison.OrdinalIgnoreCase))
                    ? new object[] { null } : input.ToArray();
                foreach (var item in runs)
                {
                    var received = new ReceivedCommand(command, item);
                    if (item != null)
                    {
                        var ps = item as PSObject;
                        var id = ps != null && ps.Properties["Identity"] != null ? ps.Properties["Identity"].Value : item;
                        received.Parameters["Identity"] = id;
                    }
                    Received.Add(received);
                    try
                    {
                        var result = Dispatch(received);
                        if (result != null) output.AddRange(result);
                    }
                    catch (ShellError e)
                    {
                        errors.Add(new ErrorRecord(e, received.Name, e.Category, received["Identity"]));
                    }
                }
                input = output;
            }
            return new Collection<PSObject>(input.Select(o => o as PSObject ?? new PSObject(o)).ToList());
        }

        IEnumerable<object> Dispatch(ReceivedCommand c)
        {
            CommandHandler handler;
            if (Handlers.TryGetValue(c.Name, out handler) || Handlers.TryGetValue(c.Verb + "-*", out handler))
                return handler(this, c);
            if (!c.Name.Contains("-") || c.Noun.Length == 0)
                throw new CommandNotFoundException(string.Format("The term '{0}' is not recognized as the name of a cmdlet, function, script file, or operable program.", c.Name));
            if (c.Noun.Length > "Member".Length && c.Noun.EndsWith("Member", StringComparison.OrdinalIgnoreCase))
                return Membership(c);
            switch (c.Verb.ToLowerInvariant())
            {
                case "get": return Get(c);
                case "new": return New(c);
                case "set": Set(c); return null;
                case "remove": Remove(c); return null;
                case "enable": return Enable(c);
                case "disable": Disable(c); return null;
                case "add": return AddEntry(c);
                case "grant": Grant(c); return null;
            }
            throw new CommandNotFoundException(string.Format("The term '{0}' is not recognized as the name of a cmdlet, function, script file, or operable program.", c.Name));
        }

        StoredObject Required(string noun, ReceivedCommand c)
        {
            var obj = Find(noun, c["Identity"]);
            if (obj == null)
                throw new ShellError(string.Format("The operation couldn't be performed because object '{0}' couldn't be found.", c["Identity"]), ErrorCategory.ObjectNotFound);
            return obj;
        }

        static IEnumerable<KeyValuePair<string, object>> Values(ReceivedCommand c)
        {
            return c.Parameters.Where(p => !CommonParameters.Contains(p.Key));
        }

        void Store(StoredObject obj, string name, object value)
        {
            if (value != null && ListProperties.Contains(name))
                value = value is string || !(value is System.Collections.IEnumerable)
                    ? new List<string> { Convert.ToString(value) }
                    : ((System.Collections.IEnumerable)value).Cast<object>().Select(Convert.ToString).ToList();
            obj[name] = value;
        }

        StoredObject NewObject(string kind)
        {
            var obj = new StoredObject();
            obj.Kinds.Add(kind);
            Dictionary<string, object> defaults;
            if (Defaults.TryGetValue(kind, out defaults))
                foreach (var d in defaults) obj[d.Key] = d.Value;
            return obj;
        }

        IEnumerable<object> Get(ReceivedCommand c)
        {
            IEnumerable<StoredObject> found = OfKind(c.Noun);
            if (c.Has("Identity"))
            {
                found = found.Where(o => Matches(o, c["Identity"])).ToList();
                if (!found.Any())
                    throw new ShellError(string.Format("The operation couldn't be performed because object '{0}' couldn't be found.", c["Identity"]), ErrorCategory.ObjectNotFound);
            }
            if (c["Filter"] != null) found = found.Where(FilterOf(c["Filter"].ToString()));
            return found.Select(o => (object)o.ToPSObject()).ToList();
        }

        /// <summary>"Property -eq 'value'" (or -ne, -like), else a wildcard pattern on Identity.</summary>
        static Func<StoredObject, bool> FilterOf(string filter)
        {
            var m = Regex.Match(filter, @"^\s*(\w+)\s+-(eq|ne|like)\s+[""'](.*)[""']\s*$", RegexOptions.IgnoreCase);
            string property = m.Success ? m.Groups[1].Value : "Identity";
            string op = m.Success ? m.Groups[2].Value.ToLowerInvariant() : "like";
            string value = m.Success ? m.Groups[3].Value.Replace("\"\"", "\"").Replace("''", "'") : filter.Trim();
            var pattern = new Regex("^" + Regex.Escape(value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return o =>
            {
                var v = o[property] == null ? string.Empty : o[property].ToString();
                switch (op)
                {
                    case "eq": return string.Equals(v, value, StringComparison.OrdinalIgnoreCase);
                    case "ne": return !string.Equals(v, value, StringComparison.OrdinalIgnoreCase);
                    default: return pattern.IsMatch(v);
                }
            };
        }

        IEnumerable<object> New(ReceivedCommand c)
        {
            var name = c["Name"] ?? c["Alias"] ?? c["DisplayName"];
            if (name != null && Find(c.Noun, name) != null)
                throw new ShellError(string.Format("The object '{0}' already exists.", name), ErrorCategory.ResourceExists);
            var obj = NewObject(c.Noun);
            foreach (var p in Values(c)) Store(obj, p.Key, p.Value);
            var guid = Guid.NewGuid();
            obj["Guid"] = guid;
            if (obj["Name"] == null && name != null) obj["Name"] = name;
            obj["Identity"] = name != null ? name.ToString() : guid.ToString();
            Objects.Add(obj);
            return new object[] { obj.ToPSObject() };
        }

        void Set(ReceivedCommand c)
        {
            var obj = Required(c.Noun, c);
            foreach (var p in Values(c)) Store(obj, p.Key, p.Value);
        }

        /// <summary>Removes the objects of the identity whose properties match the other parameters.</summary>
        void Remove(ReceivedCommand c)
        {
            var others = Values(c).ToList();
            var found = OfKind(c.Noun).Where(o => Matches(o, c["Identity"] ?? string.Empty)
                && others.All(p => !o.Properties.ContainsKey(p.Key) || Same(o[p.Key], p.Value))).ToList();
            if (found.Count == 0)
                throw new ShellError(string.Format("The operation couldn't be performed because object '{0}' couldn't be found.", c["Identity"]), ErrorCategory.ObjectNotFound);
            foreach (var o in found) Objects.Remove(o);
        }

        static bool Same(object a, object b)
        {
            return string.Equals(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        }

        static string Text(object value)
        {
            return value is string || !(value is System.Collections.IEnumerable) ? Convert.ToString(value)
                : string.Join(",", ((System.Collections.IEnumerable)value).Cast<object>());
        }

        /// <summary>Gives an object of any kind the noun's kind (e.g. a directory user becomes a mailbox).</summary>
        IEnumerable<object> Enable(ReceivedCommand c)
        {
            var obj = Objects.FirstOrDefault(o => Matches(o, c["Identity"] ?? string.Empty));
            if (obj == null)
                throw new ShellError(string.Format("The operation couldn't be performed because object '{0}' couldn't be found.", c["Identity"]), ErrorCategory.ObjectNotFound);
            if (obj.Kinds.Contains(c.Noun))
                throw new ShellError(string.Format("The object '{0}' is already enabled as {1}.", c["Identity"], c.Noun), ErrorCategory.ResourceExists);
            obj.Kinds.Add(c.Noun);
            foreach (var p in Values(c)) Store(obj, p.Key, p.Value);
            return new object[] { obj.ToPSObject() };
        }

        void Disable(ReceivedCommand c)
        {
            Required(c.Noun, c).Kinds.Remove(c.Noun);
        }

        /// <summary>An association entry (a member, a permission) holding every parameter given.</summary>
        IEnumerable<object> AddEntry(ReceivedCommand c)
        {
            var obj = NewObject(c.Noun);
            foreach (var p in c.Parameters.Where(p => p.Key == "Identity" || !CommonParameters.Contains(p.Key))) Store(obj, p.Key, p.Value);
            Objects.Add(obj);
            return new object[] { obj.ToPSObject() };
        }

        /// <summary>Grant-[prefix]X -Identity o -PolicyName p sets property X of o (an empty name clears it).</summary>
        void Grant(ReceivedCommand c)
        {
            var obj = Objects.FirstOrDefault(o => Matches(o, c["Identity"] ?? string.Empty));
            if (obj == null)
                throw new ShellError(string.Format("The operation couldn't be performed because object '{0}' couldn't be found.", c["Identity"]), ErrorCategory.ObjectNotFound);
            var property = c.Noun.StartsWith(NounPrefix, StringComparison.OrdinalIgnoreCase) ? c.Noun.Substring(NounPrefix.Length) : c.Noun;
            var policy = c["PolicyName"] as string;
            obj[property] = string.IsNullOrEmpty(policy) ? null : policy;
        }

        /// <summary>The members (identities, in property Members) of the object of the noun's kind less "Member".</summary>
        IEnumerable<object> Membership(ReceivedCommand c)
        {
            var group = Required(c.Noun.Substring(0, c.Noun.Length - "Member".Length), c);
            var members = group["Members"] is string[] ? ((string[])group["Members"]).ToList() : new List<string>();
            switch (c.Verb.ToLowerInvariant())
            {
                case "get":
                    return members.Select(m =>
                    {
                        var found = Objects.FirstOrDefault(o => o != group && Matches(o, m));
                        if (found != null) return (object)found.ToPSObject();
                        var ps = new PSObject();
                        ps.Properties.Add(new PSNoteProperty("Identity", m));
                        return ps;
                    }).ToList();
                case "add":
                    var member = Convert.ToString(c["Member"]);
                    if (members.Contains(member, StringComparer.OrdinalIgnoreCase))
                        throw new ShellError(string.Format("The recipient '{0}' is already a member of the group '{1}'.", member, c["Identity"]), ErrorCategory.ResourceExists);
                    members.Add(member);
                    break;
                case "remove":
                    if (members.RemoveAll(m => string.Equals(m, Convert.ToString(c["Member"]), StringComparison.OrdinalIgnoreCase)) == 0)
                        throw new ShellError(string.Format("The recipient '{0}' isn't a member of the group '{1}'.", c["Member"], c["Identity"]), ErrorCategory.ObjectNotFound);
                    break;
                case "update":
                    var given = c["Members"];
                    members = given is Array ? ((Array)given).Cast<object>().Select(Convert.ToString).ToList()
                        : given == null ? new List<string>() : new List<string> { Convert.ToString(given) };
                    break;
                default:
                    throw new CommandNotFoundException(string.Format("The term '{0}' is not recognized as the name of a cmdlet, function, script file, or operable program.", c.Name));
            }
            group["Members"] = members.ToArray();
            return null;
        }

        /// <summary>Move-X -Identity o -Target t sets the property that MoveTargets names for X.</summary>
        static IEnumerable<object> MoveTo(Shell shell, ReceivedCommand c)
        {
            string property;
            if (!shell.MoveTargets.TryGetValue(c.Noun, out property))
                throw new CommandNotFoundException(string.Format("The term '{0}' is not recognized as the name of a cmdlet, function, script file, or operable program.", c.Name));
            shell.Required(c.Noun, c)[property] = c["Target"];
            return null;
        }
    }
}
