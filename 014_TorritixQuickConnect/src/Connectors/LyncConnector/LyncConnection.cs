/*
 * Manages one administrative session to a remote PowerShell endpoint and turns connector requests
 * into Cs cmdlet calls. The constructor checks the server and credentials and opens the session
 * through Connect, which also loads the XML schema. Only after that does it resolve serverVersion,
 * because GetServerVersion itself runs a remote command. Schema queries filter classes and
 * attributes by CheckVersion against that version. User and policy operations resolve an identity
 * and an optional domain controller, then call Enable-, Set-, Move-, Disable-, Get- or Grant-
 * cmdlets through the shared PowerShellRunspace; Dispose closes the session.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using LogLevel = NLog.LogLevel;

namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    public class LyncConnection : IDisposable
    {
        #region Fields

        /// <summary>
        /// The trimmed login and password are kept only so that Connect can build the PSCredential
        /// for the remote session.
        /// </summary>
        private readonly string login;
        private readonly string password;
        private readonly string server;
        private readonly string lyncUri;
        /// <summary>
        /// Set once in the constructor and parsed by CheckVersion with System.Version, so it has to
        /// be a dotted numeric string such as "4.0".
        /// </summary>
        private readonly string serverVersion;

        /// <summary>
        /// Every command method runs through this one runspace. It is null until Connect creates
        /// it, and the instance is kept, closed, after Dispose.
        /// </summary>
        private PowerShellRunspace psRunspace;

        #endregion

        #region Logger

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        public LyncConnection(IConnectionParameterCollection parameters)
        {
            // A missing or whitespace-only ServiceAPIUrl leaves server null or empty, and the
            // check below rejects both.
            if (parameters.Contains("ServiceAPIUrl"))
            {
                server = parameters["ServiceAPIUrl"].Value.Trim();
            }
            if (string.IsNullOrEmpty(server))
            {
                throw new Exception(Resources.Text_ConnectionComputerNameNotSpecified);
            }

            lyncUri = "https://" + server + "/ocspowershell";


            if (parameters.Contains("AdministratorLogin"))
            {
                login = parameters["AdministratorLogin"].Value.Trim();
            }
            if (parameters.Contains("AdministratorPassword"))
            {
                password = parameters["AdministratorPassword"].Value.Trim();
            }
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
            {
                throw new Exception(Resources.Text_ConnectionUsernameOrPasswordNotSpecified);
            }

            // Connect must run before the version lookup below, because GetServerVersion executes
            // a command on the session that Connect opens.
            Connect();

            if (parameters.Contains("ServerVersion"))
            {
                serverVersion = parameters["ServerVersion"].Value.Trim();
            }

            // The version is resolved in this order: an explicit ServerVersion parameter, then the
            // value the server reports, then "4.0" when that lookup failed and returned an empty
            // string.
            if (string.IsNullOrEmpty(serverVersion))
            {
                serverVersion = GetServerVersion();
            }

            if (string.IsNullOrEmpty(serverVersion))
            {
                serverVersion = "4.0";
            }
        }
        #endregion

        #region Schema

        /// <summary>
        /// LoadSchema fills this during Connect, and Disconnect sets it to null, so it is null
        /// after Dispose.
        /// </summary>
        public List<LyncClassSchema> Schema { get; private set; }

        /// <summary>
        /// An empty version marks an item that exists in every server version. Otherwise the
        /// versions are compared component by component. With serverVersion "4.0", "5.0" gives
        /// false and "4.0" gives true. "4.0.7577" also gives false, because the undefined build
        /// part of "4.0" counts as lower. A string the Version constructor cannot parse makes it
        /// throw.
        /// </summary>
        public bool CheckVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return true;
            }
            var myVersion = new Version(serverVersion);
            var otherVersion = new Version(version);

            return myVersion >= otherVersion;
        }

        /// <summary>
        /// Each name has three uses here: an attribute name on incoming entries, the suffix of a
        /// Grant-Cs cmdlet in SetUserPolicy, and the suffix of a Get-Cs cmdlet in GetPolicies and
        /// GetPolicy.
        /// </summary>
        public static readonly string[] PolicyTypes = new[]
                                      {
                                          "ClientVersionPolicy",
                                          "ConferencingPolicy",
                                          "PinPolicy",
                                          "ExternalAccessPolicy",
                                          "ArchivingPolicy",
                                          "LocationPolicy",
                                          "ClientPolicy",
                                          "DialPlan",
                                          "VoicePolicy",
                                          "MobilityPolicy",
                                          "PersistentChatPolicy"
                                      };

        /// <summary>
        /// An attribute holding this value, or an empty string, is granted with an empty policy
        /// name. Any other value is prefixed with PolicyScope, so "Sales" becomes "Tag:Sales".
        /// </summary>
        public static readonly string DefaultPolicy = "<Automatic>";
        public static readonly string PolicyScope = "Tag:";

        public IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            // The version filter is deferred, so CheckVersion runs only when the caller enumerates
            // the result.
            return from item in Schema where CheckVersion(item.Version) select item.GetSchemaDefinition();
        }

        public IEnumerable<AttributeSchemaDefinition> GetAttributes(string className)
        {
            // Class names are matched case-sensitively, and an unknown name returns null rather
            // than an empty sequence.
            LyncClassSchema schema = Schema.FirstOrDefault(x => x.Name == className);
            if (schema == null)
            {
                return null;
            }

            var result = from item in schema.Attributes where CheckVersion(item.Version) select item.GetSchemaDefinition();

            // Every known class gets this extra single-valued string attribute, so a caller can
            // name a domain controller; GetUserDomainController reads it before doing any lookup.
            var domainController = new AttributeSchemaDefinition
            {
                Name = "DomainController",
                DisplayName = "Domain Controller",
                IsObjectReference = false,
                IsSingleValued = true,
                Type = QcAttributeType.String
            };

            return result.Concat(
                 new[] { domainController }
                 );
        }
        /// <summary>
        /// Returns the first attribute present in the order Identity, DistinguishedName,
        /// SipAddress, DisplayName, or null when none is present. With createFlag true SipAddress
        /// is skipped. CreateUser, which always has a SipAddress, therefore falls back to
        /// DisplayName unless Identity or DistinguishedName is given.
        /// </summary>
        public string GetUserIdentity(QcAttributeCollection attributes, bool createFlag = false)
        {
            if (attributes.Contains("Identity"))
            {
                return attributes["Identity"].GetStringValue();
            }
            if (attributes.Contains("DistinguishedName"))
            {
                return attributes["DistinguishedName"].GetStringValue();
            }
            if (!createFlag)
            {
                if (attributes.Contains("SipAddress"))
                {
                    return attributes["SipAddress"].GetStringValue();
                }
            }
            if (attributes.Contains("DisplayName"))
            {
                return attributes["DisplayName"].GetStringValue();
            }

            return null;
        }

        public string GetUserDomainController(string dn)
        {
            var keysvalues = dn.Split(',');

            var keysvaluesTrimmed = from item in keysvalues select item.Trim();

            //leave tags that start with DC (ignore case)
            var dcEntries = from item in keysvaluesTrimmed where (item.StartsWith("DC", StringComparison.InvariantCultureIgnoreCase)) select item;

            // The seed is empty, so the first suffix is taken as it is and each later one is
            // joined with a dot, keeping the left-to-right order of the DN.
            var domain = dcEntries.Aggregate(string.Empty, (result, next) =>
            {
                // The value is everything after the first equals sign, so "DC = corp" also gives
                // "corp" after Trim.
                int index = next.IndexOf("=", StringComparison.Ordinal);
                string suffix = next.Substring(index + 1).Trim();

                if (result == string.Empty)
                {
                    return suffix;
                }

                return result + "." + suffix;
            });

            string path = string.Format("LDAP://{0}/rootDse", domain);
            // FastBind with null user and password binds in the current security context. The bind
            // happens when the property is first read, so directory errors appear on the next
            // line.
            var userEntry = new DirectoryEntry(path, null, null, AuthenticationTypes.FastBind);

            // Gives null when rootDSE holds no dnsHostName value.
            string result2 = (string)userEntry.Properties["dnsHostName"].Value;

            return result2;
        }

        /// <summary>
        /// The domain controller is resolved in this order: an explicit DomainController attribute,
        /// then a DistinguishedName attribute, then a Get-CsAdUser lookup by GetUserIdentity. Any
        /// failure, including remote cmdlet errors, is logged and gives null, and callers then
        /// simply leave out the DomainController parameter.
        /// </summary>
        public string GetUserDomainController(QcAttributeCollection attributes, bool createFlag = false)
        {
            if (attributes.Contains("DomainController"))
            {
                var dc = attributes["DomainController"].GetStringValue();
                return dc;
            }
            try
            {
                string dn;

                if (attributes.Contains("DistinguishedName"))
                {
                    dn = attributes["DistinguishedName"].GetStringValue();
                }
                else
                {
                    string id = GetUserIdentity(attributes, createFlag);

                    if (string.IsNullOrEmpty(id))
                    {
                        return null;
                    }

                    var parameters = new Dictionary<string, object>();
                    parameters.Add("Identity", id);
                    // SingleOrDefault gives null when there is no match and throws when there are
                    // several; that exception lands in the catch below.
                    var user = psRunspace.Execute("Get-CsAdUser", parameters).SingleOrDefault();

                    if (user == null)
                    {
                        return null;
                    }

                    dn = (string)user.Properties["DistinguishedName"].Value;
                }
                if (!string.IsNullOrEmpty(dn))
                {
                    return GetUserDomainController(dn);
                }
            }
            catch (Exception ex)
            {
                log.LogException(LogLevel.Error, "GetUserDomainController Failed", ex);
            }
            return null;
        }
        #endregion

        #region LyncConnection

        /// <summary>
        /// Lists every user that Get-CsUser returns when called with no filter.
        /// </summary>
        public IEnumerable<LyncUser> GetUsers()
        {
            return GetUsers(null, null);
        }

        /// <summary>
        /// The cmdlet runs right away; only the wrapping into LyncUser is deferred. Each
        /// enumeration of the result therefore builds new LyncUser objects over the same PSObjects.
        /// An empty id or dc leaves that parameter out.
        /// </summary>
        private IEnumerable<LyncUser> GetUsers(string id, string dc)
        {
            log.Debug("GetUsers({0})", id);

            var parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(id))
            {
                parameters.Add("Identity", id);
            }

            if (!string.IsNullOrEmpty(dc))
            {
                parameters.Add("DomainController", dc);
            }

            var result = psRunspace.Execute("Get-CsUser", parameters);

            return from psObject in result
                   select new LyncUser(this, psObject);
        }
        // this is determines if the users is a lync user
        public LyncUser GetUser(string id, string dc = null)
        {
            log.Debug("GetUser({0})", id);

            // An empty id would make GetUsers list all users and return the first one, so it is
            // rejected here. A user the cmdlet does not return gives null.
            if (string.IsNullOrEmpty(id))
            {
                throw new Exception(Resources.Text_UserIdentityNotSpecified);
            }

            return GetUsers(id, dc).FirstOrDefault();
        }

        /// <summary>
        /// Closes the remote session and clears Schema, but keeps the PowerShellRunspace instance
        /// so that Connect can reuse it.
        /// </summary>
        private void Disconnect()
        {
            if (psRunspace != null)
            {
                psRunspace.CloseRemote();
                Schema = null;
            }
        }

        /// <summary>
        /// The order matters: close the old session, reload the schema, then open a new remote
        /// session with the stored credentials. A failure in OpenRemote propagates out of the
        /// constructor.
        /// </summary>
        private void Connect()
        {
            Disconnect();

            LoadSchema();

            if (psRunspace == null)
            {
                psRunspace = new PowerShellRunspace();
            }

            var cred = GetPSCredential(login, password);
            psRunspace.OpenRemote(cred, lyncUri, null);
        }

        /// <summary>
        /// Copies the plain password one character at a time into a SecureString, the form that
        /// PSCredential takes.
        /// </summary>
        private PSCredential GetPSCredential(string login, string password)
        {
            var securePassword = new SecureString();

            for (int i = 0; i < password.Length; i++)
            {
                securePassword.AppendChar(password[i]);
            }

            return new PSCredential(login, securePassword);
        }

        /// <summary>
        /// Schema comes from an XML resource, not from the server. If the resource cannot be read,
        /// XmlSerializer throws InvalidOperationException.
        /// </summary>
        private void LoadSchema()
        {
            var serializer = new XmlSerializer(typeof(List<LyncClassSchema>));
            using (var reader = new StringReader(Resources.LyncSchema))
            {
                Schema = (List<LyncClassSchema>)serializer.Deserialize(reader);
            }
            log.Debug("Loaded {0} schema classes.", Schema.Count);
        }
        #endregion

        #region SystemConnection
        #region Create/Delete/Modify SystemEntry


        /// <summary>
        /// Runs up to three remote steps: Enable-CsUser with identity, SIP address and registrar
        /// pool; Set-CsUser for optional settings; then one Grant-Cs call per policy attribute.
        /// Execute throws at the first cmdlet error, and any steps already run stay applied. The
        /// user is then read back with the same identity and domain controller.
        /// </summary>
        public LyncUser CreateUser(QcAttributeCollection attributes)
        {
            if (!attributes.Contains("SipAddress") || !attributes.Contains("RegistrarPool"))
            {
                throw new Exception(Resources.Text_CreateUserRequiredAttributesNotSpecified);
            }

            string id = GetUserIdentity(attributes, true);
            if (string.IsNullOrEmpty(id))
            {
                throw new Exception(Resources.Text_CreateUserIdenityNotSpecified);
            }


            // createFlag true keeps SipAddress out of the identity used for the Get-CsAdUser
            // lookup. A null result just leaves out DomainController.
            string dc = GetUserDomainController(attributes, true);

            var parameters = new Dictionary<string, object>();
            parameters.Add("Identity", id);
            parameters.Add("SipAddress", attributes["SipAddress"].GetStringValue());
            parameters.Add("RegistrarPool", attributes["RegistrarPool"].GetStringValue());
            if (!string.IsNullOrEmpty(dc))
            {
                parameters.Add("DomainController", dc);
            }

            psRunspace.Execute("Enable-CsUser", parameters);


            //set option attributes
            parameters.Clear();

            // Boolean attributes are passed as bool and all others as strings, so each cmdlet
            // parameter gets a typed value.
            string[] optionalValues = { "AudioVideoDisabled", "Enabled", "EnterpriseVoiceEnabled", "RemoteCallControlTelephonyEnabled", "HostedVoiceMail", "LineServerURI", "LineURI", "PrivateLine" };
            foreach (var optionalValue in optionalValues)
            {
                if (attributes.Contains(optionalValue))
                {
                    if (attributes[optionalValue].Type == QcAttributeType.Boolean)
                    {
                        parameters.Add(optionalValue, attributes[optionalValue].GetBooleanValue());
                    }
                    else
                    {
                        parameters.Add(optionalValue, attributes[optionalValue].GetStringValue());
                    }
                }
            }

            // Identity and DomainController are added only after this count check, so Set-CsUser
            // runs only when at least one optional attribute was supplied.
            if (parameters.Count > 0)
            {
                parameters.Add("Identity", id);
                if (!string.IsNullOrEmpty(dc))
                {
                    parameters.Add("DomainController", dc);
                }
                psRunspace.Execute("Set-CsUser", parameters);
            }

            //set policies
            foreach (var policyType in PolicyTypes)
            {
                // Example: ConferencingPolicy "Sales" calls Grant-CsConferencingPolicy with
                // PolicyName "Tag:Sales", while "<Automatic>" or an empty value passes an empty
                // PolicyName.
                if (attributes.Contains(policyType))
                {
                    var policyValue = attributes[policyType].GetStringValue();
                    if (string.IsNullOrEmpty(policyValue) || policyValue == DefaultPolicy)
                    {
                        SetUserPolicy(id, policyType, string.Empty, dc);
                    }
                    else
                    {
                        var policyValueScoped = PolicyScope + attributes[policyType].GetStringValue();
                        SetUserPolicy(id, policyType, policyValueScoped, dc);
                    }
                }
            }

            //reload the newly created user object
            return GetUser(id, dc);
        }
        //basically removes lync attributes.
        public void DeleteUser(SystemEntry targetObject)
        {
            // The identity comes from the entry's stored attributes without createFlag, so a
            // SipAddress can serve as the identity given to Disable-CsUser.
            string id = GetUserIdentity(targetObject.Attributes);
            log.Debug("DeleteUser({0})", id);

            var parameters = new Dictionary<string, object>();
            parameters.Add("Identity", id);
            string dc = GetUserDomainController(targetObject.Attributes);
            if (!string.IsNullOrEmpty(dc))
            {
                parameters.Add("DomainController", dc);
            }

            psRunspace.Execute("Disable-CsUser", parameters);
        }

        /// <summary>
        /// Follows the same flow as CreateUser, with two differences: a pool change goes through
        /// Move-CsUser, and SipAddress is an updatable setting here. The entry's stored attributes
        /// give the identity and domain controller, and the modification collection gives the new
        /// values.
        /// </summary>
        public LyncUser ModifyUser(SystemEntry targetObject, QcAttributeModificationCollection attributes)
        {
            string id = GetUserIdentity(targetObject.Attributes);
            log.Debug("ModifyUser({0},{1})", id, attributes);
            string dc = GetUserDomainController(targetObject.Attributes);

            var parameters = new Dictionary<string, object>();

            if (attributes.Contains("RegistrarPool"))
            {
                //The registrarpool property value can only be updated by using Move-CsUser!

                parameters.Add("Identity", id);
                parameters.Add("Target", attributes["RegistrarPool"].GetStringValue());
                if (!string.IsNullOrEmpty(dc))
                {
                    parameters.Add("DomainController", dc);
                }
                // With Confirm false the move runs without a confirmation prompt.
                parameters.Add("Confirm", false);

                psRunspace.Execute("Move-CsUser", parameters);
            }

            // Cleared so that the Move-CsUser arguments are not passed on to Set-CsUser.
            parameters.Clear();

            string[] optionalValues = { "AudioVideoDisabled", "Enabled", "EnterpriseVoiceEnabled", "RemoteCallControlTelephonyEnabled", "HostedVoiceMail", "LineServerURI", "LineURI", "PrivateLine", "SipAddress" };
            foreach (var optionalValue in optionalValues)
            {
                if (attributes.Contains(optionalValue))
                {
                    if (attributes[optionalValue].Type == QcAttributeType.Boolean)
                    {
                        parameters.Add(optionalValue, attributes[optionalValue].GetBooleanValue());
                    }
                    else
                    {
                        parameters.Add(optionalValue, attributes[optionalValue].GetStringValue());
                    }
                }
            }

            if (parameters.Count > 0)
            {
                parameters.Add("Identity", id);
                if (!string.IsNullOrEmpty(dc))
                {
                    parameters.Add("DomainController", dc);
                }
                psRunspace.Execute("Set-CsUser", parameters);
            }

            //set policies
            foreach (var policyType in PolicyTypes)
            {
                if (attributes.Contains(policyType))
                {
                    var policyValue = attributes[policyType].GetStringValue();
                    if (string.IsNullOrEmpty(policyValue) || policyValue == DefaultPolicy)
                    {
                        SetUserPolicy(id, policyType, string.Empty, dc);
                    }
                    else
                    {
                        var policyValueScoped = PolicyScope + attributes[policyType].GetStringValue();
                        SetUserPolicy(id, policyType, policyValueScoped, dc);
                    }
                }
            }

            // Reloads the user with the identity and domain controller resolved before the
            // changes.
            return GetUser(id, dc);
        }

        /// <summary>
        /// attributeName becomes the cmdlet suffix, so only PolicyTypes names form an existing
        /// Grant-Cs command. An empty policyname is what CreateUser and ModifyUser send for
        /// "&lt;Automatic&gt;".
        /// </summary>
        public void SetUserPolicy(string userId, string attributeName, string policyname, string dc)
        {
            log.Debug("SetUserPolicy({0},{1},{2})", userId, attributeName, policyname);

            //e.g. "Grant-CsPinPolicy" -Identity "username" -PolicyName Tag:policyname
            var parameters = new Dictionary<string, object>();
            parameters.Add("Identity", userId);
            parameters.Add("PolicyName", policyname);
            if (!string.IsNullOrEmpty(dc))
            {
                parameters.Add("DomainController", dc);
            }
            psRunspace.Execute("Grant-Cs" + attributeName, parameters);
        }

        #endregion

        #region Policies

        public IEnumerable<LyncPolicy> GetPolicies(string policyType)
        {
            // The filter "tag:*" limits results to identities matching that pattern, the same
            // scope that PolicyScope adds when policies are granted.
            var scriptResult = psRunspace.Execute("Get-Cs" + policyType, new Dictionary<string, object>() { { "Filter", "tag:*" } });


            var result = from psObject in scriptResult
                         select new LyncPolicy(policyType, this, psObject);

            return result;
        }

        public LyncPolicy GetPolicy(string policyType, string identity)
        {
            var scriptResult = psRunspace.Execute("Get-Cs" + policyType, new Dictionary<string, object>() { { "Identity", identity } });


            var result = from psObject in scriptResult
                         select new LyncPolicy(policyType, this, psObject);

            // Gives null when the cmdlet returns nothing; cmdlet errors throw from Execute
            // instead.
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Finds users by filtering Get-CsUser on the property named after the policy type.
        /// Example: ObjectClass "ConferencingPolicy" with Identity "Tag:Sales" gives the filter
        /// ConferencingPolicy -eq "Tag:Sales".
        /// </summary>
        public IEnumerable<SystemEntry> GetPolicyMembers(SystemEntry targetObject, QcAttributeNameCollection attributesToLoad)
        {
            var policyIdentity = targetObject.Attributes["Identity"].GetStringValue();
            var policyObjectClass = targetObject.Attributes["ObjectClass"].GetStringValue();

            // Doubling each embedded double quote keeps it literal inside the quoted filter value;
            // a null identity gives an empty quoted value.
            var escapedIdentity = policyIdentity == null ? null : policyIdentity.Replace("\"", "\"\"");
            var filter = string.Format("{0} -eq \"{1}\"", policyObjectClass, escapedIdentity);
            var scriptResult = psRunspace.Execute("Get-CsUser", new Dictionary<string, object>() { { "Filter", filter } });

            return scriptResult.Select(obj => new LyncUser(this, obj).GetQcObject(attributesToLoad));
        }

        /// <summary>
        /// Add and Replace both grant the policy to each listed user, without revoking it from
        /// anyone else. Delete grants an empty policy name, and any other operation does nothing.
        /// Each user takes one remote call, and the first error stops the loop.
        /// </summary>
        public void UpdatePolicyMembers(SystemEntry targetObject, QcAttributeOperation operation, IEnumerable<SystemEntry> users)
        {
            var policyIdentity = targetObject.Attributes["Identity"].GetStringValue();
            var policyObjectClass = targetObject.Attributes["ObjectClass"].GetStringValue();
            var command = string.Format("Grant-Cs{0}", policyObjectClass);
            switch (operation)
            {
                case QcAttributeOperation.Add:
                case QcAttributeOperation.Replace:
                    foreach (var user in users)
                    {
                        var userIdentity = user.Attributes["Identity"].GetStringValue();
                        psRunspace.Execute(command, new Dictionary<string, object>() { { "Identity", userIdentity }, { "PolicyName", policyIdentity } });
                    }
                    break;
                case QcAttributeOperation.Delete:
                    foreach (var user in users)
                    {
                        var userIdentity = user.Attributes["Identity"].GetStringValue();
                        psRunspace.Execute(command, new Dictionary<string, object>() { { "Identity", userIdentity }, { "PolicyName", string.Empty } });
                    }
                    break;
            }
        }
        #endregion
        #region Extra Entries (not actually from user only)

        /// <summary>
        /// Builds a synthetic entry with no directory object behind it. Each call runs Get-CsPool
        /// and Get-CsSipDomain remotely.
        /// </summary>
        public SystemEntry GetSettingsSystemEntry(QcAttributeNameCollection qcAttributeNameCollection)
        {
            var result = new SystemEntry();
            result.ObjectType = "LyncSettings";
            result.Attributes.Add("Identity", "LyncSettings");
            result.Attributes.Add("ObjectClass", "LyncSettings");


            result.Attributes.Add(new QcAttribute("ServerVersion", serverVersion));
            result.Attributes.Add(new QcAttribute("Pools", GetPools()));
            result.Attributes.Add(new QcAttribute("Domains", GetDomains()));

            return result;
        }

        public List<string> GetPools()
        {
            // A null parameter map makes Execute add no parameters. The Identity member of each
            // result is turned into a string.
            var scriptResult = psRunspace.Execute("Get-CsPool", null);
            return scriptResult.Select(psObject => psObject.Members["Identity"].Value.ToString()).ToList();
        }

        public List<string> GetDomains()
        {
            var scriptResult = psRunspace.Execute("Get-CsSipDomain", null);
            return scriptResult.Select(psObject => psObject.Members["Identity"].Value.ToString()).ToList();
        }

        #endregion

        #region PoSh Utility

        /// <summary>
        /// Reads ProductVersion from the replication status of this connection's own server.
        /// Anything other than exactly one result, or any remote error, is logged and gives an
        /// empty string, which the constructor then replaces with "4.0".
        /// </summary>
        public string GetServerVersion()
        {
            try
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("ReplicaFqdn", server);
                var scriptResult = psRunspace.Execute("Get-CsManagementStoreReplicationStatus", parameters);
                if (scriptResult.Count != 1)
                {
                    throw new Exception("result.Count != 1");
                }

                var psObject = scriptResult[0];
                var productVersion = (string)psObject.Properties["ProductVersion"].Value;
                return productVersion;
            }
            catch (Exception ex)
            {
                log.LogException(LogLevel.Error, "GetServerVersion failed", ex);
            }
            return String.Empty;
        }

        #endregion
        #endregion
        #region Dispose

        /// <summary>
        /// Can be called more than once: on a second call CloseRemote finds its runspace already
        /// null and does nothing.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }
        #endregion
        }
    }
