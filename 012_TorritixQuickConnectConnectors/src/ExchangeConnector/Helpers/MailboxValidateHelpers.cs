using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.Helpers
{
    /// <summary>
    /// Per-version lists of the parameter names each mailbox kind accepts, built once in the static
    /// constructor and shared by every caller. The fields are public and mutable, so a caller that
    /// edits a list changes it for all later lookups.
    /// </summary>
    public static class MailboxValidateHelpers
    {
        public static MailboxValidateEntry Mailbox2007ValidateEntry;
        public static MailboxValidateEntry Mailbox2010ValidateEntry;
        public static MailboxValidateEntry Mailbox2013ValidateEntry;

        static MailboxValidateHelpers()
        {
            Mailbox2007ValidateEntry = CreateMailbox2007ValidateDictionary();
            Mailbox2010ValidateEntry = CreateMailbox2010ValidateDictionary();
            Mailbox2013ValidateEntry = CreateMailbox2013ValidateDictionary();
        }

        private static MailboxValidateEntry CreateMailbox2007ValidateDictionary()
        {
            MailboxValidateEntry entry = new MailboxValidateEntry();

            // Parameters common to every mailbox kind in this version. Each kind's list below gets
            // its own extra names first, then these appended, so the kind-specific names come
            // before the shared ones.
            List<string> list1 = new List<string> {
                    "Identity",
                    "ActiveSyncMailboxPolicy",
                    "Alias",
                    "DisplayName",
                    "IncludeSoftDeletedObjects",
                    "ManagedFolderMailboxPolicy",
                    "ManagedFolderMailboxPolicyAllowed",
                    "OverrideRecipientQuotas",
                    "PrimarySmtpAddress",
                    "RetentionPolicy",
                    "RoleAssignmentPolicy",
                    "DomainController",
                    "RecipientTypeDetails"
                };

            List<string> list2 = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            // AddRange copies the shared names into this list, so list1 stays untouched and can be
            // appended again to the next kind's list.
            list2.AddRange(list1);

            entry.SharedMailboxList = list2;

            // Each kind gets a new list rather than a cleared one, because the previous list is
            // already stored on the entry and clearing it would empty that kind's list too.
            list2 = new List<string>
            {
                "LinkedDomainController",
                "LinkedMasterAccount",
                "LinkedCredentialLogin",
                "LinkedCredentialPassword"
            };
            list2.AddRange(list1);
            entry.LinkedMailboxList = list2;

            list2 = new List<string>
            {
                 "BypassModerationCheck",
                 "AccountDisabled",
                 "Database"
            };
            list2.AddRange(list1);
            entry.RoomMailboxList = list2;

            list2 = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            list2.AddRange(list1);

            // This version fills no DiscoveryMailboxList, so that property keeps whatever default
            // MailboxValidateEntry gives it.
            entry.EquipmentMailboxList = list2;

            return entry;
        }

        private static MailboxValidateEntry CreateMailbox2010ValidateDictionary()
        {
            MailboxValidateEntry entry = new MailboxValidateEntry();

            List<string> list1 = new List<string> {
                    "Identity",
                    "ActiveSyncMailboxPolicy",
                    "Alias",
                    "DisplayName",
                    "IncludeSoftDeletedObjects",
                    "ManagedFolderMailboxPolicy",
                    "ManagedFolderMailboxPolicyAllowed",
                    "OverrideRecipientQuotas",
                    "PrimarySmtpAddress",
                    "RetentionPolicy",
                    "RoleAssignmentPolicy",
                    "DomainController",
                    "RecipientTypeDetails"
                };

            List<string> list2 = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            list2.AddRange(list1);

            entry.SharedMailboxList = list2;

            list2 = new List<string>
            {
                "LinkedDomainController",
                "LinkedMasterAccount",
                "LinkedCredentialLogin",
                "LinkedCredentialPassword"
            };
            list2.AddRange(list1);
            entry.LinkedMailboxList = list2;

            list2 = new List<string>
            {
                "BypassModerationCheck",
                "AccountDisabled",
                "Database"
            };
            list2.AddRange(list1);
            entry.RoomMailboxList = list2;


            // Discovery mailboxes take HoldForMigration but not AccountDisabled or
            // BypassModerationCheck.
            list2 = new List<string>
            {
                "Database",
                "HoldForMigration"
            };
            list2.AddRange(list1);
            entry.DiscoveryMailboxList = list2;

            list2 = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            list2.AddRange(list1);

            entry.EquipmentMailboxList = list2;

            return entry;
        }

        private static MailboxValidateEntry CreateMailbox2013ValidateDictionary()
        {
            MailboxValidateEntry entry = new MailboxValidateEntry();

            List<string> list1 = new List<string> {
                    "Identity",
                    "ActiveSyncMailboxPolicy",
                    "Alias",
                    "DisplayName",
                    "IncludeSoftDeletedObjects",
                    "ManagedFolderMailboxPolicy",
                    "ManagedFolderMailboxPolicyAllowed",
                    "OverrideRecipientQuotas",
                    "PrimarySmtpAddress",
                    "RetentionPolicy",
                    "RoleAssignmentPolicy",
                    "DomainController",
                    "RecipientTypeDetails"
                };

            // From this version on, TargetAllMDBs is accepted for every kind except discovery
            // mailboxes.
            List<string> list2 = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database",
                "TargetAllMDBs"
            };

            list2.AddRange(list1);

            entry.SharedMailboxList = list2;

            list2 = new List<string>
            {
                "LinkedDomainController",
                "LinkedMasterAccount",
                "LinkedCredentialLogin",
                "LinkedCredentialPassword",
                "TargetAllMDBs"
            };
            list2.AddRange(list1);
            entry.LinkedMailboxList = list2;

            list2 = new List<string>
            {
                "BypassModerationCheck",
                "AccountDisabled",
                "Database",
                "TargetAllMDBs"
            };
            list2.AddRange(list1);
            entry.RoomMailboxList = list2;


            // The discovery list here matches the 2010 one and has no TargetAllMDBs.
            list2 = new List<string>
            {
                "Database",
                "HoldForMigration"
            };
            list2.AddRange(list1);
            entry.DiscoveryMailboxList = list2;

            list2 = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database",
                "TargetAllMDBs"
            };

            list2.AddRange(list1);

            entry.EquipmentMailboxList = list2;

            return entry;
        }
    }
}
