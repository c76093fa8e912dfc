/*
 * Supplies ready-made pre-execute handlers and one parameter-validation delegate, each a thin
 * lambda that forwards its arguments to ECConnectorHelper. Most are fixed static fields; the
 * mailbox update handler is built per Exchange version so it can add version-specific steps.
 */
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    internal static class DelegatesHelper
    {
        /// <summary>
        /// The returned handler captures version. It always runs MailboxBasic first and
        /// AddRecipientTypeDetailsForUpdate last, adds AddForce for Exchange_2010 and
        /// Exchange_2013, and adds AddPassword only for Exchange_2013. For example, Exchange_2010
        /// gives MailboxBasic, AddForce, AddRecipientTypeDetailsForUpdate.
        /// </summary>
        internal static EC_PreExecuteHandler GetDelegatePreExecuteUpdateMailbox(ExchangeVersion version)
        {
            return (command, context) =>
            {
                ECConnectorHelper.MailboxBasic(command, context);
                if (version == ExchangeVersion.Exchange_2013 || version == ExchangeVersion.Exchange_2010)
                    ECConnectorHelper.AddForce(command,
                                             context);
                 if (version == ExchangeVersion.Exchange_2013 )
                    ECConnectorHelper.AddPassword(command,
                                             context);
                ECConnectorHelper.AddRecipientTypeDetailsForUpdate(command,
                                                 context);
            };
        }

        internal static EC_PreExecuteHandler Import = (command, context) =>
        {
            ECConnectorHelper.ImportBasic(command,
                                          context);
        };

        internal static EC_PreExecuteHandler ReImport = (command, context) => ECConnectorHelper.ReImportBasic(command,
            context);

        internal static EC_PreExecuteHandler Update = (command, context) => ECConnectorHelper.Update_MailEnableBasic(command,
            context);

        internal static EC_PreExecuteHandler Create = (command, context) => ECConnectorHelper.Create_MailEnableBasic(command,
            context);

        /// <summary>
        /// Runs the same ImportBasic call as Import, and ReImport2007 likewise matches ReImport.
        /// </summary>
        internal static EC_PreExecuteHandler Import2007 = (command, context) =>
        {
            ECConnectorHelper.ImportBasic(command, context);
        };

        internal static EC_PreExecuteHandler ReImport2007 = (command, context) => ECConnectorHelper.ReImportBasic(command, context);
        
        /// <summary>
        /// The 2007 update and create handlers only call AddConfirm, unlike Update and Create,
        /// which call the mail-enable routines.
        /// </summary>
        internal static EC_PreExecuteHandler Update2007 = (command, context) => ECConnectorHelper.AddConfirm(command, context);

        internal static EC_PreExecuteHandler Create2007 = (command, context) => ECConnectorHelper.AddConfirm(command, context);

        /// <summary>
        /// Does nothing with either argument.
        /// </summary>
        internal static EC_PreExecuteHandler Empty = (command, context) => { };

        internal static EC_IsInvalidParameter GetDelegateIsInvalidParameterUpdate = (param, inputContext, classContext, activityName) => ECConnectorHelper.IsInvalidUpdateParameters(param, inputContext, classContext, activityName);

    }
}
