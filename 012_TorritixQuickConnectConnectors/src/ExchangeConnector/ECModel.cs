/*
 * Builds, once per process, a per-version registry of Exchange object workflows, mapping each
 * object class to the cmdlet activities run for import, reimport, create, update and delete. The
 * static constructor first registers one workflow per class from ECSchema.Classes, seeded with
 * that class's provider cmdlet names. Init2007, Init2010 and Init2013 then look classes up by name
 * to attach delegates and extra activities, so they must run after that loop. Mailbox gets the
 * longest hand-built chains, recipient classes get a shared default setup plus a post-create
 * update, and policy and configuration classes are cut down to reads. Callers reach the result
 * only through Schema.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using System.Management.Automation.Runspaces;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    /// <summary>
    /// All state lives in the static schema field, and the Init and Prepare methods are private,
    /// called only during static construction.
    /// </summary>
    internal static class ECModel
    {
        /// <summary>
        /// The runtime runs this once, before Schema is first read, so a reader gets the registry
        /// only after all three Init methods have finished.
        /// </summary>
        static ECModel()
        {
            schema = new ECExchangeConnectorSchema();

            // If the newly built schema already holds entries, the method returns here and none of
            // the version entries, class workflows or Init configuration below is applied; with an
            // empty schema every step runs.
            if (schema != null && schema.Count !=0) return;

            // One ECExchangeObjects container per version; the loop below indexes schema by each
            // class's Version, so every version a SchemaClass carries needs its entry added here
            // first.
            schema.Add(ExchangeVersion.Exchange_2007, new ECExchangeObjects(ExchangeVersion.Exchange_2007));

            schema.Add(ExchangeVersion.Exchange_2010, new ECExchangeObjects(ExchangeVersion.Exchange_2010));
           
            schema.Add(ExchangeVersion.Exchange_2013, new ECExchangeObjects(ExchangeVersion.Exchange_2013));            

            //For each class in schema for old version: Extract all cmdlets details, create a object worflow for new version connector
            foreach (SchemaClass schemaClass in ECSchema.Classes)
            {
                // Each class gets a context built from its name, the literal "Guid" and its
                // version, plus its provider's cmdlet names; the get cmdlet name fills both of the
                // first two cmdlet slots, followed by the new, set and remove names.
                ECObjectWorkflows objectWorkFlow = new ECObjectWorkflows(new ECClassContext(schemaClass.Name, "Guid", schemaClass.Version),
                                                                          schemaClass.Provider.GetCmdletName, schemaClass.Provider.GetCmdletName, schemaClass.Provider.NewCmdletName, schemaClass.Provider.SetCmdletName, schemaClass.Provider.RemoveCmdletName);
                // The workflow is filed under the class name inside its version's container; the
                // Init methods later fetch classes by these same names, such as "Mailbox" or
                // "PublicFolder".
                schema[schemaClass.Version].Add(schemaClass.Name, objectWorkFlow);
            }

            // The three Init calls must come after the loop because each indexes workflows the
            // loop created; their order among themselves does not matter, since each touches only
            // its own version's container.
            Init2007();
            Init2010();
            Init2013();

        }

        /// <summary>
        /// Read-only access to the registry; by the time this getter returns, the static
        /// constructor has completed.
        /// </summary>
        public static ECExchangeConnectorSchema Schema
        {
            get
            {
                return schema;
            }
        }

        /// <summary>
        /// Assigned only in the static constructor and then filled in place by the Init methods.
        /// </summary>
        private static ECExchangeConnectorSchema schema;

        /// <summary>
        /// Configures the Exchange 2007 classes: Mailbox gets hand-built chains, four recipient
        /// classes get the 2007 default setup, and the listed policy and configuration classes
        /// become read-only.
        /// </summary>
        private static void Init2007()
        {
            // Every name looked up in this container below must have been registered for Exchange
            // 2007 by the constructor loop.
            ECExchangeObjects mapping2007 = schema[ExchangeVersion.Exchange_2007];
            ECObjectWorkflows workFlow;

            //Set the delegate for mapping (the type of objects and the method to call)
            workFlow = mapping2007["Mailbox"];
                // Index 0 is the default get cmdlet the import chain starts with; its post-execute
                // step passes the returned object and output context to GetMoveMailboxAttribute
                // and ignores the input context.
                workFlow[ECOperation.import][0].Delegate_PostExecute = delegate(object obj, ECOutputContext output, ECInputContext input)
                {
                    return ECConnectorHelper.GetMoveMailboxAttribute(obj, output);
                };
                // Reimport gets the same post-execute step, so both read paths yield the
                // move-mailbox attribute.
                workFlow[ECOperation.reimport][0].Delegate_PostExecute = delegate(object obj, ECOutputContext output, ECInputContext input)
                {
                    return ECConnectorHelper.GetMoveMailboxAttribute(obj, output);
                };

                // The pre-execute delegate is placed on the default import cmdlet only, not on the
                // extra read activities added after it.
                workFlow.GetDefaultCmdletActivity(ECOperation.import).Delegate_PreExecute = DelegatesHelper.Import2007;
                // Extra read activities run after the default cmdlet in the order added; each
                // pairs a cmdlet with a name such as "CASMailbox" and two flags.
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-CASMailbox", "CASMailbox", true, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-MailboxStatistics", "MailboxStatistics", false, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-UMMailbox", "UMMailbox", true, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportUMPinActivity("Get-UMMailboxPIN", "UMMailboxPIN", true, false));
                // Permission reads are built by their own helper, which also takes the Exchange
                // version.
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportMailboxPermissionActivity("Get-MailboxPermission", "MailboxPermission", ExchangeVersion.Exchange_2007));

                workFlow.GetDefaultCmdletActivity(ECOperation.reimport).Delegate_PreExecute = DelegatesHelper.ReImport2007;
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-CASMailbox", "CASMailbox", true,false));
                // Reimport passes true as the first flag for MailboxStatistics where import passes
                // false; the 2010 and 2013 chains pass false on both paths.
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-MailboxStatistics", "MailboxStatistics", true, false));
                // On both UM lines reimport passes true as the second flag where import passes
                // false, a pattern repeated in every version.
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-UMMailbox", "UMMailbox", true, true));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportUMPinActivity("Get-UMMailboxPIN", "UMMailboxPIN", true, true));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportMailboxPermissionActivity("Get-MailboxPermission", "MailboxPermission", ExchangeVersion.Exchange_2007));

                //The default cmdlet is the first cmdlet to be executed there is no need to add it
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetPostCreateUpdateMailboxActivity(ExchangeVersion.Exchange_2007));
                // The true argument marks these builders as create-time calls; the update chain
                // below calls the same builders with false. They run after the post-create mailbox
                // activity added just above.
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-CASMailbox", "CASMailbox", true));
                // AddRange inserts a whole group of activities, in their own order, between the
                // CAS and UM mailbox sets.
                workFlow[ECOperation.create].AddRange(ECConnectorHelper.GetUpdateEnableUMMailboxActivities(true));
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateUmMailBoxActivity("Set-UMMailbox", "UMMailbox", true));
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-UMMailboxPIN", "UMMailboxPIN", true));

                //Change the default mailbox cmdlet declaration
                workFlow.GetDefaultCmdletActivity(ECOperation.create).Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidCreateMailboxParameters;
                // In 2007 mailbox creation uses MailboxBasic alone as pre-execute; 2010 and 2013
                // call AddForce and AddRecipientTypeDetailsForCreate after it.
                workFlow.GetDefaultCmdletActivity(ECOperation.create).Delegate_PreExecute = ECConnectorHelper.MailboxBasic;

                // The update pre-execute comes from a factory keyed by version, so each Init
                // passes its own ExchangeVersion.
                workFlow.GetDefaultCmdletActivity(ECOperation.update).Delegate_PreExecute = DelegatesHelper.GetDelegatePreExecuteUpdateMailbox(ExchangeVersion.Exchange_2007);
                //In 2007 we cannot update alias, we run another cmdlet (move-mailbox) to rename a mailbox
                workFlow[ECOperation.update][0].IgnoreEmptyActivity = true;
                // When the input carries MoveMailboxTo, only that parameter, matched
                // case-insensitively, is reported invalid for the default set cmdlet and every
                // other parameter passes without further checks; otherwise
                // IsInvalidUpdateParameters decides. Example: input {Alias, MoveMailboxTo} gives
                // true for "movemailboxto" and false for "Alias".
                workFlow.GetDefaultCmdletActivity(ECOperation.update).Delegate_IsInvalidParameter = delegate(string param, ECInputContext inputContext, ECClassContext classContext, string activityName)
                {
                     return !inputContext.ContainsKey("MoveMailboxTo") ? ECConnectorHelper.IsInvalidUpdateParameters(param, inputContext, classContext, activityName) : string.Compare(param, "MoveMailboxTo", true) == 0;
                };

                // The update chain mirrors the create chain with false flags.
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-CASMailbox", "CASMailbox", false));
                workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetUpdateEnableUMMailboxActivities(false));
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateUmMailBoxActivity("Set-UMMailbox", "UMMailbox", false));
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-UMMailboxPIN", "UMMailboxPIN", false));
                // The 2007 move-mailbox activity runs after all set activities and before the
                // permission activity, which must stay last.
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetMoveMailboxActivity2007());     
                // The permission lists are written last: a custom activity ends the workflow.
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetCustomActivity("MailboxPermission"));

            
            //Set the delegate for other based on ParameterSpecialHandling enum
            PrepareDefaultWorkflow2007(mapping2007["MailUser"]);
            // MailUser, MailContact, DistributionGroup and DynamicDistributionGroup all get the
            // 2007 default delegates and a post-create update.
            PrepareDefaultWorkflow2007(mapping2007["MailContact"]);
            PrepareDefaultWorkflow2007(mapping2007["DistributionGroup"]);
                // Member handling is appended after PrepareDefaultWorkflow2007 has run, so on
                // create the member activity follows the post-create update.
                var g2007 = mapping2007["DistributionGroup"];
                // Both read paths also fetch group members.
                g2007[ECOperation.import].Add(ECConnectorHelper.GetDistributionGroupMembersActivity());
                g2007[ECOperation.reimport].Add(ECConnectorHelper.GetDistributionGroupMembersActivity());

                // In 2007 members are written by a custom activity on create and update; 2010 and
                // 2013 use dedicated member-set activities instead.
                g2007[ECOperation.create].Add(ECConnectorHelper.GetCustomActivity("DistributionGroupMember"));
                g2007[ECOperation.update].Add(ECConnectorHelper.GetCustomActivity("DistributionGroupMember"));
            // DynamicDistributionGroup gets only the default setup, with no member activities.
            PrepareDefaultWorkflow2007(mapping2007["DynamicDistributionGroup"]);
           
            // From here on classes keep only import and reimport; StorageGroup appears only in
            // this version's list.
            PrepareOnlyGet2007(mapping2007["ActiveSyncMailboxPolicy"]);
            PrepareOnlyGet2007(mapping2007["AddressList"]);
            PrepareOnlyGet2007(mapping2007["ExchangeServer"]);
            PrepareOnlyGet2007(mapping2007["GlobalAddressList"]);
            PrepareOnlyGet2007(mapping2007["MailboxDatabase"]);
            PrepareOnlyGet2007(mapping2007["OfflineAddressBook"]);
            PrepareOnlyGet2007(mapping2007["OrganizationConfig"]);
            // PublicFolder's anchor is switched to Identity in every version, before it is made
            // read-only; the other classes keep the anchor given by their class context.
            mapping2007["PublicFolder"].Context.AnchorID = "Identity";
            PrepareOnlyGet2007(mapping2007["PublicFolder"]);
            PrepareOnlyGet2007(mapping2007["StorageGroup"]);
            PrepareOnlyGet2007(mapping2007["PublicFolderDatabase"]);
            PrepareOnlyGet2007(mapping2007["UMMailboxPolicy"]);
            PrepareOnlyGet2007(mapping2007["UMDialPlan"]);
            
        }

        /// <summary>
        /// Follows the Init2007 layout for Exchange 2010, with more mailbox activities (calendar
        /// processing, auto-reply, move requests, archive), version-neutral default delegates for
        /// recipient classes and more read-only classes.
        /// </summary>
        private static void Init2010()
        {
            ECExchangeObjects updatedMapping = schema[ExchangeVersion.Exchange_2010];
            ECObjectWorkflows workFlow;

            // No import or reimport pre-execute is assigned to the Mailbox default cmdlet here,
            // unlike in 2007.
            workFlow = updatedMapping["Mailbox"];
                //The default cmdlet is the first cmdlet to be executed there is no need to add it
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-CalendarProcessing", "CalendarProcessing", false, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-CASMailbox", "CASMailbox", true, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", false, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-MailboxStatistics", "MailboxStatistics", false, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-UMMailbox", "UMMailbox", true, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportUMPinActivity("Get-UMMailboxPIN", "UMMailboxPIN", true, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-MoveRequest", "MoveRequest", true, false));
                workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportMailboxPermissionActivity("Get-MailboxPermission", "MailboxPermission", ExchangeVersion.Exchange_2010));
                // Assigned after the Adds; index 0 is still the default cmdlet, and it gets the
                // shared mailbox post-execute in place of the 2007 inline move-mailbox delegate.
                workFlow[ECOperation.import][0].Delegate_PostExecute = ECConnectorHelper.GetMailboxDelegatePostExecute;

                // Reimport repeats the import list, with the second flag set to true on both UM
                // lines.
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-CalendarProcessing", "CalendarProcessing", false, false));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-CASMailbox", "CASMailbox", true, false));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", false, false));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-MailboxStatistics", "MailboxStatistics", false, false));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-UMMailbox", "UMMailbox", true, true));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportUMPinActivity("Get-UMMailboxPIN", "UMMailboxPIN", true, true));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-MoveRequest", "MoveRequest", true, false));
                workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportMailboxPermissionActivity("Get-MailboxPermission", "MailboxPermission", ExchangeVersion.Exchange_2010));
                workFlow[ECOperation.reimport][0].Delegate_PostExecute = ECConnectorHelper.GetMailboxDelegatePostExecute;

                //The default cmdlet is the first cmdlet to be executed there is no need to add it
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetPostCreateUpdateMailboxActivity(ExchangeVersion.Exchange_2010));
                // Archive activities come right after the post-create mailbox activity and before
                // the other create-time sets.
                workFlow[ECOperation.create].AddRange(ECConnectorHelper.GetUpdateEnableArchiveMailboxActivities(true));
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-CalendarProcessing", "CalendarProcessing", true));
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-CASMailbox", "CASMailbox", true));
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", true));
                workFlow[ECOperation.create].AddRange(ECConnectorHelper.GetUpdateEnableUMMailboxActivities(true));
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateUmMailBoxActivity("Set-UMMailbox", "UMMailbox", true));
                workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-UMMailboxPIN", "UMMailboxPIN", true));

                //Change the default mailbox cmdlet declaration
                workFlow.GetDefaultCmdletActivity(ECOperation.create).Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidCreateMailboxParameters;
                // Order inside the delegate is MailboxBasic, then AddForce, then
                // AddRecipientTypeDetailsForCreate, all applied to the same command and input
                // context.
                workFlow.GetDefaultCmdletActivity(ECOperation.create).Delegate_PreExecute = delegate(Command command, ECInputContext context)
                    {
                        ECConnectorHelper.MailboxBasic(command, context);
                        ECConnectorHelper.AddForce(command, context);
                        ECConnectorHelper.AddRecipientTypeDetailsForCreate(command, context);
                    };

                workFlow.GetDefaultCmdletActivity(ECOperation.update).Delegate_PreExecute = DelegatesHelper.GetDelegatePreExecuteUpdateMailbox(ExchangeVersion.Exchange_2010);
                //In 2007 we cannot update alias, we run another cmdlet (move-mailbox) to rename a mailbox
                workFlow[ECOperation.update][0].IgnoreEmptyActivity = true;
                // Same MoveMailboxTo rule as in 2007: when that key is present, only it is
                // reported invalid.
                workFlow.GetDefaultCmdletActivity(ECOperation.update).Delegate_IsInvalidParameter = delegate(string param, ECInputContext inputContext, ECClassContext classContext, string activityName)
                {
                    return !inputContext.ContainsKey("MoveMailboxTo") ? ECConnectorHelper.IsInvalidUpdateParameters(param, inputContext, classContext, activityName) : string.Compare(param, "MoveMailboxTo", true) == 0;
                };

                workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetUpdateEnableArchiveMailboxActivities(false));
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-CalendarProcessing", "CalendarProcessing", false));
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-CASMailbox", "CASMailbox", false));
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", false));
                workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetUpdateEnableUMMailboxActivities(false));
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateUmMailBoxActivity("Set-UMMailbox", "UMMailbox", false));
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-UMMailboxPIN", "UMMailboxPIN", false));
                // Enabling the move request and the move-mailbox activities take the place of the
                // single 2007 move-mailbox activity and still run before the final permission
                // activity.
                workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetEnableMoveRequestMailboxActivity(false));
                workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetMoveMailboxActivities());
                // The permission lists are written last: a custom activity ends the workflow.
                workFlow[ECOperation.update].Add(ECConnectorHelper.GetCustomActivity("MailboxPermission"));
            
            //Set the delegate for other based on ParameterSpecialHandling enum
            PrepareDefaultWorkflow(updatedMapping["MailUser"]);
            PrepareDefaultWorkflow(updatedMapping["MailContact"]);
            PrepareDefaultWorkflow(updatedMapping["DistributionGroup"]);
                // DistributionGroup is configured by PrepareDefaultWorkflow first, so its create
                // chain runs the post-create update and then the member activity.
                var g2010 = updatedMapping["DistributionGroup"];
                g2010[ECOperation.import].Add(ECConnectorHelper.GetDistributionGroupMembersActivity());
                g2010[ECOperation.reimport].Add(ECConnectorHelper.GetDistributionGroupMembersActivity());

                // Create uses a post-create member activity; update uses the plain member-set
                // activity.
                g2010[ECOperation.create].Add(ECConnectorHelper.GetPostCreateSetDistributionGroupMemberActivity());
                g2010[ECOperation.update].Add(ECConnectorHelper.GetSetDistributionGroupMemberActivity());
            PrepareDefaultWorkflow(updatedMapping["DynamicDistributionGroup"]);
            

            //The only get (No create, delete, update class will only have a get class/activity)
            PrepareOnlyGet(updatedMapping["ActiveSyncMailboxPolicy"]);
            PrepareOnlyGet(updatedMapping["AddressList"]);
            PrepareOnlyGet(updatedMapping["ExchangeServer"]);
            PrepareOnlyGet(updatedMapping["GlobalAddressList"]);
            PrepareOnlyGet(updatedMapping["MailboxDatabase"]);
            PrepareOnlyGet(updatedMapping["OfflineAddressBook"]);
            PrepareOnlyGet(updatedMapping["OrganizationConfig"]);
            updatedMapping["PublicFolder"].Context.AnchorID = "Identity";
            PrepareOnlyGet(updatedMapping["PublicFolder"]);
            PrepareOnlyGet(updatedMapping["RetentionPolicy"]);
            PrepareOnlyGet(updatedMapping["SharingPolicy"]);
            PrepareOnlyGet(updatedMapping["RoleAssignmentPolicy"]);
            PrepareOnlyGet(updatedMapping["PublicFolderDatabase"]);
            PrepareOnlyGet(updatedMapping["AddressBookPolicy"]);
            PrepareOnlyGet(updatedMapping["OWAMailboxPolicy"]);
            PrepareOnlyGet(updatedMapping["UMMailboxPolicy"]);
            // PrepareOnlyGet2007 has the same body as PrepareOnlyGet, so UMDialPlan ends up with
            // the same read-only setup as the classes above it.
            PrepareOnlyGet2007(updatedMapping["UMDialPlan"]);
        }

        /// <summary>
        /// Matches Init2010 for Exchange 2013 with two differences: PublicFolderDatabase is not
        /// configured, and MailboxDatabase reads get an extra pre-execute step.
        /// </summary>
        private static void Init2013()
        {
            ECExchangeObjects updatedMapping = schema[ExchangeVersion.Exchange_2013];
            ECObjectWorkflows workFlow;

            workFlow = updatedMapping["Mailbox"];
            //The default cmdlet is the first cmdlet to be executed there is no need to add it
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-CalendarProcessing", "CalendarProcessing", false, false));
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-CASMailbox", "CASMailbox", true, false));
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", false, false));
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-MailboxStatistics", "MailboxStatistics", false, false));
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-UMMailbox", "UMMailbox", true, false));
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportUMPinActivity("Get-UMMailboxPIN", "UMMailboxPIN", true, false));
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportActivity("Get-MoveRequest", "MoveRequest", true, false));
            workFlow[ECOperation.import].Add(ECConnectorHelper.GetImportMailboxPermissionActivity("Get-MailboxPermission", "MailboxPermission", ExchangeVersion.Exchange_2013));
            // As in 2010, index 0 is still the default get cmdlet after the Adds.
            workFlow[ECOperation.import][0].Delegate_PostExecute = ECConnectorHelper.GetMailboxDelegatePostExecute;

            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-CalendarProcessing", "CalendarProcessing", false, false));
            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-CASMailbox", "CASMailbox", true, false));
            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", false, false));
            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-MailboxStatistics", "MailboxStatistics", false, false));
            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-UMMailbox", "UMMailbox", true, true));
            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportUMPinActivity("Get-UMMailboxPIN", "UMMailboxPIN", true, true));
            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportActivity("Get-MoveRequest", "MoveRequest", true, false));
            workFlow[ECOperation.reimport].Add(ECConnectorHelper.GetImportMailboxPermissionActivity("Get-MailboxPermission", "MailboxPermission", ExchangeVersion.Exchange_2013));
            workFlow[ECOperation.reimport][0].Delegate_PostExecute = ECConnectorHelper.GetMailboxDelegatePostExecute;

            //The default cmdlet is the first cmdlet to be executed there is no need to add it
            workFlow[ECOperation.create].Add(ECConnectorHelper.GetPostCreateUpdateMailboxActivity(ExchangeVersion.Exchange_2013));
            workFlow[ECOperation.create].AddRange(ECConnectorHelper.GetUpdateEnableArchiveMailboxActivities(true));
            workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-CalendarProcessing", "CalendarProcessing", true));
            workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-CASMailbox", "CASMailbox", true));
            workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", true));
            workFlow[ECOperation.create].AddRange(ECConnectorHelper.GetUpdateEnableUMMailboxActivities(true));
            workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateUmMailBoxActivity("Set-UMMailbox", "UMMailbox", true));
            workFlow[ECOperation.create].Add(ECConnectorHelper.GetUpdateActivity("Set-UMMailboxPIN", "UMMailboxPIN", true));

            //Change the default mailbox cmdlet declaration
            workFlow.GetDefaultCmdletActivity(ECOperation.create).Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidCreateMailboxParameters;
            // Same three pre-execute steps in the same order as in 2010.
            workFlow.GetDefaultCmdletActivity(ECOperation.create).Delegate_PreExecute = delegate(Command command, ECInputContext context)
            {
                ECConnectorHelper.MailboxBasic(command, context);
                ECConnectorHelper.AddForce(command, context);
                ECConnectorHelper.AddRecipientTypeDetailsForCreate(command, context);
            };

            workFlow.GetDefaultCmdletActivity(ECOperation.update).Delegate_PreExecute = DelegatesHelper.GetDelegatePreExecuteUpdateMailbox(ExchangeVersion.Exchange_2013);
            //In 2007 we cannot update alias, we run another cmdlet (move-mailbox) to rename a mailbox
            workFlow[ECOperation.update][0].IgnoreEmptyActivity = true;
            // Same MoveMailboxTo rule as in the other versions.
            workFlow.GetDefaultCmdletActivity(ECOperation.update).Delegate_IsInvalidParameter = delegate(string param, ECInputContext inputContext, ECClassContext classContext, string activityName)
            {
                return !inputContext.ContainsKey("MoveMailboxTo") ? ECConnectorHelper.IsInvalidUpdateParameters(param, inputContext, classContext, activityName) : string.Compare(param, "MoveMailboxTo", true) == 0;
            };

            workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetUpdateEnableArchiveMailboxActivities(false));
            workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-CalendarProcessing", "CalendarProcessing", false));
            workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-CASMailbox", "CASMailbox", false));
            workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-MailboxAutoReplyConfiguration", "MailboxAutoReplyConfiguration", false));
            workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetUpdateEnableUMMailboxActivities(false));
            workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateUmMailBoxActivity("Set-UMMailbox", "UMMailbox", false));
            workFlow[ECOperation.update].Add(ECConnectorHelper.GetUpdateActivity("Set-UMMailboxPIN", "UMMailboxPIN", false));
            workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetEnableMoveRequestMailboxActivity(false));
            workFlow[ECOperation.update].AddRange(ECConnectorHelper.GetMoveMailboxActivities());
            // The permission lists are written last: a custom activity ends the workflow.
            workFlow[ECOperation.update].Add(ECConnectorHelper.GetCustomActivity("MailboxPermission"));
            
            //Set the delegate for other based on ParameterSpecialHandling enum
            PrepareDefaultWorkflow(updatedMapping["MailUser"]);
            PrepareDefaultWorkflow(updatedMapping["MailContact"]);
            PrepareDefaultWorkflow(updatedMapping["DistributionGroup"]);
            // Member activities are appended after PrepareDefaultWorkflow, so they follow the
            // post-create update on create.
            var g2013 = updatedMapping["DistributionGroup"];
            g2013[ECOperation.import].Add(ECConnectorHelper.GetDistributionGroupMembersActivity());
            g2013[ECOperation.reimport].Add(ECConnectorHelper.GetDistributionGroupMembersActivity());

            g2013[ECOperation.create].Add(ECConnectorHelper.GetPostCreateSetDistributionGroupMemberActivity());
            g2013[ECOperation.update].Add(ECConnectorHelper.GetSetDistributionGroupMemberActivity());
            PrepareDefaultWorkflow(updatedMapping["DynamicDistributionGroup"]);


            //The only get (No create, delete, update class will only have a get class/activity)
            PrepareOnlyGet(updatedMapping["ActiveSyncMailboxPolicy"]);
            PrepareOnlyGet(updatedMapping["AddressList"]);
            PrepareOnlyGet(updatedMapping["ExchangeServer"]);
            PrepareOnlyGet(updatedMapping["GlobalAddressList"]);
            // Held in a local so its import pre-execute can be set again after PrepareOnlyGet.
            var mailboxDatabaseSchema = updatedMapping["MailboxDatabase"];
            PrepareOnlyGet(mailboxDatabaseSchema);
            // Must follow PrepareOnlyGet, which sets the import pre-execute to Empty and would
            // otherwise overwrite this; reimport keeps Empty.
            mailboxDatabaseSchema.GetDefaultCmdletActivity(ECOperation.import).Delegate_PreExecute = ECConnectorHelper.AddIncludePreExchange2013;
            PrepareOnlyGet(updatedMapping["OfflineAddressBook"]);
            PrepareOnlyGet(updatedMapping["OrganizationConfig"]);
            updatedMapping["PublicFolder"].Context.AnchorID = "Identity";
            PrepareOnlyGet(updatedMapping["PublicFolder"]);
            PrepareOnlyGet(updatedMapping["RetentionPolicy"]);
            PrepareOnlyGet(updatedMapping["SharingPolicy"]);
            PrepareOnlyGet(updatedMapping["RoleAssignmentPolicy"]);
            PrepareOnlyGet(updatedMapping["AddressBookPolicy"]);
            PrepareOnlyGet(updatedMapping["OWAMailboxPolicy"]);
            PrepareOnlyGet(updatedMapping["UMMailboxPolicy"]);
            // As in 2010, this has the same effect as calling PrepareOnlyGet.
            PrepareOnlyGet2007(updatedMapping["UMDialPlan"]);
        }


        /// <summary>
        /// Turns a class read-only: create, update and delete are removed from its workflow, and
        /// the default import and reimport cmdlets get DelegatesHelper.Empty as pre-execute,
        /// replacing any delegate set earlier. A different delegate, as for 2013 MailboxDatabase,
        /// has to be assigned after this call.
        /// </summary>
        private static void PrepareOnlyGet(ECObjectWorkflows workflow)
        {
            workflow.Remove(ECOperation.create);
            workflow.Remove(ECOperation.update);
            workflow.Remove(ECOperation.delete);
            workflow.GetDefaultCmdletActivity(ECOperation.import).Delegate_PreExecute = DelegatesHelper.Empty;
            workflow.GetDefaultCmdletActivity(ECOperation.reimport).Delegate_PreExecute = DelegatesHelper.Empty;
        }
        /// <summary>
        /// Performs exactly the steps of PrepareOnlyGet, one for one.
        /// </summary>
        private static void PrepareOnlyGet2007(ECObjectWorkflows workflow)
        {
            workflow.Remove(ECOperation.create);
            workflow.Remove(ECOperation.update);
            workflow.Remove(ECOperation.delete);
            workflow.GetDefaultCmdletActivity(ECOperation.import).Delegate_PreExecute = DelegatesHelper.Empty;
            workflow.GetDefaultCmdletActivity(ECOperation.reimport).Delegate_PreExecute = DelegatesHelper.Empty;
        }

        /// <summary>
        /// Sets the default-cmdlet delegates of a recipient class for update, create, import and
        /// reimport, leaving delete as the constructor built it, then appends one post-create
        /// activity to the create chain. A create therefore runs the default new cmdlet and then
        /// the default update cmdlet, with its parameters screened by
        /// IsInvalidUpdatePostCreateParameters.
        /// </summary>
        private static void PrepareDefaultWorkflow(ECObjectWorkflows workflow)
        {
            //Set the delegate for other based on ParameterSpecialHandling enum
            workflow.GetDefaultCmdletActivity(ECOperation.update).Delegate_PreExecute = DelegatesHelper.Update;
            // Update and create use different validity checks; the post-create step below uses a
            // third.
            workflow.GetDefaultCmdletActivity(ECOperation.update).Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidUpdateParameters;

            workflow.GetDefaultCmdletActivity(ECOperation.create).Delegate_PreExecute = DelegatesHelper.Create;
            workflow.GetDefaultCmdletActivity(ECOperation.create).Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidCreateParameters;

            workflow.GetDefaultCmdletActivity(ECOperation.import).Delegate_PreExecute = DelegatesHelper.Import;
            workflow.GetDefaultCmdletActivity(ECOperation.reimport).Delegate_PreExecute = DelegatesHelper.ReImport;

            //Post Create Update
            ECActivity postCreateActivity = new ECActivity();
            // A new ECCmdletActivity is built from the default update activity's Command, so it
            // calls the same set cmdlet while carrying its own delegates; the default update
            // activity's delegates stay as set above.
            ECCmdletActivity defaultUpdateWorkflow = new ECCmdletActivity(workflow.GetDefaultCmdletActivity(ECOperation.update).Command);
            defaultUpdateWorkflow.Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidUpdatePostCreateParameters;
            defaultUpdateWorkflow.Delegate_PreExecute = DelegatesHelper.Update;
            // UseParentId is set only on this post-create activity, not on the default update
            // activity.
            defaultUpdateWorkflow.UseParentId = true;
            postCreateActivity.Add(defaultUpdateWorkflow);
            // Wrapped in its own ECActivity and appended, so it runs after the activities already
            // in the create chain, including the default new cmdlet.
            workflow[ECOperation.create].Add(postCreateActivity);
        }

        /// <summary>
        /// Same construction as PrepareDefaultWorkflow, differing only in its 2007 delegates
        /// (Update2007, Create2007, Import2007 and ReImport2007); the validity checks are shared.
        /// </summary>
        private static void PrepareDefaultWorkflow2007(ECObjectWorkflows workflow)
        {
            //Set the delegate for other based on ParameterSpecialHandling enum
            workflow.GetDefaultCmdletActivity(ECOperation.update).Delegate_PreExecute = DelegatesHelper.Update2007;
            workflow.GetDefaultCmdletActivity(ECOperation.update).Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidUpdateParameters;

            workflow.GetDefaultCmdletActivity(ECOperation.create).Delegate_PreExecute = DelegatesHelper.Create2007;
            workflow.GetDefaultCmdletActivity(ECOperation.create).Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidCreateParameters;

            workflow.GetDefaultCmdletActivity(ECOperation.import).Delegate_PreExecute = DelegatesHelper.Import2007;
            workflow.GetDefaultCmdletActivity(ECOperation.reimport).Delegate_PreExecute = DelegatesHelper.ReImport2007;

            //Post Create Update
            ECActivity postCreateActivity = new ECActivity();
            ECCmdletActivity defaultUpdateWorkflow = new ECCmdletActivity(workflow.GetDefaultCmdletActivity(ECOperation.update).Command);
            defaultUpdateWorkflow.Delegate_IsInvalidParameter = ECConnectorHelper.IsInvalidUpdatePostCreateParameters;
            // The post-create update also uses Update2007, matching the default update activity
            // set above.
            defaultUpdateWorkflow.Delegate_PreExecute = DelegatesHelper.Update2007;
            defaultUpdateWorkflow.UseParentId = true;
            postCreateActivity.Add(defaultUpdateWorkflow);
            workflow[ECOperation.create].Add(postCreateActivity);
        }
    }
}
