using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdamConnector;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.AdConnectors
{
    /// <summary>The stand-in directory (stubs/ldap, started by .ci/run) and the connectors as the server finds them.</summary>
    internal static class Ldap
    {
        /// <summary>The test classes that use the directory run one at a time: a delta test's usn.sh sets and takes away the directory's USNs and reloads its RootDSE, which another class's delta or connect would meet halfway.</summary>
        public const string Collection = "stand-in directory";

        public const string Server = "127.0.0.1";
        public const string Root = "dc=example,dc=local";
        public const string Admin = "cn=admin,dc=example,dc=local";
        public const string Secret = "secret";

        /// <summary>
        /// The connector whose ConnectorConfig.xml the connector enumeration finds under this id,
        /// created from the assembly in its own folder (where its code reads that file). Mono keeps the
        /// first copy of an assembly it loads, so the test classes load their connector here, in their
        /// constructors, before any test touches the connector's types.
        /// </summary>
        public static IConnect Load(string id, string folder)
        {
            // the runner shadow-copies: bring the connector's folder beside the copied ServerCommon
            var target = Path.Combine(Path.GetDirectoryName(typeof(ConnectorInfoProvider).Assembly.Location), folder);
            System.IO.Directory.CreateDirectory(target);
            foreach (var file in System.IO.Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder)))
            {
                var copy = Path.Combine(target, Path.GetFileName(file));
                if (!File.Exists(copy)) File.Copy(file, copy);
            }
            var info = new ConnectorInfoProvider().GetConnectorInfoById(id);
            var assembly = Assembly.LoadFrom(Path.Combine(info.ConnectorPath, info.ImplementationDll + ".dll"));
            return (IConnect)Activator.CreateInstance(assembly.GetType(info.ImplementationType, true));
        }

        /// <summary>A connection as the server holds it, with the given parameters.</summary>
        public static Connection Connection(params string[] nameValues)
        {
            var connection = new Connection(Guid.NewGuid());
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                connection.ConnectionParameters.Add(nameValues[i], nameValues[i + 1], nameValues[i] == "password");
            }
            return connection;
        }

        public static bool Exists(string dn)
        {
            return AdsiUtility.DirectoryEntryExists(Binding(Admin, Secret), dn);
        }

        /// <summary>Whether a simple bind with the credentials succeeds.</summary>
        public static bool CanBind(string dn, string password)
        {
            try
            {
                using (var e = AdsiUtility.CreateDirectoryEntry(Binding(dn, password), Root))
                {
                    e.RefreshCache(new[] { "dc" });
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Removes the subtree (Mono's DeleteTree removes leaves only).</summary>
        public static void Remove(string dn)
        {
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ldapdelete",
                "-x -r -H ldap://" + Server + ":389 -D \"" + Admin + "\" -w " + Secret + " \"" + dn + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                p.WaitForExit();
            }
        }

        /// <summary>Adds the entries of an LDIF text.</summary>
        public static void Add(string ldif)
        {
            Run("ldapadd", "-x -H ldap://" + Server + ":389 -D \"" + Admin + "\" -w " + Secret, ldif);
        }

        /// <summary>
        /// The directory's writer: gives the entries the next USNs and publishes the highest on the RootDSE
        /// (stubs/ldap/usn.sh, as a domain controller does on a change; "--off": no USNs again).
        /// </summary>
        public static void Usn(params string[] dns)
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (root != null && !File.Exists(Path.Combine(root.FullName, "stubs/ldap/usn.sh"))) root = root.Parent;
            Run("bash", "\"" + Path.Combine(root?.FullName ?? Environment.GetEnvironmentVariable("QC_ROOT"), "stubs/ldap/usn.sh") + "\"" + string.Concat(dns.Select(d => " \"" + d + "\"")), "");
        }

        /// <summary>
        /// A delta import through the connector: two users under the container ou, stamped with USNs, are imported in
        /// full; one is changed through the export and stamped again; the delta then returns only it, the next nothing.
        /// </summary>
        public static void DeltaReturnsOnlyTheChangedUser(IImport import, IExport export, string ou)
        {
            string a = "cn=Delta A," + ou, b = "cn=Delta B," + ou;
            Add(string.Join("\n", new[] { a, b }.Select(dn => "dn: " + dn + "\nobjectClass: user\nobjectClass: adObject\ncn: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\nsn: S\nobjectCategory: person\nobjectSid:: AQUAAAAAAAUVAAAAAQAAAAIAAAADAAAAUwQAAA==\n")));
            try
            {
                Usn(a, b);
                var full = new ImportContext { ObjectType = "user", AttributesToLoad = { "sn" } };
                var changed = import.Import(full).Single(e => e.Path.Equals(a, StringComparison.OrdinalIgnoreCase));

                var update = new UpdateRequest();
                update.Attributes.Add(new QcAttributeModification("sn", QcAttributeType.String, new[] { "S2" }, QcAttributeOperation.Replace));
                export.Modify(changed, update, new QcAttributeNameCollection());
                Usn(a);
                var delta = new ImportContext { ObjectType = "user", AttributesToLoad = { "sn" }, ImportCookie = full.ImportCookie };
                var found = import.Import(delta).ToList();
                var again = new ImportContext { ObjectType = "user", AttributesToLoad = { "sn" }, ImportCookie = delta.ImportCookie };

                Assert.Equal(a, found.Single().Path, ignoreCase: true);
                Assert.Equal("S2", found.Single().Attributes["sn"].GetStringValue());
                Assert.Empty(import.Import(again));
            }
            finally
            {
                Usn("--off");
            }
        }

        private static void Run(string program, string arguments, string input)
        {
            using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true }))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                var error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException(program + ": " + error);
            }
        }

        private static BindingInfo Binding(string user, string password)
        {
            return new BindingInfo { ProviderPrefix = "LDAP:", ServerName = Server + ":389", UserFullName = user, UserPassword = password, Options = (int)AuthenticationTypes.ServerBind };
        }

        public static ProvisionRequest Create(string type, string parent, string name, params QcAttribute[] attributes)
        {
            var request = new ProvisionRequest { ObjectType = type, ParentPath = parent, Name = name };
            foreach (var a in attributes) request.Attributes.Add(a);
            return request;
        }
    }

    [Collection(Ldap.Collection)]
    public class AdamConnectorTests : IDisposable
    {
        private const string Password = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";
        private readonly IConnect connector = Ldap.Load("AdamConnector", "AdamConnector");
        private readonly string ou = "ou=adam" + Guid.NewGuid().ToString("N").Substring(0, 8) + "," + Ldap.Root;

        private static Connection AdamConnection(string password = Ldap.Secret)
        {
            return Ldap.Connection("server", Ldap.Server, "port", "389", "user", Ldap.Admin, "password", password,
                "use-service-account", "false", "sign-encrypt-ldap", "false");
        }

        private IExport Connected()
        {
            connector.Connect(AdamConnection().ConnectionParameters);
            return (IExport)connector;
        }

        public void Dispose()
        {
            connector.Disconnect();
            Ldap.Remove(ou);
        }

        [Fact]
        public void ConnectionCheckBindsOrFailsWithTheInstanceMessage()
        {
            connector.Connect(AdamConnection().ConnectionParameters);
            Assert.True(connector.IsConnected());

            var ex = Assert.Throws<ApplicationException>(() => connector.Connect(AdamConnection("wrong").ConnectionParameters));
            Assert.StartsWith("unable to get ADAM instance:", ex.Message);
            Assert.False(connector.IsConnected());
        }

        [Fact]
        public void SchemaReadListsClassesAndTheirAttributes()
        {
            Connected();
            var schema = (ISchema)connector;

            Assert.Contains(schema.GetClasses(), c => c.Name == "user");
            Assert.Contains(schema.GetAttributes("user"), a => a.Name == "sn");
        }

        [Fact]
        public void ImportReadsTheUsersInScopeNarrowedByTheScopeFilterOfTheirType()
        {
            connector.Connect(AdamConnection().ConnectionParameters);
            var all = ((IImport)connector).Import(new ImportContext { ObjectType = "user", AttributesToLoad = { "sn" } }).ToList();

            var filtered = AdamConnection();
            new AdamConnectionInfoHelper(filtered.ConnectionParameters).AddScopeLdapObjectFilter("user", "(sn=Doe)");
            connector.Connect(filtered.ConnectionParameters);
            var some = ((IImport)connector).Import(new ImportContext { ObjectType = "user", AttributesToLoad = { "sn" } }).ToList();

            Assert.Contains(all, e => e.Path == "cn=John Smith,ou=People," + Ldap.Root);
            Assert.Equal(new[] { "cn=Jane Doe,ou=People," + Ldap.Root }, some.Select(e => e.Path));
        }

        [Fact]
        public void CreateUsesTheNamingAttributeOfTheTypeAndDeleteRemoves()
        {
            var export = Connected();

            var unit = export.Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee")), new QcAttributeNameCollection { "sn" });
            Assert.Equal(ou, unit.Path, ignoreCase: true);
            Assert.Equal("cn=Ann Lee," + ou, user.Path, ignoreCase: true);
            Assert.True(Ldap.Exists(user.Path));

            export.Delete(user);
            Assert.False(Ldap.Exists(user.Path));
        }

        [Fact]
        public void ModifyRenameAndMoveChangeTheEntry()
        {
            var export = Connected();
            export.Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            export.Create(Ldap.Create("organizationalUnit", ou, "sub"), new QcAttributeNameCollection());
            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee")), new QcAttributeNameCollection());

            var update = new UpdateRequest();
            update.Attributes.Add(new QcAttributeModification("sn", QcAttributeType.String, new[] { "Li" }, QcAttributeOperation.Replace));
            var modified = export.Modify(user, update, new QcAttributeNameCollection { "sn" });
            var renamed = export.Rename(modified, new UpdateRequest { Name = "Ann Li" }, new QcAttributeNameCollection());
            var moved = export.Move(renamed, new UpdateRequest { ParentPath = "ou=sub," + ou }, new QcAttributeNameCollection());

            Assert.Equal("Li", modified.Attributes["sn"].GetStringValue());
            Assert.Equal("cn=Ann Li," + ou, renamed.Path, ignoreCase: true);
            Assert.Equal("cn=Ann Li,ou=sub," + ou, moved.Path, ignoreCase: true);
            Assert.True(Ldap.Exists(moved.Path));
        }

        [Fact]
        public void PasswordSetOnCreateAndByModifyLetsTheUserBind()
        {
            var export = Connected();
            export.Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee"), new QcAttribute(Password, "first-1")), new QcAttributeNameCollection());
            Assert.True(Ldap.CanBind(user.Path, "first-1"));

            var update = new UpdateRequest();
            update.Attributes.Add(new QcAttributeModification(Password, QcAttributeType.String, new[] { "second-2" }, QcAttributeOperation.Replace));
            export.Modify(user, update, new QcAttributeNameCollection());

            Assert.True(Ldap.CanBind(user.Path, "second-2"));
            Assert.False(Ldap.CanBind(user.Path, "first-1"));
        }

        /// <summary>Records what the user creation strategy asks of the directory.</summary>
        private class Recorder : ICreationStrategyNativeOperations
        {
            public readonly System.Collections.Generic.List<string> Calls = new System.Collections.Generic.List<string>();
            public int FailCommit;

            public DirectoryEntry CreateDirectoryObject(BindingInfo b, string parent, string name, string naming, string cls) { Calls.Add("create " + naming + "=" + name); return new DirectoryEntry(); }
            public void SetPropertyValues(DirectoryEntry e, string name, ICollection values) { Calls.Add(name + "=" + string.Join("|", values.Cast<object>())); }
            public void SetPropertyValue(DirectoryEntry e, string name, object value) { Calls.Add(name + ":" + (value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : value)); }
            public void SetChangePasswordRight(DirectoryEntry e, bool value) { Calls.Add("canChange " + value); }
            public void DeleteTree(DirectoryEntry e) { Calls.Add("delete"); }
            public void CommitChanges(DirectoryEntry e) { Calls.Add("commit"); if (--FailCommit == 0) throw new COMException("exists", -2147019886); }
        }

        private static QcAttributeCollection UserAttributes(params QcAttribute[] extra)
        {
            var attributes = new QcAttributeCollection { new QcAttribute("sn", "Lee"), new QcAttribute(Password, "pw") };
            foreach (var a in extra) attributes.Add(a);
            return attributes;
        }

        [Fact]
        public void UserCreationWritesSettingsAfterTheAccountExistsAndNeverAsPlainAttributes()
        {
            var native = new Recorder();
            // the stand-in entry has no path to build the result from: the calls are what counts
            Record.Exception(() => new AdamUserCreationStrategy(native).CreateObject(null, "user", "ou=p", "Ann", UserAttributes(
                    new QcAttribute("chahvjUuiarlmwHaFezwDfira_V462WV20-5413-70g4-2534-433ME78C8Q4O", true),
                    new QcAttribute("cadbksJimwuuBcexqrdt_U890DN21-3040-30r4-8002-853AD94W2J9P", true),
                    new QcAttribute("msDS-UserAccountDisabled", false)), "cn", new QcAttributeNameCollection()));

            Assert.Equal(new[] { "create cn=Ann", "sn=Lee", "userPassword:pw", "commit", "pwdLastSet:0", "msDS-UserAccountDisabled:False", "commit", "canChange False" }, native.Calls.Take(8));
        }

        [Theory]
        [InlineData(1, "ObjectAlreadyExistException", "create cn=Ann,sn=Lee,userPassword:pw,commit")]
        [InlineData(2, "COMException", "create cn=Ann,sn=Lee,userPassword:pw,commit,commit,delete")]
        public void UserCreationReportsANameClashAndDeletesAHalfMadeUser(int failingCommit, string error, string calls)
        {
            var native = new Recorder { FailCommit = failingCommit };

            var ex = Assert.ThrowsAny<Exception>(() => new AdamUserCreationStrategy(native).CreateObject(null, "user", "ou=p", "Ann", UserAttributes(), "cn", new QcAttributeNameCollection()));

            Assert.Equal(error, ex.GetType().Name);
            Assert.Equal(calls, string.Join(",", native.Calls));
        }
    }
}
