/*
 * Starts the configuration import wizard at application start. It registers a handler for
 * unhandled dispatcher exceptions and switches to explicit shutdown. It then builds the wizard's
 * shared view model and, if initialization accepts it, shows the first page in the wizard dialog.
 * Exceptions during this go to the same common handler, and the local configuration is closed on
 * exit.
 */
using System.Windows;
using NLog;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages;
using System.Windows.Threading;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.QuickConnectMigration
{
    public partial class App : System.Windows.Application
    {
        public App()
        {
            this.Startup += new System.Windows.StartupEventHandler(App_Startup);
            this.Exit += (s, e) => LocalConfiguration.Close();
        }

        private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // Registered first, so exceptions raised on the dispatcher while the wizard runs reach
            // the same handler that the catch block below uses.
            Application.Current.DispatcherUnhandledException += ApplicationManager.HandleCommonException;
            // With OnExplicitShutdown, closing a window does not end the process; only an explicit
            // Shutdown() call does.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown; //To work around a bug in Window.ShowDialog() http://stackoverflow.com/a/1118468
            bool noIssuesOccured = false;
            try
            {
                MigrationWizardViewModel content = new MigrationWizardViewModel();
                // The wizard opens only when initialization returns true. The same view model
                // instance becomes the first page's DataContext, so the following pages reach its
                // MigrationContext through it.
                if (ApplicationManager.InitializeApplication(content))
                {
                    var migrationProcessPage = new PageLast_MigrationProcess();
                    migrationProcessPage.DataContext = new PageLast_MigrationProcessViewModel(content.MigrationContext, migrationProcessPage.Dispatcher);

                    NavigationWizard.ShowWizardDialog(new Page1() { DataContext = content }, null, "Configuration Import Wizard");
                }
            }
            catch (System.Exception ex)
            {
                ApplicationManager.HandleCommonException(ex);
                noIssuesOccured = false;
            }
            if (!noIssuesOccured)
            {
                Shutdown();
            }
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
    }
}
