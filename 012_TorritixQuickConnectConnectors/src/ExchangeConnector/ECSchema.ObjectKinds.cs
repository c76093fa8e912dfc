/*
 * Describes, per Exchange version, which object kinds the connector exposes and which attributes
 * each kind supports for create, read and update. ECSchema.GetClasses filters a static list of
 * SchemaClass entries by version, and GetAttributeDefinitions flattens the matching class's
 * SchemaAttribute entries into AttributeSchemaDefinition objects. Each SchemaClass pairs a name
 * with an ExchangeBase subclass that supplies the cmdlet names for reading, creating, changing and
 * removing that kind of object. Attributes are registered through SchemaClass.Add, which calls
 * operation delegates once to fix their Create, Get and Set flags. Later lookups match attribute
 * names ignoring case and activity names exactly, and SchemaHelper supplies validators that fit
 * the AttributeValidate delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.ExchangeConnector;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    static partial class ECSchema
    {
        /// <summary>
        /// The filter runs only when the result is enumerated, and again on each enumeration, so it
        /// reflects the classes collection at that moment. A version with no registered classes
        /// yields an empty sequence rather than failing.
        /// </summary>
        public static IEnumerable<SchemaClass> GetClasses(ExchangeConnectorUI.ExchangeVersion version)
        {
            foreach (SchemaClass schemaClass in classes.Where(x => x.Version == version))
            {
                yield return schemaClass;
            }
        }

        /// <summary>
        /// Class names are compared after ToLower on both sides, so "mailbox" matches a class named
        /// "Mailbox". className must be non-null, or the comparison throws NullReferenceException
        /// once enumeration starts. An unknown name yields nothing. If several classes of the
        /// version share the name, their attributes come one class after another, each as the
        /// attribute's cached definition refreshed from its current fields.
        /// </summary>
        public static IEnumerable<AttributeSchemaDefinition> GetAttributeDefinitions(ExchangeConnectorUI.ExchangeVersion version, string className)
        {
            foreach (SchemaClass schemaClass in GetClasses(version).Where(x => x.Name.ToLower() == className.ToLower()))
            {
                foreach (SchemaAttribute attribute in schemaClass.Attributes)
                {
                    yield return attribute.AttributeDefinition;
                }
            }
        }
    }

    /// <summary>
    /// Carries the cmdlet names and identifying property names for one object kind, and subclasses
    /// fill in objectType and the cmdlet fields in their constructors. Any cmdlet field a subclass
    /// does not assign stays null, which is what separates a read-only kind from a writable one in
    /// these fields.
    /// </summary>
    class ExchangeBase
    {
        protected string objectType;
        protected string getCmdletName;
        protected string setCmdletName;
        protected string newCmdletName;
        protected string removeCmdletName;
        public string ObjectType { get { return objectType; } }
        public string GetCmdletName { get { return getCmdletName; } }
        public string SetCmdletName { get { return setCmdletName; } }
        public string NewCmdletName { get { return newCmdletName; } }
        public string RemoveCmdletName { get { return removeCmdletName; } }
        /// <summary>
        /// These three defaults hold for every subclass in this file, since none reassigns
        /// objectNameProperties, objectIdProperties or identity.
        /// </summary>
        protected string objectNameProperties = "Name";
        public string ObjectNameProperties { get { return objectNameProperties; } }
        protected string objectIdProperties = "Guid";
        public string ObjectIdProperties { get { return objectIdProperties; } }
        protected string identity = "Identity";
        public string Identity { get { return identity; } }
    }

    /// <summary>
    /// This class and every other class here except DistributionGroup, DynamicDistributionGroup,
    /// Mailbox, MailContact and MailUser set only objectType and getCmdletName. For those kinds
    /// NewCmdletName, SetCmdletName and RemoveCmdletName return null.
    /// </summary>
    class ActiveSyncMailboxPolicy : ExchangeBase
    {
        public ActiveSyncMailboxPolicy()
        {
            objectType = "ActiveSyncMailboxPolicy";
            getCmdletName = ExchangeCommandNames.GetActiveSyncMailboxPolicy;
        }
    }

    class AddressList : ExchangeBase
    {
        public AddressList()
        {
            objectType = "AddressList";
            getCmdletName = ExchangeCommandNames.GetAddressList;

        }
    }

    /// <summary>
    /// Create and remove map to Enable-DistributionGroup and Disable-DistributionGroup, so this
    /// pair mail-enables and mail-disables an existing group rather than creating or deleting one.
    /// </summary>
    class DistributionGroup : ExchangeBase
    {
        public DistributionGroup()
        {
            objectType = "DistributionGroup";
            getCmdletName = ExchangeCommandNames.GetDistributionGroup;
            newCmdletName = ExchangeCommandNames.EnableDistributionGroup;
            setCmdletName = ExchangeCommandNames.SetDistributionGroup;
            removeCmdletName = ExchangeCommandNames.DisableDistributionGroup;
        }
    }
    /// <summary>
    /// Unlike the other writable kinds, creation and removal use New- and Remove- cmdlets, which
    /// create and delete the group object itself.
    /// </summary>
    class DynamicDistributionGroup : ExchangeBase
    {
        public DynamicDistributionGroup()
        {
            objectType = "DynamicDistributionGroup";
            getCmdletName = ExchangeCommandNames.GetDynamicDistributionGroup;
            newCmdletName = ExchangeCommandNames.NewDynamicDistributionGroup;
            setCmdletName = ExchangeCommandNames.SetDynamicDistributionGroup;
            removeCmdletName = ExchangeCommandNames.RemoveDynamicDistributionGroup;
        }
    }

    class ExchangeServer : ExchangeBase
    {
        public ExchangeServer()
        {
            objectType = "ExchangeServer";
            getCmdletName = ExchangeCommandNames.GetExchangeServer;

        }
    }

    class GlobalAddressList : ExchangeBase
    {
        public GlobalAddressList()
        {
            objectType = "GlobalAddressList";
            getCmdletName = ExchangeCommandNames.GetGlobalAddressList;

        }
    }

    /// <summary>
    /// This class uses the same Enable/Disable pattern as DistributionGroup, and MailContact and
    /// MailUser below follow it too.
    /// </summary>
    class Mailbox : ExchangeBase
    {
        public Mailbox()
        {
            objectType = "Mailbox";
            getCmdletName = ExchangeCommandNames.GetMailbox;
            newCmdletName = ExchangeCommandNames.EnableMailbox;
            setCmdletName = ExchangeCommandNames.SetMailbox;
            removeCmdletName = ExchangeCommandNames.DisableMailbox;
        }
    }

    class MailboxDatabase : ExchangeBase
    {
        public MailboxDatabase()
        {
            objectType = "MailboxDatabase";
            getCmdletName = ExchangeCommandNames.GetMailboxDatabase;

        }
    }

    class MailContact : ExchangeBase
    {
        public MailContact()
        {
            objectType = "MailContact";
            getCmdletName = ExchangeCommandNames.GetMailContact;
            newCmdletName = ExchangeCommandNames.EnableMailContact;
            setCmdletName = ExchangeCommandNames.SetMailContact;
            removeCmdletName = ExchangeCommandNames.DisableMailContact;
        }
    }

    class MailUser : ExchangeBase
    {
        public MailUser()
        {
            objectType = "MailUser";
            getCmdletName = ExchangeCommandNames.GetMailUser;
            newCmdletName = ExchangeCommandNames.EnableMailUser;
            setCmdletName = ExchangeCommandNames.SetMailUser;
            removeCmdletName = ExchangeCommandNames.DisableMailUser;
        }
    }

    class OfflineAddressBook : ExchangeBase
    {
        public OfflineAddressBook()
        {
            objectType = "OfflineAddressBook";
            getCmdletName = ExchangeCommandNames.GetOfflineAddressBook;

        }
    }

    class OrganizationConfig : ExchangeBase
    {
        public OrganizationConfig()
        {
            objectType = "OrganizationConfig";
            getCmdletName = ExchangeCommandNames.GetOrganizationConfig;

        }
    }

    class PublicFolder : ExchangeBase
    {
        public PublicFolder()
        {
            objectType = "PublicFolder";
            getCmdletName = ExchangeCommandNames.GetPublicFolder;

        }
    }

    class RetentionPolicy : ExchangeBase
    {
        public RetentionPolicy()
        {
            objectType = "RetentionPolicy";
            getCmdletName = ExchangeCommandNames.GetRetentionPolicy;

        }
    }
    class SharingPolicy : ExchangeBase
    {
        public SharingPolicy()
        {
            objectType = "SharingPolicy";
            getCmdletName = ExchangeCommandNames.GetSharingPolicy;

        }
    }

    class StorageGroup : ExchangeBase
    {
        public StorageGroup()
        {
            objectType = "StorageGroup";
            getCmdletName = ExchangeCommandNames.GetStorageGroup;

        }
    }

    class RoleAssignmentPolicy : ExchangeBase
    {
        public RoleAssignmentPolicy()
        {
            objectType = "RoleAssignmentPolicy";
            getCmdletName = ExchangeCommandNames.GetRoleAssignmentPolicy;

        }
    }
    class PublicFolderDatabase : ExchangeBase
    {
        public PublicFolderDatabase()
        {
            objectType = "PublicFolderDatabase";
            getCmdletName = ExchangeCommandNames.GetPublicFolderDatabase;

        }
    }
    class AddressBookPolicy : ExchangeBase
    {
        public AddressBookPolicy()
        {
            objectType = "AddressBookPolicy";
            getCmdletName = ExchangeCommandNames.GetAddressBookPolicy;

        }
    }

    class OWAMailboxPolicy : ExchangeBase
    {
        public OWAMailboxPolicy()
        {
            objectType = "OWAMailboxPolicy";
            getCmdletName = ExchangeCommandNames.GetOWAMailboxPolicy;

        }
    }

    class UMMailboxPolicy : ExchangeBase
    {
        public UMMailboxPolicy()
        {
            objectType = "UMMailboxPolicy";
            getCmdletName = ExchangeCommandNames.GetUMMailboxPolicy;

        }
    }

    class UMDialPlan : ExchangeBase
    {
        public UMDialPlan()
        {
            objectType = "UMDialPlan";
            getCmdletName = ExchangeCommandNames.GetUMDialPlan;

        }
    }


    /// <summary>
    /// Signature shared by per-attribute validators, which take the attribute name and the input
    /// context and return a bool. MoveRequestEnabled throws instead of returning false when its
    /// condition fails.
    /// </summary>
    delegate bool AttributeValidate(string attributeName, ECInputContext input);
    /// <summary>
    /// Holds one attribute's metadata together with its per-operation flags. IsCreate, IsGet and
    /// IsSet start false and are switched on by SchemaClass.Add.
    /// </summary>
    class SchemaAttribute
    {
        private string name;
        /// <summary>
        /// Setting Name also fills DisplayName when DisplayName is null or empty. For example, with
        /// displayName "", setting Name = "Alias" makes DisplayName "Alias". The constructor writes
        /// the fields directly and skips this rule.
        /// </summary>
        public string Name { get { return name; } set { name = value; if (String.IsNullOrEmpty(displayName)) { displayName = value; } } }
        private string displayName;
        public string DisplayName { get { return displayName; } set { displayName = value; } }
        private Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeType type = QcAttributeType.String;
        public Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeType Type { get { return type; } set { type = value; } }
        private bool isSingleValued = true;
        public bool IsSingleValued { get { return isSingleValued; } set { isSingleValued = value; } }
        private bool isObjectReference = false;
        public bool IsObjectReference { get { return isObjectReference; } set { isObjectReference = value; } }
        private bool isCreate;
        public bool IsCreate { get { return isCreate; } set { isCreate = value; } }
        private bool isGet;
        public bool IsGet { get { return isGet; } set { isGet = value; } }
        private bool isSet;
        public bool IsSet { get { return isSet; } set { isSet = value; } }
        private string[] supportReferenceType;
        public string[] SupportReferenceType { get { return supportReferenceType; } set { supportReferenceType = value; } }
        private List<string> activityName;
        public List<string> ActivityName { get { return activityName; } set { activityName = value; } }
        private AttributeValidate validate;
        public AttributeValidate Validate { get { return validate; } set { validate = value; } }
        private AttributeSchemaDefinition attributeDefinition = null;
        /// <summary>
        /// The definition object is created on first read and reused afterwards, with the five
        /// current field values copied into it on every read. Callers therefore share one instance,
        /// and each later read overwrites any change a caller made to it. SupportReferenceType,
        /// ActivityName and Validate are not copied.
        /// </summary>
        public AttributeSchemaDefinition AttributeDefinition
        {
            get
            {
                if (attributeDefinition == null) attributeDefinition = new AttributeSchemaDefinition();
                attributeDefinition.DisplayName = displayName;
                attributeDefinition.IsObjectReference = isObjectReference;
                attributeDefinition.IsSingleValued = isSingleValued;
                attributeDefinition.Name = name;
                attributeDefinition.Type = type;
                return attributeDefinition;
            }
        }
        /// <summary>
        /// Assigns every field exactly as given, with no defaults applied. SchemaClass.Add supplies
        /// a non-null activity list and validator before calling it.
        /// </summary>
        public SchemaAttribute(string name, string displayName, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeType type, bool isSingleValued, bool isObjectReference, string[] supportReferenceType, List<string> activityName, AttributeValidate validate)
        {
            this.name = name;
            this.displayName = displayName;
            this.type = type;
            this.isSingleValued = isSingleValued;
            this.isObjectReference = isObjectReference;
            this.supportReferenceType = supportReferenceType;
            this.activityName = activityName;
            this.validate = validate;
        }
    }

    /// <summary>
    /// One object kind for one Exchange version: its name, the ExchangeBase provider holding the
    /// cmdlet names, and its ordered attribute list.
    /// </summary>
    class SchemaClass
    {
        private string name;
        public string Name { get { return name; } set { name = value; } }
        private string displayName;
        public string DisplayName { get { return displayName; } set { displayName = value; } }
        private ExchangeConnectorUI.ExchangeVersion version;
        public ExchangeConnectorUI.ExchangeVersion Version { get { return version; } }
        private ExchangeBase provider;
        public ExchangeBase Provider { get { return provider; } }
        /// <summary>
        /// The capacity of 1000 only preallocates the backing array; the list still grows past it
        /// as any List&lt;T&gt; does.
        /// </summary>
        private List<SchemaAttribute> attributes = new List<SchemaAttribute>(1000);
        public List<SchemaAttribute> Attributes { get { return attributes; } }

        public SchemaClass(string name, string displayName, ExchangeConnectorUI.ExchangeVersion version, ExchangeBase provider)
        {
            this.name = name;
            this.displayName = displayName;
            this.version = version;
            this.provider = provider;

        }

        /// <summary>
        /// Appends a new attribute even when one with the same name already exists, so lookups that
        /// take the first match see the earliest registration. A null activityName becomes the
        /// single entry "DefaultName", and a null validate becomes a validator that always returns
        /// true. Each operation delegate is called once, and a Create, Get or Set result switches
        /// on the matching flag, while any other result is ignored. For example, delegates
        /// returning Get and Set leave IsCreate false. operetion must be non-null, and the
        /// attribute is already in the list before the loop runs.
        /// </summary>
        public void Add(string name, OperationDelegate[] operetion, Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeType type, string displayName, bool isSingleValued = true, bool isObjectReference = false, string[] supportReferenceType = null, List<string> activityName = null, AttributeValidate validate = null)
        {
            if (activityName == null)
            {
                activityName = GetDefaultNameList();
            }
            if (validate == null)
            {
                validate = new AttributeValidate(GetDefaultValidate);
            }
            SchemaAttribute schemaAttribute = new SchemaAttribute(name, displayName, type, isSingleValued, isObjectReference, supportReferenceType, activityName, validate);
            attributes.Add(schemaAttribute);
            foreach (var op in operetion)
            {
                switch (op())
                {
                    case OperationType.Create:
                        schemaAttribute.IsCreate = true;
                        break;
                    case OperationType.Get:
                        schemaAttribute.IsGet = true;
                        break;
                    case OperationType.Set:
                        schemaAttribute.IsSet = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Maps an operation to its matching flag. Any OperationType other than Create, Get or Set
        /// yields false, which also makes isAttributeExists report false for it.
        /// </summary>
        public bool isSupportOperation(OperationType op, SchemaAttribute attribute)
        {
            switch (op)
            {
                case OperationType.Create:
                    return attribute.IsCreate;
                case OperationType.Get:
                    return attribute.IsGet;
                case OperationType.Set:
                    return attribute.IsSet;
                default:
                    return false;
            }
        }
        // Contain one name
        public SchemaAttribute GetAttribute(string name)
        {
            // Returns the first attribute whose name matches ignoring case, or null when none
            // does. String.Compare treats two nulls as equal, so a null name matches an attribute
            // whose Name is null.
            return attributes.Where(x => String.Compare(x.Name, name, StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault();
        }

        public SchemaAttribute GetIfAttributeSupportSet(string attrName, string activityName)
        {
            // The attribute name matches ignoring case, but the activity name must match exactly,
            // because string Equals is ordinal and case-sensitive. For example, "defaultname" does
            // not match the default "DefaultName". Attributes without IsSet are skipped, and null
            // is returned when none qualifies.
            return attributes.Where(x => x.IsSet)
                                        .Where(y => (String.Compare(y.Name, attrName, StringComparison.OrdinalIgnoreCase) == 0) && (y.ActivityName.Any(x => x.Equals(activityName))))
                                        .FirstOrDefault();
        }

        public bool isAttributeOnlySetNotCreateExists(string attrName, string activityName)
        {
            // True only for an attribute flagged for Set but not Create, with the same name and
            // activity matching as above. An attribute registered with both Create and Set makes
            // this return false.
            if (attributes.Where(x => !x.IsCreate && x.IsSet)
                                          .Where(y => (String.Compare(y.Name, attrName, StringComparison.OrdinalIgnoreCase) == 0) && (y.ActivityName.Any(x => x.Equals(activityName))))
                                          .Any())
            {
                return true;
            }
            return false;
        }

        public bool isAttributeExists(OperationType op, string attributeName, string activityName)
        {
            // Uses the same name and activity matching as above, but filters through
            // isSupportOperation, so which flag is checked depends on op.
            if (attributes.Where(x => isSupportOperation(op, x))
                      .Where(y => (String.Compare(y.Name, attributeName, StringComparison.OrdinalIgnoreCase) == 0) && (y.ActivityName.Any(x => x.Equals(activityName))))
                      .Any())
            {
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Returns a new list on each call, so attributes never share one mutable activity list
        /// through this default.
        /// </summary>
        private List<string> GetDefaultNameList()
        {
            return new List<string> { "DefaultName" };
        }

        /// <summary>
        /// Default validator that accepts every attribute for every input.
        /// </summary>
        private bool GetDefaultValidate(string attributeName, ECInputContext input)
        {
            return true;
        }

    }
    /// <summary>
    /// Validators with the AttributeValidate signature, meant to be passed as the validate argument
    /// of SchemaClass.Add.
    /// </summary>
    static class SchemaHelper
    {
        /// <summary>
        /// Returns false when the input context contains an "Archive" or "RemoteArchive" key,
        /// whatever its value, and true otherwise. The attribute name is not used.
        /// </summary>
        public static bool AchiveValidate(string attributeName, ECInputContext inputContext)
        {
            if (inputContext.ContainsKey("Archive") || inputContext.ContainsKey("RemoteArchive"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes only when the context has a "MoveRequestEnabled" entry whose text equals "true"
        /// ignoring case, such as "True" or "TRUE". A missing key or any other value, such as
        /// "false", throws an Exception naming the attribute, so callers see a failure rather than
        /// a false result.
        /// </summary>
        public static bool MoveRequestEnabled(string attributeName, ECInputContext inputContext)
        {
            if (inputContext.ContainsKey("MoveRequestEnabled"))
            {
                if (String.Compare(inputContext["MoveRequestEnabled"].ToString(), "true", true) != 0)
                {
                    throw new Exception(String.Format("Parameter {0} not valid without {1} with value 'true'", attributeName, "MoveRequestEnabled"));
                }
            }
            else
            {
                throw new Exception(String.Format("Parameter {0} not valid without {1}", attributeName, "MoveRequestEnabled"));
            }
            return true;
        }

        /// <summary>
        /// Always returns false, whatever the attribute or input.
        /// </summary>
        public static bool SkipAttribute(string attributeName, ECInputContext inputContext)
        {
            return false;
        }
    }
}
