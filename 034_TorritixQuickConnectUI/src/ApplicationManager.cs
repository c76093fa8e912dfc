namespace Torritix.QuickConnect.UI
{
    using System;
    using System.ServiceModel;
    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Models;
    using Torritix.QuickConnect.UI.UICommon;
    using Torritix.QuickConnect.UI.UICommon.Wizard;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;
    using NLog;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    
    /// <summary>
    /// Provides general services for instantiating the application and the services provided to the application.
    /// It serves as the place for top-level application initialization code.
    /// </summary>
    internal class ApplicationManager
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();
        
        #region Public Methods

        /// <summary>
        /// Handles common exceptions
        /// </summary>
        /// <param name="sender">Sender has thrown the exception</param>
        /// <param name="e">Arguments of unhandled event</param>
        public static void HandleCommonException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marks the exception as handled so the dispatcher keeps the application running after
            // the message box.
            HandleCommonException(e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Opens configurate db wizard to input new db settings
        /// </summary>
        /// <returns>True if user has finish editing, false otherwise</returns>
        internal static bool OpenDbWizard()
        {
            var page = new ConfigurateServiceDbPage();
            var vm = new ConfigurateServiceDbViewModel(page);

            // The database settings are applied only when Finish is pressed, and they run inside
            // LongOperation with a splash screen. If Apply throws, the exception reaches the
            // caller's TryExecute.
            bool? result = NavigationWizard.ShowWizardDialog(
                page,
                vm,
                "Configuration Wizard",
                isFinishPressed =>
                    {
                        if (isFinishPressed)
                        {
                            LongOperation.Process(
                                () => ConfigurateServiceDbActionFactory.Create(vm.ActiveDbOption, vm.Model).Apply(), 
                                new SplashControl());
                        }
                    });

            // A null dialog result counts as not finished.
            return result == true;
        }

        /// <summary>
        /// Handles the exception
        /// </summary>
        /// <param name="exc">Exception</param>
        public static void HandleCommonException(Exception exc)
        {
            string msg = ExceptionHelper.GetRecursiveExceptionText(exc);
            string title = "Unexpected error occurred";
            
            // FaultException derives from CommunicationException, so it has to be checked first to
            // get its own title.
            if (exc is FaultException)
            {
                title = "Quick Connect Service returned an error";
            }
            else if (exc is CommunicationException)
            {
                title = "Quick Connect Service cannot be contacted";
            }
            
            _log.ErrorException(title, exc);
            QCMessageBox.Show(msg, title, default(InformationWindowType));
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets connection status and if needed will setup communication port.
        /// </summary>
        /// <returns>True if can connect to server</returns>
        internal static bool InitializeApplication()
        {
            // Order matters: the port has to be known before any configuration client is created,
            // and the database must be set up before the clients are initialized. The && stops at
            // the first step that fails.
            return UIClientFactory.InitializeServicePort() && 
                   InitializeDataBaseSettings() && InitializeConfiguration();
        }

        /// <summary>
        /// Initializes  call to server to get database settings
        /// </summary>
        /// <returns>Status of operation</returns>
        internal static bool InitializeDataBaseSettings()
        {
            bool isDbConfigured = false;
            // The wizard only opens when the check itself succeeded. If the service cannot be
            // reached, the error is shown and false is returned without offering the wizard.
            if (TryExecute(() =>
            {
                isDbConfigured = CheckIsDbConfigured();
            }))
            {
                if (!isDbConfigured)
                {
                    // If the wizard fails, its exception is reported, and isDbConfigured stays
                    // false.
                    TryExecute(() =>
                        {
                            isDbConfigured = OpenDbWizard();
                        });
                }
            }

            return isDbConfigured;
        }

        /// <summary>
        /// Gets server settings and starts monitoring for passing it to all application levels
        /// </summary>
        /// <returns>Status of operation</returns>
        internal static bool InitializeConfiguration()
        {
            return TryExecute(
                () =>
                    {
                        LongOperation.Process(
                            LocalConfiguration.InitializeClients,
                            new SplashWindow());

                        // Monitoring starts only after the clients have been initialized, and only
                        // if that initialization did not throw.
                        LocalConfiguration.StartMonitoring();
                    });
        }

        /// <summary>
        /// Runs the action and reports any exception to the user. It returns true only when the
        /// action completes without throwing.
        /// </summary>
        internal static bool TryExecute(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception exc)
            {
                HandleCommonException(exc);
            }

            return false;
        }

        #endregion

        #region Private Methods

        private static bool CheckIsDbConfigured()
        {
            using (QcServiceConfigurationClient configurationClient = UIClientFactory.CreateQcServiceConfigurationClient())
            {
                // Both the configuration database and the execution database must be set. If
                // either one is missing, the wizard is opened.
                if ((configurationClient.GetCurrentConfigurationDb() == null) ||
                    (configurationClient.GetCurrentExecutionDb() == null))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
