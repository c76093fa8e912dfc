using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Novell.Directory.Ldap;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.GenericLDAPConnector
{
    /// <summary>
    /// The connector of an LDAP v3 directory: its parameters are those LdapConnectionInfoHelper
    /// describes (the server kinds' helpers only change their defaults); entries are found by DN,
    /// containers are entries of the classes that ConnectorConfig.xml lists under SelfConfig.
    /// Runs on Novell.Directory.Ldap, the LDAP client that Mono ships.
    /// </summary>
    public class ConnectorImpl : IConnect, ISchema, IBrowse, IImport, IExport
    {
        /// <summary>The password pseudo-attributes of the connectors (new and old password), kept in userPassword.</summary>
        public const string NewPassword = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";
        public const string OldPassword = "oldPassword_C582DC29-4195-47a1-9753-074AA70F7B6F";
        private const string UserPassword = "userPassword";

        private static readonly string[] DefaultContainerClasses = { "organization", "organizationalUnit", "container", "domain", "dcObject", "domainDNS", "locality", "country" };

        private LdapConnection connection;
        private LdapConnectionInfoHelper info;
        private IList<string> namingContexts;
        private IList<string> containerClasses;
        private LdapSchema schema;

        /// <summary>The helper of this server kind, bound to the connection's parameters.</summary>
        protected virtual LdapConnectionInfoHelper CreateConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
            return new LdapConnectionInfoHelper().Bind(connectionParameters);
        }

        #region IConnect

        public void Connect(IConnectionParameterCollection connectionParameters)
        {
            this.Disconnect();
            var helper = this.CreateConnectionInfoHelper(connectionParameters);
            if (string.IsNullOrEmpty(helper.Server.Value))
            {
                throw new ArgumentException("The LDAP server is not set.");
            }

            var ldap = new LdapConnection();
            ldap.SecureSocketLayer = helper.Ssl.ValueWithDefault;
            if (helper.ConnectionTimeout.Value.HasValue)
            {
                ldap.Constraints.TimeLimit = (int)helper.ConnectionTimeout.Value.Value.TotalMilliseconds;
            }
            ldap.Connect(helper.Server.Value, helper.Port.ValueWithDefault);
            try
            {
                // Anonymous is credential binding without a user (see the migration's converters);
                // the service account has no identity that a simple bind can carry, so it binds
                // anonymously too.
                string user = helper.BindType.ValueWithDefault == BindTypes.BindUsingServiceAccount ? null : helper.User.Value;
                if (!string.IsNullOrEmpty(user))
                {
                    ldap.Bind(helper.ProtocolVersion.ValueWithDefault, user, helper.Password.Value ?? string.Empty);
                }
                else
                {
                    ldap.Bind(helper.ProtocolVersion.ValueWithDefault, null, (string)null);
                }

                var checkedContexts = helper.NamingContexts.ValueWithDefault.Where(nc => nc.IsChecked).Select(nc => nc.Dn).ToList();
                this.namingContexts = checkedContexts.Count > 0 ? checkedContexts : ReadValues(ldap.Read(string.Empty, new[] { "namingContexts" }), "namingContexts");
            }
            catch
            {
                ldap.Disconnect();
                throw;
            }

            this.connection = ldap;
            this.info = helper;
            this.containerClasses = ReadContainerClasses(Path.Combine(helper.ConfigFilePath.ValueWithDefault, helper.ConfigFileName.ValueWithDefault));
        }

        public bool IsConnected()
        {
            return this.connection != null && this.connection.Connected;
        }

        public void Disconnect()
        {
            if (this.connection != null)
            {
                try
                {
                    this.connection.Disconnect();
                }
                finally
                {
                    this.connection = null;
                    this.schema = null;
                }
            }
        }

        #endregion

        #region ISchema

        public IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            var classes = this.Schema.ObjectClassSchemas;
            var result = new List<ClassSchemaDefinition>();
            while (classes.MoveNext())
            {
                var oc = (LdapObjectClassSchema)classes.Current;
                result.Add(new ClassSchemaDefinition(oc.Names[0], oc.Names[0]));
            }
            return result;
        }

        /// <summary>The unique ids of the server kinds (the connectors' default anchors): operational, no class lists them.</summary>
        private static readonly string[] UniqueIdAttributes = { "entryUUID", "guid", "nsUniqueId" };

        /// <summary>
        /// The attributes a class may hold, its superior classes' included, and the unique ids that the directory's schema
        /// holds; an unknown class has none.
        /// </summary>
        public IEnumerable<AttributeSchemaDefinition> GetAttributes(string className)
        {
            var names = new List<string>();
            var pending = new Queue<string>(new[] { className });
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            while (pending.Count > 0)
            {
                var oc = this.Schema.getObjectClassSchema(pending.Dequeue());
                if (oc == null || !seen.Add(oc.Names[0]))
                {
                    continue;
                }
                names.AddRange((oc.RequiredAttributes ?? new string[0]).Concat(oc.OptionalAttributes ?? new string[0]));
                foreach (var superior in oc.Superiors ?? new string[0])
                {
                    pending.Enqueue(superior);
                }
            }
            if (seen.Count > 0)
            {
                names.AddRange(UniqueIdAttributes);
            }

            return names.Distinct(StringComparer.OrdinalIgnoreCase).Select(n => this.Schema.getAttributeSchema(n)).Where(a => a != null)
                .Select(a => new AttributeSchemaDefinition(a.Names[0], a.Names[0]) { Type = this.GetAttributeType(a.Names[0]), IsSingleValued = a.SingleValued })
                .ToList();
        }

        #endregion

        #region IBrowse

        /// <summary>A container's id is its DN.</summary>
        public ContainerEntry LookupContainerById(string containerId)
        {
            return this.LookupContainerByPath(containerId);
        }

        public ContainerEntry LookupContainerByPath(string path)
        {
            var entry = this.ReadEntry(path, new[] { "objectClass", "description" });
            if (entry == null)
            {
                throw new ArgumentException(string.Format("The container '{0}' does not exist.", path));
            }
            return this.AsContainer(entry);
        }

        /// <summary>Without a root, the naming contexts; else the containers right below the root.</summary>
        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            if (rootContainer == null)
            {
                return this.CheckConnection().namingContexts.Select(this.LookupContainerByPath).ToList();
            }
            var filter = "(|" + string.Concat(this.containerClasses.Select(c => "(objectClass=" + c + ")")) + ")";
            return this.Search(rootContainer.Path, LdapConnection.SCOPE_ONE, filter, new[] { "objectClass", "description" }).Select(this.AsContainer).ToList();
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            return IsBelow(possibleChildContainer.Path, parentContainer.Path);
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            return possibleChild.ParentPath != null &&
                (string.Equals(Normalize(possibleChild.ParentPath), Normalize(parentContainer.Path)) || IsBelow(possibleChild.ParentPath, parentContainer.Path));
        }

        #endregion

        #region IImport

        /// <summary>
        /// The entries of the object type (objectClass) in the included containers and their
        /// subtrees, less those in excluded ones; without an included container, in every naming
        /// context.
        /// </summary>
        public IEnumerable<SystemEntry> Import(ImportContext context)
        {
            this.CheckConnection();
            var included = context.ScopeConfiguration.Where(s => s.Type == ScopeEntryType.Include).Select(s => s.Container.Path).ToList();
            var excluded = context.ScopeConfiguration.Where(s => s.Type == ScopeEntryType.Exclude).Select(s => s.Container.Path).ToList();
            if (included.Count == 0)
            {
                included.AddRange(this.namingContexts);
            }
            // a container inside another included one would give its entries twice
            included = included.Where(c => !included.Any(o => IsBelow(c, o))).ToList();

            var attributes = AttributesToRequest(context.AttributesToLoad);
            var filter = "(objectClass=" + EscapeFilterValue(context.ObjectType) + ")";
            foreach (var root in included)
            {
                foreach (var entry in this.Search(root, LdapConnection.SCOPE_SUB, filter, attributes))
                {
                    if (!excluded.Any(e => string.Equals(Normalize(e), Normalize(entry.DN)) || IsBelow(entry.DN, e)))
                    {
                        yield return this.AsSystemEntry(entry, context.ObjectType, context.AttributesToLoad);
                    }
                }
            }
        }

        /// <summary>
        /// The entry as it stands now, found by its DN, or, for an object that names none (a 5.3 client's, whose unique id
        /// stands among its attributes), by its unique id, as the AD connector finds one by objectGUID; null when it is gone.
        /// </summary>
        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            var id = objectToReimport.Path == null ? objectToReimport.Attributes.FirstOrDefault(a => UniqueIdAttributes.Contains(a.Name, StringComparer.OrdinalIgnoreCase)) : null;
            var entry = id == null ? this.ReadEntry(objectToReimport.Path, AttributesToRequest(attributesToLoad))
                : this.CheckConnection().namingContexts.SelectMany(nc => this.Search(nc, LdapConnection.SCOPE_SUB, "(" + id.Name + "=" + EscapeFilterValue(id.GetStringValue()) + ")", AttributesToRequest(attributesToLoad))).FirstOrDefault();
            return entry == null ? null : this.AsSystemEntry(entry, objectToReimport.ObjectType, attributesToLoad);
        }

        #endregion

        #region IExport

        /// <summary>
        /// The entry is named by the naming attribute of its object type (or the default one);
        /// when the name is taken, the alternative names are tried in turn.
        /// </summary>
        public SystemEntry Create(ICreateRequest request, QcAttributeNameCollection attributesToLoad)
        {
            this.CheckConnection();
            string namingAttribute = this.GetNamingAttribute(request.ObjectType);
            foreach (var name in NamesToTry(request.Name, request.AlternativeNames))
            {
                string dn = namingAttribute + "=" + EscapeDnValue(name) + "," + request.ParentPath;
                var attributes = new LdapAttributeSet();
                attributes.Add(new LdapAttribute("objectClass", request.ObjectType));
                attributes.Add(new LdapAttribute(namingAttribute, name));
                foreach (var attribute in request.Attributes)
                {
                    if (attribute.Values.Count == 0 || string.Equals(attribute.Name, "objectClass", StringComparison.OrdinalIgnoreCase) || attribute.Name == OldPassword)
                    {
                        continue;
                    }
                    var attributeName = attribute.Name == NewPassword ? UserPassword : attribute.Name;
                    var ldapAttribute = attributes.getAttribute(attributeName) ?? ToLdapAttribute(attributeName, new object[0]);
                    foreach (var value in attribute.Values)
                    {
                        // the name given to the naming attribute is there already
                        if (!(value is string text && ldapAttribute.StringValueArray.Contains(text)))
                        {
                            AddValue(ldapAttribute, value);
                        }
                    }
                    if (!attributes.Contains(ldapAttribute))
                    {
                        attributes.Add(ldapAttribute);
                    }
                }
                try
                {
                    this.connection.Add(new LdapEntry(dn, attributes));
                }
                catch (LdapException e) when (e.ResultCode == LdapException.ENTRY_ALREADY_EXISTS)
                {
                    continue;
                }
                return this.AsSystemEntry(this.ReadEntry(dn, AttributesToRequest(attributesToLoad)), request.ObjectType, attributesToLoad);
            }
            throw new InvalidOperationException(string.Format("An object named '{0}' already exists in '{1}'.", request.Name, request.ParentPath));
        }

        /// <summary>
        /// Add and Delete change the values given; Replace sets them (no values clears the
        /// attribute); Delete without values removes the attribute. The password pseudo-attribute
        /// (the password attribute of ConnectorConfig.xml) sets userPassword; given with the old
        /// password, the old value is deleted and the new one added in one change, as a user's
        /// own password change.
        /// </summary>
        public SystemEntry Modify(SystemEntry targetObject, IModifyAttributesRequest request, QcAttributeNameCollection attributesToLoad)
        {
            this.CheckConnection();
            var newPassword = request.Attributes[NewPassword];
            var oldPassword = request.Attributes[OldPassword];
            var modifications = request.Attributes.Where(a => a != newPassword && a != oldPassword).Select(a => new LdapModification(
                a.Operation == QcAttributeOperation.Add ? LdapModification.ADD : a.Operation == QcAttributeOperation.Delete ? LdapModification.DELETE : LdapModification.REPLACE,
                ToLdapAttribute(a.Name, a.Values.Cast<object>()))).ToList();
            if (newPassword != null && oldPassword != null)
            {
                modifications.Add(new LdapModification(LdapModification.DELETE, new LdapAttribute(UserPassword, oldPassword.GetStringValue())));
                modifications.Add(new LdapModification(LdapModification.ADD, new LdapAttribute(UserPassword, newPassword.GetStringValue())));
            }
            else if (newPassword != null)
            {
                modifications.Add(new LdapModification(LdapModification.REPLACE, new LdapAttribute(UserPassword, newPassword.GetStringValue())));
            }
            if (modifications.Count > 0)
            {
                this.connection.Modify(targetObject.Path, modifications.ToArray());
            }
            return this.ReimportObject(targetObject, attributesToLoad);
        }

        public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad)
        {
            this.CheckConnection();
            var rdn = LdapDN.explodeDN(targetObject.Path, false)[0];
            this.connection.Rename(targetObject.Path, rdn, request.ParentPath, true);
            return this.Reload(rdn + "," + request.ParentPath, targetObject.ObjectType, attributesToLoad);
        }

        /// <summary>The naming attribute stays; when the name is taken, the alternative names are tried in turn.</summary>
        public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad)
        {
            this.CheckConnection();
            var namingAttribute = LdapDN.explodeDN(targetObject.Path, false)[0].Split('=')[0];
            var parent = ParentDn(targetObject.Path);
            foreach (var name in NamesToTry(request.Name, request.AlternativeNames))
            {
                var rdn = namingAttribute + "=" + EscapeDnValue(name);
                try
                {
                    this.connection.Rename(targetObject.Path, rdn, true);
                }
                catch (LdapException e) when (e.ResultCode == LdapException.ENTRY_ALREADY_EXISTS)
                {
                    continue;
                }
                return this.Reload(parent == null ? rdn : rdn + "," + parent, targetObject.ObjectType, attributesToLoad);
            }
            throw new InvalidOperationException(string.Format("An object named '{0}' already exists in '{1}'.", request.Name, parent));
        }

        public void Delete(SystemEntry targetObject)
        {
            this.CheckConnection().connection.Delete(targetObject.Path);
        }

        #endregion

        private ConnectorImpl CheckConnection()
        {
            if (!this.IsConnected())
            {
                throw new InvalidOperationException("The connector is not connected.");
            }
            return this;
        }

        private LdapSchema Schema
        {
            get
            {
                this.CheckConnection();
                return this.schema ?? (this.schema = this.connection.FetchSchema(this.connection.GetSchemaDN()));
            }
        }

        /// <summary>By the attribute's syntax; the texts LDAP gives for other syntaxes are kept as strings.</summary>
        private QcAttributeType GetAttributeType(string attributeName)
        {
            var attribute = this.Schema.getAttributeSchema(attributeName);
            while (attribute != null && attribute.SyntaxString == null && attribute.Superior != null)
            {
                attribute = this.Schema.getAttributeSchema(attribute.Superior);
            }
            switch ((attribute == null ? null : attribute.SyntaxString) ?? string.Empty)
            {
                case "1.3.6.1.4.1.1466.115.121.1.7": return QcAttributeType.Boolean;
                case "1.3.6.1.4.1.1466.115.121.1.27": return QcAttributeType.LargeInteger;
                case "1.3.6.1.4.1.1466.115.121.1.24": return QcAttributeType.DateTime;
                case "1.3.6.1.4.1.1466.115.121.1.5":
                case "1.3.6.1.4.1.1466.115.121.1.8":
                case "1.3.6.1.4.1.1466.115.121.1.28":
                case "1.3.6.1.4.1.1466.115.121.1.40": return QcAttributeType.Binary;
                case "1.3.6.1.4.1.1466.115.121.1.12": return QcAttributeType.ObjectReference;
                default: return QcAttributeType.String;
            }
        }

        private string GetNamingAttribute(string objectType)
        {
            var configured = this.info.NamingAttributes.ValueWithDefault.FirstOrDefault(na => string.Equals(na.ObjectType, objectType, StringComparison.OrdinalIgnoreCase));
            return configured != null ? configured.AttributeName : this.info.DefaultNamingAttribute.ValueWithDefault;
        }

        private SystemEntry Reload(string dn, string objectType, QcAttributeNameCollection attributesToLoad)
        {
            return this.AsSystemEntry(this.ReadEntry(dn, AttributesToRequest(attributesToLoad)), objectType, attributesToLoad);
        }

        private LdapEntry ReadEntry(string dn, string[] attributes)
        {
            try
            {
                return this.CheckConnection().connection.Read(dn, attributes);
            }
            catch (LdapException e) when (e.ResultCode == LdapException.NO_SUCH_OBJECT)
            {
                return null;
            }
        }

        private IEnumerable<LdapEntry> Search(string baseDn, int scope, string filter, string[] attributes)
        {
            var results = this.connection.Search(baseDn, scope, filter, attributes, false);
            while (results.hasMore())
            {
                yield return results.next();
            }
        }

        private ContainerEntry AsContainer(LdapEntry entry)
        {
            var classes = ReadValues(entry, "objectClass");
            return new ContainerEntry
            {
                Id = entry.DN,
                Path = entry.DN,
                DisplayName = RdnValue(entry.DN),
                ObjectType = classes.LastOrDefault(c => this.containerClasses.Contains(c, StringComparer.OrdinalIgnoreCase)) ?? classes.LastOrDefault(),
                ParentPrintablePath = ParentDn(entry.DN),
                Description = ReadValues(entry, "description").FirstOrDefault(),
            };
        }

        private SystemEntry AsSystemEntry(LdapEntry entry, string objectType, QcAttributeNameCollection attributesToLoad)
        {
            var systemEntry = new SystemEntry { Name = RdnValue(entry.DN), ObjectType = objectType, Path = entry.DN, ParentPath = ParentDn(entry.DN) };
            foreach (LdapAttribute attribute in entry.getAttributeSet())
            {
                if (attributesToLoad.Count > 0 && !attributesToLoad.Contains(attribute.Name))
                {
                    continue;
                }
                var type = this.GetAttributeType(attribute.Name);
                if (type == QcAttributeType.Binary)
                {
                    systemEntry.Attributes.Add(new QcAttribute(attribute.Name, attribute.ByteValueArray.Select(v => (byte[])(Array)v).ToList()));
                }
                else
                {
                    var values = attribute.StringValueArray;
                    switch (type)
                    {
                        case QcAttributeType.Boolean:
                            systemEntry.Attributes.Add(new QcAttribute(attribute.Name, values.Select(v => v == "TRUE").ToList()));
                            break;
                        case QcAttributeType.LargeInteger:
                            systemEntry.Attributes.Add(new QcAttribute(attribute.Name, values.Select(long.Parse).ToList()));
                            break;
                        case QcAttributeType.DateTime:
                            systemEntry.Attributes.Add(new QcAttribute(attribute.Name, values.Select(ParseGeneralizedTime).ToList()));
                            break;
                        default:
                            systemEntry.Attributes.Add(new QcAttribute(attribute.Name, values.ToList()));
                            break;
                    }
                }
            }
            return systemEntry;
        }

        private static string[] AttributesToRequest(QcAttributeNameCollection attributesToLoad)
        {
            return attributesToLoad.Count == 0 ? new[] { "*" } : attributesToLoad.Concat(new[] { "objectClass" }).ToArray();
        }

        private static LdapAttribute ToLdapAttribute(string name, IEnumerable<object> values)
        {
            var attribute = new LdapAttribute(name);
            foreach (var value in values)
            {
                AddValue(attribute, value);
            }
            return attribute;
        }

        private static void AddValue(LdapAttribute attribute, object value)
        {
            if (value is byte[] bytes)
            {
                attribute.addValue((sbyte[])(Array)bytes);
            }
            else if (value is bool flag)
            {
                attribute.addValue(flag ? "TRUE" : "FALSE");
            }
            else if (value is DateTime time)
            {
                attribute.addValue(time.ToUniversalTime().ToString("yyyyMMddHHmmss") + "Z");
            }
            else if (value != null)
            {
                attribute.addValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        private static DateTime ParseGeneralizedTime(string value)
        {
            var digits = new string(value.TakeWhile(char.IsDigit).ToArray()).PadRight(14, '0').Substring(0, 14);
            return DateTime.SpecifyKind(DateTime.ParseExact(digits, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);
        }

        private static IList<string> ReadValues(LdapEntry entry, string attributeName)
        {
            var attribute = entry == null ? null : entry.getAttribute(attributeName);
            return attribute == null ? new List<string>() : attribute.StringValueArray.ToList();
        }

        private static IList<string> ReadContainerClasses(string configFile)
        {
            if (File.Exists(configFile))
            {
                using (var reader = XmlReader.Create(configFile))
                {
                    if (reader.ReadToFollowing("SelfConfig") && reader.ReadToFollowing("ContainerClasses"))
                    {
                        return reader.ReadString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
            }
            return DefaultContainerClasses;
        }

        private static IEnumerable<string> NamesToTry(string name, IList<string> alternativeNames)
        {
            return new[] { name }.Concat(alternativeNames ?? new string[0]);
        }

        private static string RdnValue(string dn)
        {
            var rdn = LdapDN.explodeDN(dn, true);
            return rdn.Length == 0 ? dn : rdn[0];
        }

        internal static string ParentDn(string dn)
        {
            var rdns = LdapDN.explodeDN(dn, false);
            return rdns.Length <= 1 ? null : string.Join(",", rdns.Skip(1));
        }

        private static string Normalize(string dn)
        {
            return LdapDN.normalize(dn).ToLowerInvariant();
        }

        /// <summary>True when dn lies below ancestor (at any depth).</summary>
        internal static bool IsBelow(string dn, string ancestor)
        {
            string n = Normalize(dn), a = Normalize(ancestor);
            return n.Length > a.Length && n.EndsWith("," + a, StringComparison.Ordinal);
        }

        /// <summary>RFC 4514: the characters that end or split a DN value are escaped.</summary>
        internal static string EscapeDnValue(string value)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (",+\"\\<>;=".IndexOf(c) >= 0 || (i == 0 && (c == '#' || c == ' ')) || (i == value.Length - 1 && c == ' '))
                {
                    sb.Append('\\');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static string EscapeFilterValue(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
        }
    }
}
