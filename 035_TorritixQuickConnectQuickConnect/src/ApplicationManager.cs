/*
 * Starts the migration wizard by contacting the Quick Connect configuration service and loading
 * the current configuration and execution database settings into the wizard view model. It also
 * reports errors. InitializeApplication calls GetServiceInfo first, because that call runs
 * LocalConfiguration.Initialize, which creates the service client that GetCurrentDbInfo reads
 * afterwards. Exceptions raised inside GetServiceInfo are caught by TryExecute, then logged and
 * shown in an error box. The dispatcher handler sends unhandled UI-thread exceptions down the same
 * path.
 */
using System;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Windows;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.ServiceModel;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels;
using NLog;

namespace Torritix.QuickConnect.QuickConnectMigration
{
    static class ApplicationManager
    {
        #region fields

        public static DbConfig ConfigDb { get; set; }

        public static DbConfig ExecDb { get; set; }

        static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        public static void HandleCommonException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ApplicationManager.HandleCommonException(e.Exception);
            // Marking the exception handled keeps the dispatcher from treating it as fatal once
            // the message has been shown.
            e.Handled = true;
        }

        public static void HandleCommonException(Exception exc)
        {
            string expMessage = ExceptionHelper.GetRecursiveExceptionText(exc);

            string caption = "Unexpected error occured";
            // FaultException derives from CommunicationException, so it must be tested first;
            // otherwise service faults would get the "cannot be contacted" caption.
            if (exc is FaultException)
                caption = "Quick Connect Service returned an error"; else
            if (exc is CommunicationException)
                caption = "Quick Connect Service cannot be contacted";
            _log.ErrorException(caption, exc);
            QCMessageBox.Show(expMessage, caption, InformationWindowType.Error);
        }

        internal static bool InitializeApplication(MigrationWizardViewModel data)
        {
            if (GetServiceInfo(data))
            {
                // This runs only after GetServiceInfo has succeeded, so the service client has
                // already been initialized.
                if (GetCurrentDbInfo(data))
                {
                    return true;
                }
                else
                {
                    // Only a caption is shown; the message text is empty.
                    QCMessageBox.Show("", "DB is not configured");
                }
            }
            return false;
        }

        internal static bool GetServiceInfo(MigrationWizardViewModel data)
        {
            return TryExecute(() =>
            {
                LocalConfiguration.Initialize();
                (data).ServiceInfo = LocalConfiguration.QcServiceConfigClient.GetServiceInstanceInfo();
            });
        }



        public static bool GetCurrentDbInfo(MigrationWizardViewModel data)
        {
            var client = LocalConfiguration.QcServiceConfigClient;
            DbConfig config = client.GetCurrentConfigurationDb();
            DbConfig execDbConfig = client.GetCurrentExecutionDb();
            // Both databases must be reported. If either is null, nothing is copied into the view
            // model and initialization fails.
            if (config != null && execDbConfig != null)
            {
                data.FillCurrentDbSettings(config, execDbConfig);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the action completes and false after any exception has been logged and
        /// shown.
        /// </summary>
        static bool TryExecute(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                HandleCommonException(ex);
            }
            return false;
        }
    }
}
