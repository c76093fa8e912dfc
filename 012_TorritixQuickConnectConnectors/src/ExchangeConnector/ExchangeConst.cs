/*
 * Holds the shared string names of the Exchange connector in static classes: command parameter
 * names, names of setting groups, object type names, values for mailbox kinds and flag names. It
 * also holds a small operation enum with a delegate that returns one value of it. Every string is
 * a compile-time constant, so its text is copied into each compiled use and a change reaches
 * callers only when they are rebuilt. Several strings appear in more than one class, among them
 * RecipientTypeDetails, Archive, OfflineAddressBook, RetentionPolicy, UMMailboxPolicy, Room,
 * Equipment and Shared. Code that compares plain strings therefore cannot tell which class
 * supplied a value.
 */
using System;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    /// <summary>
    /// Each value here is spelled exactly like its own identifier. Renaming an identifier leaves
    /// behaviour alone, but editing a string changes the parameter name that every user of the
    /// constant sends or matches.
    /// </summary>
    internal static class ExchangeCommandParameterNames
    {
        public const string Identity = "Identity";
        public const string InheritanceType = "InheritanceType";
        public const string Alias = "Alias";
        /// <summary>
        /// AccessRight and AccessRights, declared further down, are distinct strings, so a match on
        /// one never finds the other.
        /// </summary>
        public const string AccessRight = "AccessRight";
        public const string AcceptMessagesOnlyFromDLMembers = "AcceptMessagesOnlyFromDLMembers";
        public const string AcceptMessagesOnlyFrom = "AcceptMessagesOnlyFrom";
        public const string AutoReplyState = "AutoReplyState";
        /// <summary>
        /// CustomAttribute1 to CustomAttribute15 form one unbroken numbered run. A name built as
        /// "CustomAttribute" plus a number matches a constant here only for numbers 1 through 15,
        /// for example 15 matches and 16 does not.
        /// </summary>
        public const string CustomAttribute1 = "CustomAttribute1";
        public const string CustomAttribute2 = "CustomAttribute2";
        public const string CustomAttribute3 = "CustomAttribute3";
        public const string CustomAttribute4 = "CustomAttribute4";
        public const string CustomAttribute5 = "CustomAttribute5";
        public const string CustomAttribute6 = "CustomAttribute6";
        public const string CustomAttribute7 = "CustomAttribute7";
        public const string CustomAttribute8 = "CustomAttribute8";
        public const string CustomAttribute9 = "CustomAttribute9";
        public const string CustomAttribute10 = "CustomAttribute10";
        public const string CustomAttribute11 = "CustomAttribute11";
        public const string CustomAttribute12 = "CustomAttribute12";
        public const string CustomAttribute13 = "CustomAttribute13";
        public const string CustomAttribute14 = "CustomAttribute14";
        public const string CustomAttribute15 = "CustomAttribute15";
        public const string Deny = "Deny";
        public const string DisplayName = "DisplayName";
        public const string Database = "Database";
        public const string DeliverToMailboxAndForward = "DeliverToMailboxAndForward";
        public const string EmailAddressPolicyEnabled = "EmailAddressPolicyEnabled";
        public const string EmailAddresses = "EmailAddresses";
        public const string ExternalAudience = "ExternalAudience";
        public const string ExternalMessage = "ExternalMessage";
        public const string Force = "Force";
        public const string GrantSendOnBehalfTo = "GrantSendOnBehalfTo";
        public const string HiddenFromAddressListsEnabled = "HiddenFromAddressListsEnabled";
        public const string IssueWarningQuota = "IssueWarningQuota";
        public const string InternalMessage = "InternalMessage";
        public const string LinkedDomainController = "LinkedDomainController";
        public const string MaxReceiveSize = "MaxReceiveSize";
        public const string MaxSendSize = "MaxSendSize";
        public const string PrimarySmtpAddress = "PrimarySmtpAddress";
        public const string ProhibitSendQuota = "ProhibitSendQuota";
        public const string ProhibitSendReceiveQuota = "ProhibitSendReceiveQuota";
        public const string RecipientLimits = "RecipientLimits";
        public const string RequireSenderAuthenticationEnabled = "RequireSenderAuthenticationEnabled";
        public const string RetainDeletedItemsUntilBackup = "RetainDeletedItemsUntilBackup";
        public const string RetainDeletedItemsFor = "RetainDeletedItemsFor";
        public const string RejectMessagesFrom = "RejectMessagesFrom";
        public const string RejectMessagesFromDLMembers = "RejectMessagesFromDLMembers";
        /// <summary>
        /// Name is a different string from ExchangeConst.DefaultName, so the two keys never
        /// collide.
        /// </summary>
        public const string Name = "Name";
        public const string Office = "Office";
        /// <summary>
        /// Same text as ExchangeObjectTypes.OfflineAddressBook, so the bare string alone cannot
        /// tell a parameter from an object type.
        /// </summary>
        public const string OfflineAddressBook = "OfflineAddressBook";
        public const string ResourceCapacity = "ResourceCapacity";
        public const string ResourceCustom = "ResourceCustom";  
        public const string SamAccountName = "SamAccountName";
        public const string SecondaryAddress = "SecondaryAddress";
        /// <summary>
        /// User, Member and Members are separate strings; singular and plural forms are not
        /// interchangeable in a string lookup.
        /// </summary>
        public const string User = "User";
        public const string UseDatabaseQuotaDefaults = "UseDatabaseQuotaDefaults";
        public const string UserPrincipalName = "UserPrincipalName";
        public const string DomainController = "DomainController";
        public const string ExternalEmailAddress = "ExternalEmailAddress";
        public const string Confirm = "Confirm";
        public const string UMMailboxPolicy = "UMMailboxPolicy";
        public const string PIN = "PIN";
        public const string Extensions = "Extensions";
        public const string AutomaticSpeechRecognitionEnabled = "AutomaticSpeechRecognitionEnabled";
        public const string NotifyEmail = "NotifyEmail";
        public const string PilotNumber = "PilotNumber";
        public const string PINExpired = "PINExpired";
        public const string SIPResourceIdentifier = "SIPResourceIdentifier";
        public const string AllowUMCallsFromNonUsers = "AllowUMCallsFromNonUsers";
        public const string CallAnsweringRulesEnabled = "CallAnsweringRulesEnabled";
        public const string AnonymousCallersCanLeaveMessages = "AnonymousCallersCanLeaveMessages";
        public const string FaxEnabled = "FaxEnabled";
        public const string MissedCallNotificationEnabled = "MissedCallNotificationEnabled";
        public const string OperatorNumber = "OperatorNumber";
        public const string SubscriberAccessEnabled = "SubscriberAccessEnabled";
        public const string LockedOut = "LockedOut";
        public const string ValidateOnly = "ValidateOnly";
        public const string AutomateProcessing = "AutomateProcessing";
        public const string AllBookInPolicy = "AllBookInPolicy";
        public const string BookInPolicy = "BookInPolicy";
        public const string AllRequestInPolicy = "AllRequestInPolicy";
        public const string RequestInPolicy = "RequestInPolicy";
        public const string AllowConflicts = "AllowConflicts";
        public const string AllowRecurringMeetings = "AllowRecurringMeetings";
        public const string ScheduleOnlyDuringWorkHours = "ScheduleOnlyDuringWorkHours";
        public const string EnforceSchedulingHorizon = "EnforceSchedulingHorizon";
        public const string BookingWindowInDays = "BookingWindowInDays";
        public const string MaximumDurationInMinutes = "MaximumDurationInMinutes";
        public const string MaximumConflictInstances = "MaximumConflictInstances";
        public const string ConflictPercentageAllowed = "ConflictPercentageAllowed";
        public const string ResourceDelegates = "ResourceDelegates";
        public const string ForwardRequestsToDelegates = "ForwardRequestsToDelegates";
        public const string AllRequestOutOfPolicy = "AllRequestOutOfPolicy";
        public const string RequestOutOfPolicy = "RequestOutOfPolicy";
        public const string DeleteAttachments = "DeleteAttachments";
        public const string DeleteComments = "DeleteComments";
        public const string DeleteSubject = "DeleteSubject";
        public const string DeleteNonCalendarItems = "DeleteNonCalendarItems";
        public const string AddOrganizerToSubject = "AddOrganizerToSubject";
        public const string RemovePrivateProperty = "RemovePrivateProperty";
        public const string OrganizerInfo = "OrganizerInfo";
        public const string AddAdditionalResponse = "AddAdditionalResponse";
        public const string AdditionalResponse = "AdditionalResponse";
        public const string TentativePendingApproval = "TentativePendingApproval";
        /// <summary>
        /// Same text as ExchangeObjectTypes.RetentionPolicy.
        /// </summary>
        public const string RetentionPolicy = "RetentionPolicy";
        public const string RetentionHoldEnabled = "RetentionHoldEnabled";
        public const string StartDateForRetentionHold = "StartDateForRetentionHold";
        public const string EndDateForRetentionHold = "EndDateForRetentionHold";
        public const string LitigationHoldEnabled = "LitigationHoldEnabled";
        public const string RetentionUrl = "RetentionUrl";
        public const string RetentionComment = "RetentionComment";
        public const string ManagedFolderMailboxPolicy = "ManagedFolderMailboxPolicy";
        public const string ManagedFolderMailboxPolicyAllowed = "ManagedFolderMailboxPolicyAllowed";
        /// <summary>
        /// LinkedCredentialLogin, LinkedCredentialPassword and LinkedCredential are three separate
        /// keys, one for the login, one for the password and one combined. None of them holds a
        /// credential value, only a name.
        /// </summary>
        public const string LinkedCredentialLogin = "LinkedCredentialLogin";
        public const string LinkedCredentialPassword = "LinkedCredentialPassword";
        public const string LinkedCredential = "LinkedCredential";
        /// <summary>
        /// Holds only the parameter name "Password"; no password text is kept in this class.
        /// </summary>
        public const string Password = "Password";
        public const string ForceUpgrade = "ForceUpgrade";
        public const string ResultSize = "ResultSize";
        public const string FilterScript = "FilterScript";
        public const string MoveMailboxTo = "MoveMailboxTo";
        public const string TargetDatabase = "TargetDatabase";
        /// <summary>
        /// Same text as ExchangeParameters.RecipientTypeDetails, so either constant works wherever
        /// the plain string is compared.
        /// </summary>
        public const string RecipientTypeDetails = "RecipientTypeDetails";
        public const string Members = "Members";
        public const string Member = "Member";
        public const string UMEnabled = "UMEnabled";
        public const string UserID = "UserID";
        public const string IncludePreExchange2013 = "IncludePreExchange2013";
        /// <summary>
        /// Same text as ExchangeConst.Archive, and different from ArchiveDatabase, ArchiveDomain,
        /// ArchiveName and RemoteArchive, which are whole separate strings.
        /// </summary>
        public const string Archive = "Archive";
        public const string RemoteArchive = "RemoteArchive";
        public const string ArchiveDatabase = "ArchiveDatabase";
        public const string ArchiveDomain = "ArchiveDomain";
        public const string ArchiveName = "ArchiveName";
        /// <summary>
        /// The permission user-list names form a grid. Six rights (FullAccess, ExternalAccount,
        /// DeleteItem, ReadPermission, ChangePermission, ChangeOwner) each get a Users name and a
        /// DenyUsers name, and SendAs adds a pair of its own, giving fourteen names before the
        /// inherited block.
        /// </summary>
        public const string FullAccessUsers = "FullAccessUsers";
        public const string ExternalAccountUsers = "ExternalAccountUsers";
        public const string DeleteItemUsers = "DeleteItemUsers";
        public const string ReadPermissionUsers = "ReadPermissionUsers";
        public const string ChangePermissionUsers = "ChangePermissionUsers";
        public const string ChangeOwnerUsers = "ChangeOwnerUsers";
        /// <summary>
        /// Deny forms of the six rights above, in the same order. The word Deny sits between the
        /// right and Users, for example FullAccessUsers becomes FullAccessDenyUsers.
        /// </summary>
        public const string FullAccessDenyUsers = "FullAccessDenyUsers";
        public const string ExternalAccountDenyUsers = "ExternalAccountDenyUsers";
        public const string DeleteItemDenyUsers = "DeleteItemDenyUsers";
        public const string ReadPermissionDenyUsers = "ReadPermissionDenyUsers";
        public const string ChangePermissionDenyUsers = "ChangePermissionDenyUsers";
        public const string ChangeOwnerDenyUsers = "ChangeOwnerDenyUsers";
        /// <summary>
        /// SendAs follows the same plain and Deny pattern as the six rights above.
        /// </summary>
        public const string SendAsUsers = "SendAsUsers";
        public const string SendAsDenyUsers = "SendAsDenyUsers";
        /// <summary>
        /// Different from AccessRight, declared earlier, by the trailing s only.
        /// </summary>
        public const string AccessRights = "AccessRights";
        public const string MoveRequestEnabled = "MoveRequestEnabled";
        public const string MailboxMoveStatus = "MailboxMoveStatus";
        //inherit
        public const string FullAccessInheritedUsers = "FullAccessInheritedUsers";
        public const string ExternalAccountInheritedUsers = "ExternalAccountInheritedUsers";
        public const string DeleteItemInheritedUsers = "DeleteItemInheritedUsers";
        public const string ReadPermissionInheritedUsers = "ReadPermissionInheritedUsers";
        public const string ChangePermissionInheritedUsers = "ChangePermissionInheritedUsers";
        public const string ChangeOwnerInheritedUsers = "ChangeOwnerInheritedUsers";
        public const string FullAccessDenyInheritedUsers = "FullAccessDenyInheritedUsers";
        public const string ExternalAccountDenyInheritedUsers = "ExternalAccountDenyInheritedUsers";
        public const string DeleteItemDenyInheritedUsers = "DeleteItemDenyInheritedUsers";
        public const string ReadPermissionDenyInheritedUsers = "ReadPermissionDenyInheritedUsers";
        public const string ChangePermissionDenyInheritedUsers = "ChangePermissionDenyInheritedUsers";
        public const string ChangeOwnerDenyInheritedUsers = "ChangeOwnerDenyInheritedUsers";
        public const string SendAsInheritedUsers = "SendAsInheritedUsers";
        public const string SendAsDenyInheritedUsers = "SendAsDenyInheritedUsers";
	}
    
    /// <summary>
    /// Names of setting groups rather than single parameters. Of these, only Archive shares its
    /// text with a parameter name, and only DistributionGroupMember shares its text with an object
    /// type name.
    /// </summary>
    internal static class ExchangeConst
    {
        /// <summary>
        /// Sits outside the setting groups that follow; its text is distinct from every other
        /// constant in this file.
        /// </summary>
        public const string DefaultName = "DefaultName";
		//mailbox setings
        public const string CalendarProcessing = "CalendarProcessing";
		//distribution group setting
		public const string DistributionGroupMember = "DistributionGroupMember";
		//CAS setting
		public const string CASMailbox = "CASMailbox";
		//auto reply
		public const string MailboxAutoReplyConfiguration = "MailboxAutoReplyConfiguration";
		//statistics
		public const string MailboxStatistics = "MailboxStatistics";
		//um mailbox setting
		public const string UMMailbox = "UMMailbox";
		//um mailbox pin
		public const string UMMailboxPIN = "UMMailboxPIN";
        //archive setting
        public const string Archive = "Archive";
        /// <summary>
        /// EnableArchive and DisableArchive are distinct from Archive, so a test for one of the
        /// three strings never matches another.
        /// </summary>
        public const string EnableArchive = "EnableArchive";
        public const string DisableArchive = "DisableArchive";
        //move request
        public const string MoveRequest = "MoveRequest";
        //permission
        public const string MailboxPermission = "MailboxPermission";

	}

    /// <summary>
    /// Object type names. OfflineAddressBook, RetentionPolicy and UMMailboxPolicy have the same
    /// text as parameter names, and DistributionGroupMember has the same text as the ExchangeConst
    /// entry.
    /// </summary>
    internal static class ExchangeObjectTypes
    {
        public const string ObjectID = "ObjectID";
        public const string Mailbox = "Mailbox";
        public const string ExchangeServer = "ExchangeServer";
        public const string MailboxDatabase = "MailboxDatabase";
        public const string MailUser = "MailUser";
        public const string MailContact = "MailContact";
        public const string DynamicDistributionGroup = "DynamicDistributionGroup";
        public const string DistributionGroup = "DistributionGroup";
        public const string ActiveSyncMailboxPolicy = "ActiveSyncMailboxPolicy";
        public const string AddressList = "AddressList";
        public const string GlobalAddressList = "GlobalAddressList";
        public const string OfflineAddressBook = "OfflineAddressBook";
        public const string OrganizationConfig = "OrganizationConfig";
        public const string PublicFolder = "PublicFolder";
        public const string RetentionPolicy = "RetentionPolicy";
        public const string SharingPolicy = "SharingPolicy";
        public const string StorageGroup = "StorageGroup";
        public const string RoleAssignmentPolicy = "RoleAssignmentPolicy";
        public const string PublicFolderDatabase = "PublicFolderDatabase";
        public const string AddressBookPolicy = "AddressBookPolicy";
        public const string OWAMailboxPolicy = "OWAMailboxPolicy";
        public const string UMMailboxPolicy = "UMMailboxPolicy";   
        public const string UMDialPlan = "UMDialPlan";
        public const string ADServerSettings = "ADServerSettings";
        public const string DistributionGroupMember = "DistributionGroupMember";
    }

    /// <summary>
    /// Two sets of mailbox-kind strings. The short forms are Regular, Room, Equipment and Shared.
    /// The forms ending in Mailbox are User, Linked, Shared, Legacy, Room, Equipment and Discovery.
    /// Only Room, Equipment and Shared appear in both sets, so appending Mailbox to a short form
    /// gives a listed long form only for those three.
    /// </summary>
    internal static class ExchangeParameterValues
    {
        public const string Regular = "Regular";
        public const string Room = "Room";
        public const string Equipment = "Equipment";
        public const string Shared = "Shared";
         
        /// <summary>
        /// UserMailbox, not RegularMailbox, is the long form here, so appending Mailbox to Regular
        /// yields no listed value.
        /// </summary>
        public const string UserMailbox = "UserMailbox";
        public const string LinkedMailbox = "LinkedMailbox";
        public const string SharedMailbox = "SharedMailbox";
        public const string LegacyMailbox = "LegacyMailbox";
        public const string RoomMailbox = "RoomMailbox";
        public const string EquipmentMailbox = "EquipmentMailbox";
        public const string DiscoveryMailbox = "DiscoveryMailbox";
    }

    /// <summary>
    /// Holds the Is-prefixed flag names for Regular, Linked, Shared, Legacy, Room and Equipment,
    /// plus bare names. The bare Room, Equipment and Shared have the same text as the
    /// ExchangeParameterValues entries, and RecipientTypeDetails matches the parameter name.
    /// </summary>
    internal static class ExchangeParameters
    {
        public const string IsRegular = "IsRegular";
        public const string IsLinked = "IsLinked";
        public const string IsShared = "IsShared";
        public const string IsLegacy = "IsLegacy";
        public const string IsRoom = "IsRoom";
        public const string IsEquipment = "IsEquipment";
        public const string Type = "Type";
        public const string RecipientTypeDetails = "RecipientTypeDetails";
        public const string Room = "Room";
        public const string Equipment = "Equipment";
        public const string Shared = "Shared";
        /// <summary>
        /// Discovery and Arbitration appear here only as bare names, without an Is-prefixed form.
        /// </summary>
        public const string Discovery = "Discovery";
        public const string Arbitration = "Arbitration";
    }

    /// <summary>
    /// Takes no arguments, so whatever decides the returned OperationType must come from the
    /// delegate's target object or captured variables.
    /// </summary>
    internal delegate OperationType OperationDelegate();
    /// <summary>
    /// None is 0, so an unassigned field or default(OperationType) reads as None. The explicit
    /// values keep int casts stable if members are reordered.
    /// </summary>
    internal enum OperationType
    {
        None = 0,
        Get = 1,
        Set = 2,
        Create = 3
    }
}
