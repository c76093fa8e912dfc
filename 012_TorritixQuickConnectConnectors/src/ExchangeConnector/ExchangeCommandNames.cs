/*
 * Holds Exchange cmdlet names and two PowerShell snap-in names as string constants, so
 * command-building code refers to a single spelling of each. The ExchangeBase subclasses copy
 * their Get, Enable/New, Set and Disable/Remove names from here into their cmdlet fields. Because
 * the values are const, each one is compiled into the code that uses it, and changing one requires
 * rebuilding that code.
 */
using System;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    /// <summary>
    /// Each constant is passed to PowerShell as plain text, so a misspelled name fails only when
    /// the shell rejects the command at run time, not at compile time.
    /// </summary>
    static class ExchangeCommandNames
    {
        /// <summary>
        /// Exchange 2010 and later Attribute P.S. commandlets
        /// </summary>
        #region Mailbox Commands
        public const string EnableMailbox = "Enable-Mailbox";
        /// <summary>
        /// The Mailbox class stores Enable-Mailbox as its new cmdlet and Disable-Mailbox as its
        /// remove cmdlet, next to Set-Mailbox and Get-Mailbox.
        /// </summary>
        public const string SetMailbox = "Set-Mailbox";
        public const string GetMailbox = "Get-Mailbox";
        public const string DisableMailbox = "Disable-Mailbox";
        #endregion

        #region MailContact commands
        public const string EnableMailContact = "Enable-MailContact";
        public const string SetMailContact = "Set-MailContact";
        public const string GetMailContact = "Get-MailContact";
        public const string DisableMailContact = "Disable-MailContact";

        public const string SetContact = "Set-Contact";
        public const string GetContact = "Get-Contact";
        #endregion

        #region MailUser commands
        public const string EnableMailUser = "Enable-MailUser";
        public const string SetMailUser = "Set-MailUser";
        public const string GetMailUser = "Get-MailUser";
        public const string DisableMailUser = "Disable-MailUser";
        #endregion

        #region DistributionGroup commands
        public const string EnableDistributionGroup = "Enable-DistributionGroup";
        public const string SetDistributionGroup = "Set-DistributionGroup";
        public const string GetDistributionGroup = "Get-DistributionGroup";
        public const string DisableDistributionGroup = "Disable-DistributionGroup";
        #endregion

        #region DynamicDistributionGroup commands
        /// <summary>
        /// DynamicDistributionGroup is the one kind here whose create and remove use New- and
        /// Remove- verbs instead of the Enable/Disable pairs above.
        /// </summary>
        public const string NewDynamicDistributionGroup = "New-DynamicDistributionGroup";
        public const string SetDynamicDistributionGroup = "Set-DynamicDistributionGroup";
        public const string GetDynamicDistributionGroup = "Get-DynamicDistributionGroup";
        public const string RemoveDynamicDistributionGroup = "Remove-DynamicDistributionGroup";
        #endregion

        /// <summary>
        /// Snap-in names for loading Exchange cmdlets into a local PowerShell runspace. The 2007
        /// and 2010 management tools register different snap-ins, so which one applies depends on
        /// the server version.
        /// </summary>
        public const string PSSnapin2007 = "Microsoft.Exchange.Management.PowerShell.Admin";
        public const string PSSnapin2010 = "Microsoft.Exchange.Management.PowerShell.E2010";

        /// <summary>
        /// Read-only object kinds use only these Get- cmdlets, and their ExchangeBase subclasses
        /// leave the new, set and remove names null.
        /// </summary>
        public const string GetExchangeServer = "Get-ExchangeServer";
        public const string GetMailboxDatabase = "Get-MailboxDatabase";
        public const string GetActiveSyncMailboxPolicy = "Get-ActiveSyncMailboxPolicy";
        public const string GetAddressList = "Get-AddressList";
        public const string GetGlobalAddressList = "Get-GlobalAddressList";
        public const string GetOfflineAddressBook = "Get-OfflineAddressBook";
        public const string GetOrganizationConfig = "Get-OrganizationConfig";
        public const string GetPublicFolder = "Get-PublicFolder";
        public const string GetRetentionPolicy = "Get-RetentionPolicy";
        public const string GetSharingPolicy = "Get-SharingPolicy";
        public const string GetStorageGroup = "Get-StorageGroup";
        public const string GetRoleAssignmentPolicy = "Get-RoleAssignmentPolicy";
        public const string GetPublicFolderDatabase = "Get-PublicFolderDatabase";

        /// <summary>
        /// The four move-request cmdlets cover creating, reading, changing and removing a mailbox
        /// move request. Move-Mailbox is a separate single cmdlet.
        /// </summary>
        public const string NewMoveRequest = "New-MoveRequest";
        public const string GetMoveRequest = "Get-MoveRequest";
        public const string SetMoveRequest = "Set-MoveRequest";
        public const string RemoveMoveRequest = "Remove-MoveRequest";

        public const string MoveMailbox = "Move-Mailbox";
        public const string WhereObject = "Select";

        public const string SetCalendarProcessing = "Set-CalendarProcessing";
        public const string GetCalendarProcessing = "Get-CalendarProcessing";

        public const string GetADServerSettings = "Get-ADServerSettings";

        /// <summary>
        /// Group membership cmdlets act on members of an existing distribution group rather than on
        /// the group itself.
        /// </summary>
        public const string RemoveDistributionGroupMember = "Remove-DistributionGroupMember";
        public const string AddDistributionGroupMember = "Add-DistributionGroupMember";
        public const string UpdateDistributionGroupMember = "Update-DistributionGroupMember";
        public const string GetDistributionGroupMember = "Get-DistributionGroupMember";

        public const string GetCASMailbox = "Get-CASMailbox";
        public const string SetCASMailbox = "Set-CASMailbox";

        public const string GetMailboxAutoReplyConfiguration = "Get-MailboxAutoReplyConfiguration";
        public const string SetMailboxAutoReplyConfiguration = "Set-MailboxAutoReplyConfiguration";

        public const string GetMailboxStatistics = "Get-MailboxStatistics";

        public const string GetUMMailbox = "Get-UMMailbox";
        public const string SetUMMailbox = "Set-UMMailbox";
        public const string DisableUMMailbox = "Disable-UMMailbox";
        public const string EnableUMMailbox = "Enable-UMMailbox";
        /// <summary>
        /// The PIN cmdlets read and change a unified messaging mailbox's PIN settings, separately
        /// from Get-UMMailbox and Set-UMMailbox.
        /// </summary>
        public const string GetUMMailboxPIN = "Get-UMMailboxPIN";
        public const string SetUMMailboxPIN = "Set-UMMailboxPIN";
        public const string GetAddressBookPolicy = "Get-AddressBookPolicy";
        public const string GetOWAMailboxPolicy = "Get-OWAMailboxPolicy";
        public const string GetUMMailboxPolicy = "Get-UMMailboxPolicy";
        public const string GetUMDialPlan = "Get-UMDialPlan";


        // mailbox permissions
        public const string GetMailboxPermission = "Get-MailboxPermission";
        /// <summary>
        /// Add and remove pair with Get-MailboxPermission for granting and revoking access rights
        /// on a mailbox.
        /// </summary>
        public const string AddMailboxPermission = "Add-MailboxPermission";
        public const string RemoveMailboxPermission = "Remove-MailboxPermission";
    }
}
