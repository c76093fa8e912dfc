/*
 * Builds three MailboxValidateEntry objects once, when the type is initialized, one for each
 * version field. Each entry holds lists of parameter names, one list per mailbox kind. Every list
 * is a short set of names for that kind followed by the same thirteen common names. The 2007 entry
 * fills the shared, linked, room and equipment lists but leaves DiscoveryMailboxList unassigned.
 * The 2010 and 2013 entries also fill the discovery list. The 2013 entry adds "TargetAllMDBs" to
 * every kind except discovery. The fields are public static, so every caller reads the same list
 * instances.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.Helpers
{
    public static class MailboxValidateHelpers
    {
        /// <summary>
        /// Each of these three fields is assigned by the static constructor, which runs before any
        /// first access to the class.
        /// </summary>
        public static MailboxValidateEntry Mailbox2007ValidateEntry;
        public static MailboxValidateEntry Mailbox2010ValidateEntry;
        public static MailboxValidateEntry Mailbox2013ValidateEntry;

        static MailboxValidateHelpers()
        {
            // Each builder creates its own commonParameters and kind lists, so no list instance is
            // shared between the versions.
            Mailbox2007ValidateEntry = CreateMailbox2007ValidateDictionary();
            Mailbox2010ValidateEntry = CreateMailbox2010ValidateDictionary();
            Mailbox2013ValidateEntry = CreateMailbox2013ValidateDictionary();
        }

        /// <summary>
        /// Yields a shared list of 3 + 13 = 16 names, with the kind-specific names first; the
        /// linked list has 4 + 13 = 17. DiscoveryMailboxList is not assigned here.
        /// </summary>
        private static MailboxValidateEntry CreateMailbox2007ValidateDictionary()
        {
            MailboxValidateEntry entry = new MailboxValidateEntry();

            // These are the thirteen names appended to every kind's list in this version.
            List<string> commonParameters = new List<string> {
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

            List<string> kindParameters = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            // AddRange copies the shared names into this list, so commonParameters stays untouched and can be
            // appended again to the next kind's list.
            kindParameters.AddRange(commonParameters);

            entry.SharedMailboxList = kindParameters;

            // Rebinding kindParameters to a new list leaves the list already stored in
            // SharedMailboxList unchanged.
            kindParameters = new List<string>
            {
                "LinkedDomainController",
                "LinkedMasterAccount",
                "LinkedCredentialLogin",
                "LinkedCredentialPassword"
            };
            kindParameters.AddRange(commonParameters);
            entry.LinkedMailboxList = kindParameters;

            // The room list has the same three kind names as the shared list, only in a different
            // order.
            kindParameters = new List<string>
            {
                 "BypassModerationCheck",
                 "AccountDisabled",
                 "Database"
            };
            kindParameters.AddRange(commonParameters);
            entry.RoomMailboxList = kindParameters;

            // The contents match the shared list, but this is a separate instance, so changing one
            // does not alter the other.
            kindParameters = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            kindParameters.AddRange(commonParameters);

            entry.EquipmentMailboxList = kindParameters;

            return entry;
        }

        /// <summary>
        /// Matches the 2007 builder except that it also assigns DiscoveryMailboxList.
        /// </summary>
        private static MailboxValidateEntry CreateMailbox2010ValidateDictionary()
        {
            MailboxValidateEntry entry = new MailboxValidateEntry();

            List<string> commonParameters = new List<string> {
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

            List<string> kindParameters = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            kindParameters.AddRange(commonParameters);

            entry.SharedMailboxList = kindParameters;

            kindParameters = new List<string>
            {
                "LinkedDomainController",
                "LinkedMasterAccount",
                "LinkedCredentialLogin",
                "LinkedCredentialPassword"
            };
            kindParameters.AddRange(commonParameters);
            entry.LinkedMailboxList = kindParameters;

            kindParameters = new List<string>
            {
                "BypassModerationCheck",
                "AccountDisabled",
                "Database"
            };
            kindParameters.AddRange(commonParameters);
            entry.RoomMailboxList = kindParameters;


            // The discovery list has no AccountDisabled or BypassModerationCheck, giving 2 + 13 =
            // 15 names.
            kindParameters = new List<string>
            {
                "Database",
                "HoldForMigration"
            };
            kindParameters.AddRange(commonParameters);
            entry.DiscoveryMailboxList = kindParameters;

            kindParameters = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database"
            };

            kindParameters.AddRange(commonParameters);

            entry.EquipmentMailboxList = kindParameters;

            return entry;
        }

        /// <summary>
        /// Adds "TargetAllMDBs" to the shared, linked, room and equipment lists; the shared list
        /// becomes 4 + 13 = 17 names.
        /// </summary>
        private static MailboxValidateEntry CreateMailbox2013ValidateDictionary()
        {
            MailboxValidateEntry entry = new MailboxValidateEntry();

            List<string> commonParameters = new List<string> {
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

            List<string> kindParameters = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database",
                "TargetAllMDBs"
            };

            kindParameters.AddRange(commonParameters);

            entry.SharedMailboxList = kindParameters;

            kindParameters = new List<string>
            {
                "LinkedDomainController",
                "LinkedMasterAccount",
                "LinkedCredentialLogin",
                "LinkedCredentialPassword",
                "TargetAllMDBs"
            };
            kindParameters.AddRange(commonParameters);
            entry.LinkedMailboxList = kindParameters;

            kindParameters = new List<string>
            {
                "BypassModerationCheck",
                "AccountDisabled",
                "Database",
                "TargetAllMDBs"
            };
            kindParameters.AddRange(commonParameters);
            entry.RoomMailboxList = kindParameters;


            // This is the same as the 2010 discovery list; "TargetAllMDBs" is not added for this
            // kind.
            kindParameters = new List<string>
            {
                "Database",
                "HoldForMigration"
            };
            kindParameters.AddRange(commonParameters);
            entry.DiscoveryMailboxList = kindParameters;

            kindParameters = new List<string>
            {
                "AccountDisabled",
                "BypassModerationCheck",
                "Database",
                "TargetAllMDBs"
            };

            kindParameters.AddRange(commonParameters);

            entry.EquipmentMailboxList = kindParameters;

            return entry;
        }
    }
}
