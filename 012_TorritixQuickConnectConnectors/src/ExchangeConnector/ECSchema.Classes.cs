using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    /// <summary>
    /// The class list that ECModel builds its workflows from: every object kind of each server
    /// version with its attributes, the operations (get, set, create) each one takes part in and
    /// the cmdlet activities that carry it ("DefaultName" is the kind's own get/new/set cmdlet).
    /// </summary>
    static partial class ECSchema
    {
        static readonly string[] recipientTypes = Ref("Mailbox", "MailUser", "MailContact", "DistributionGroup", "DynamicDistributionGroup");

        static ECSchema()
        {
            classes = new List<SchemaClass>();
            foreach (var version in new[] { ExchangeVersion.Exchange_2007, ExchangeVersion.Exchange_2010, ExchangeVersion.Exchange_2013 })
            {
                classes.Add(MailboxClass(version));
                classes.Add(MailUserClass(version));
                classes.Add(MailContactClass(version));
                classes.Add(DistributionGroupClass(version));
                classes.Add(DynamicDistributionGroupClass(version));

                var readOnly = new List<ExchangeBase>
                {
                    new ActiveSyncMailboxPolicy(), new AddressList(), new ExchangeServer(), new GlobalAddressList(),
                    new MailboxDatabase(), new OfflineAddressBook(), new OrganizationConfig(), new PublicFolder(),
                    new UMMailboxPolicy(), new UMDialPlan()
                };
                if (version == ExchangeVersion.Exchange_2007)
                {
                    readOnly.Add(new StorageGroup());
                }
                else
                {
                    readOnly.AddRange(new ExchangeBase[] { new RetentionPolicy(), new SharingPolicy(), new RoleAssignmentPolicy(), new AddressBookPolicy(), new OWAMailboxPolicy() });
                }
                if (version != ExchangeVersion.Exchange_2013)
                {
                    readOnly.Add(new PublicFolderDatabase());
                }
                foreach (var provider in readOnly)
                {
                    var schemaClass = new SchemaClass(provider.ObjectType, provider.ObjectType, version, provider);
                    AddIdentityAttributes(schemaClass);
                    classes.Add(schemaClass);
                }
            }
        }

        /// <summary>The anchor and names every kind is read with.</summary>
        static void AddIdentityAttributes(SchemaClass c)
        {
            c.Add("ObjectID", Supp(Get), QcAttributeType.String, "Object ID");
            c.Add("Guid", Supp(Get), QcAttributeType.String, "Guid");
            c.Add("Identity", Supp(Get), QcAttributeType.String, "Identity");
            c.Add("Name", Supp(Get), QcAttributeType.String, "Name");
            c.Add("DistinguishedName", Supp(Get), QcAttributeType.String, "Distinguished Name");
            c.Add("WhenCreated", Supp(Get), QcAttributeType.DateTime, "When Created");
        }

        /// <summary>
        /// What every mail recipient has. Identity is given on create where the create cmdlet
        /// mail-enables an existing directory object; a kind created from nothing gets a Name.
        /// </summary>
        static void AddRecipientAttributes(SchemaClass c, bool createdByName = false)
        {
            c.Add("ObjectID", Supp(Get), QcAttributeType.String, "Object ID");
            c.Add("Guid", Supp(Get), QcAttributeType.String, "Guid");
            c.Add("Identity", createdByName ? Supp(Get) : Supp(Get, Create), QcAttributeType.String, "Identity");
            c.Add("Name", createdByName ? Supp(Get, Set, Create) : Supp(Get, Set), QcAttributeType.String, "Name");
            c.Add("DistinguishedName", Supp(Get), QcAttributeType.String, "Distinguished Name");
            c.Add("WhenCreated", Supp(Get), QcAttributeType.DateTime, "When Created");
            c.Add("RecipientType", Supp(Get), QcAttributeType.String, "Recipient Type");
            c.Add(ExchangeCommandParameterNames.Alias, Supp(Get, Set, Create), QcAttributeType.String, "Alias");
            c.Add(ExchangeCommandParameterNames.DisplayName, Supp(Get, Set, Create), QcAttributeType.String, "Display Name");
            c.Add(ExchangeCommandParameterNames.PrimarySmtpAddress, Supp(Get, Set, Create), QcAttributeType.String, "Primary SMTP Address");
            c.Add(ExchangeCommandParameterNames.EmailAddresses, Supp(Get, Set), QcAttributeType.String, "E-mail Addresses", false);
            c.Add(ExchangeCommandParameterNames.EmailAddressPolicyEnabled, Supp(Get, Set), QcAttributeType.Boolean, "E-mail Address Policy Enabled");
            c.Add(ExchangeCommandParameterNames.HiddenFromAddressListsEnabled, Supp(Get, Set), QcAttributeType.Boolean, "Hidden From Address Lists");
            c.Add(ExchangeCommandParameterNames.MaxSendSize, Supp(Get, Set), QcAttributeType.String, "Max Send Size");
            c.Add(ExchangeCommandParameterNames.MaxReceiveSize, Supp(Get, Set), QcAttributeType.String, "Max Receive Size");
            c.Add(ExchangeCommandParameterNames.RequireSenderAuthenticationEnabled, Supp(Get, Set), QcAttributeType.Boolean, "Require Sender Authentication");
            c.Add(ExchangeCommandParameterNames.AcceptMessagesOnlyFrom, Supp(Get, Set), QcAttributeType.String, "Accept Messages Only From", false, true, recipientTypes);
            c.Add(ExchangeCommandParameterNames.AcceptMessagesOnlyFromDLMembers, Supp(Get, Set), QcAttributeType.String, "Accept Messages Only From DL Members", false, true, recipientTypes);
            c.Add(ExchangeCommandParameterNames.RejectMessagesFrom, Supp(Get, Set), QcAttributeType.String, "Reject Messages From", false, true, recipientTypes);
            c.Add(ExchangeCommandParameterNames.RejectMessagesFromDLMembers, Supp(Get, Set), QcAttributeType.String, "Reject Messages From DL Members", false, true, recipientTypes);
            for (int i = 1; i <= 15; i++)
            {
                c.Add("CustomAttribute" + i, Supp(Get, Set), QcAttributeType.String, "Custom Attribute " + i);
            }
        }

        static SchemaClass MailboxClass(ExchangeVersion version)
        {
            var c = new SchemaClass("Mailbox", "Mailbox", version, new Mailbox());
            AddRecipientAttributes(c);
            c.Add(ExchangeCommandParameterNames.Database, Supp(Get, Create), QcAttributeType.String, "Database");
            c.Add("RecipientTypeDetails", Supp(Get, Set, Create), QcAttributeType.String, "Recipient Type Details");
            c.Add(ExchangeCommandParameterNames.UserPrincipalName, Supp(Get, Set), QcAttributeType.String, "User Principal Name");
            c.Add(ExchangeCommandParameterNames.SamAccountName, Supp(Get, Set), QcAttributeType.String, "SAM Account Name");
            c.Add(ExchangeCommandParameterNames.Office, Supp(Get, Set), QcAttributeType.String, "Office");
            c.Add(ExchangeCommandParameterNames.GrantSendOnBehalfTo, Supp(Get, Set), QcAttributeType.String, "Grant Send On Behalf To", false, true, recipientTypes);
            c.Add(ExchangeCommandParameterNames.DeliverToMailboxAndForward, Supp(Get, Set), QcAttributeType.Boolean, "Deliver To Mailbox And Forward");
            c.Add("ForwardingAddress", Supp(Get, Set), QcAttributeType.String, "Forwarding Address", true, true, recipientTypes);
            c.Add(ExchangeCommandParameterNames.UseDatabaseQuotaDefaults, Supp(Get, Set), QcAttributeType.Boolean, "Use Database Quota Defaults");
            c.Add(ExchangeCommandParameterNames.IssueWarningQuota, Supp(Get, Set), QcAttributeType.String, "Issue Warning Quota");
            c.Add(ExchangeCommandParameterNames.ProhibitSendQuota, Supp(Get, Set), QcAttributeType.String, "Prohibit Send Quota");
            c.Add(ExchangeCommandParameterNames.ProhibitSendReceiveQuota, Supp(Get, Set), QcAttributeType.String, "Prohibit Send Receive Quota");
            c.Add(ExchangeCommandParameterNames.RetainDeletedItemsFor, Supp(Get, Set), QcAttributeType.String, "Retain Deleted Items For");
            c.Add(ExchangeCommandParameterNames.ResourceCapacity, Supp(Get, Set), QcAttributeType.Integer, "Resource Capacity");
            c.Add(ExchangeCommandParameterNames.LinkedDomainController, Supp(Create), QcAttributeType.String, "Linked Domain Controller");
            c.Add("LinkedMasterAccount", Supp(Get, Create), QcAttributeType.String, "Linked Master Account");
            c.Add("LinkedCredentialLogin", Supp(Create), QcAttributeType.String, "Linked Credential Login");
            c.Add("LinkedCredentialPassword", Supp(Create), QcAttributeType.String, "Linked Credential Password");
            AddPermissionAttributes(c, version);
            return c;
        }

        /// <summary>
        /// The users holding each mailbox right, allowed or denied, direct or inherited, read and
        /// written by the permission cmdlets ("MailboxPermission"); SendAs on Exchange 2007 only.
        /// </summary>
        static void AddPermissionAttributes(SchemaClass c, ExchangeVersion version)
        {
            var rights = new List<string> { "FullAccess", "ExternalAccount", "DeleteItem", "ReadPermission", "ChangePermission", "ChangeOwner" };
            if (version == ExchangeVersion.Exchange_2007)
            {
                rights.Add("SendAs");
            }
            foreach (var kind in new[] { "", "Deny", "Inherited", "DenyInherited" })
            {
                foreach (var right in rights)
                {
                    c.Add(right + kind + "Users", Supp(Get, Set), QcAttributeType.String, (right + " " + kind).Trim() + " Users", false, false, null, Activity("MailboxPermission"));
                }
            }
        }

        static SchemaClass MailUserClass(ExchangeVersion version)
        {
            var c = new SchemaClass("MailUser", "Mail User", version, new MailUser());
            AddRecipientAttributes(c);
            c.Add(ExchangeCommandParameterNames.ExternalEmailAddress, Supp(Get, Set, Create), QcAttributeType.String, "External E-mail Address");
            c.Add(ExchangeCommandParameterNames.UserPrincipalName, Supp(Get, Set), QcAttributeType.String, "User Principal Name");
            c.Add(ExchangeCommandParameterNames.SamAccountName, Supp(Get, Set), QcAttributeType.String, "SAM Account Name");
            return c;
        }

        static SchemaClass MailContactClass(ExchangeVersion version)
        {
            var c = new SchemaClass("MailContact", "Mail Contact", version, new MailContact());
            AddRecipientAttributes(c);
            c.Add(ExchangeCommandParameterNames.ExternalEmailAddress, Supp(Get, Set, Create), QcAttributeType.String, "External E-mail Address");
            return c;
        }

        /// <summary>Members are read and written by the member cmdlets ("DistributionGroupMember").</summary>
        static SchemaClass DistributionGroupClass(ExchangeVersion version)
        {
            var c = new SchemaClass("DistributionGroup", "Distribution Group", version, new DistributionGroup());
            AddRecipientAttributes(c);
            c.Add(ExchangeCommandParameterNames.SamAccountName, Supp(Get, Set), QcAttributeType.String, "SAM Account Name");
            c.Add("ManagedBy", Supp(Get, Set), QcAttributeType.String, "Managed By", false, true, Ref("Mailbox", "MailUser"));
            c.Add("Members", Supp(Get, Set), QcAttributeType.String, "Members", false, true, recipientTypes, Activity("DistributionGroupMember"));
            return c;
        }

        static SchemaClass DynamicDistributionGroupClass(ExchangeVersion version)
        {
            var c = new SchemaClass("DynamicDistributionGroup", "Dynamic Distribution Group", version, new DynamicDistributionGroup());
            AddRecipientAttributes(c, true);
            c.Add("RecipientFilter", Supp(Get, Set, Create), QcAttributeType.String, "Recipient Filter");
            c.Add("IncludedRecipients", Supp(Get, Set, Create), QcAttributeType.String, "Included Recipients");
            c.Add("OrganizationalUnit", Supp(Get, Create), QcAttributeType.String, "Organizational Unit");
            c.Add("ManagedBy", Supp(Get, Set), QcAttributeType.String, "Managed By", true, true, Ref("Mailbox", "MailUser"));
            return c;
        }
    }
}
