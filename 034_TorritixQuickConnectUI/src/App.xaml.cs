/*
 * Starts the WPF application: on Startup it routes unhandled dispatcher exceptions to a common
 * handler and runs application initialization. Only if that returns true does it build the main
 * window, with its view model as data context and as the Closing handler. A false result or any
 * exception ends in an explicit Shutdown.
 */
using System;
using System.Windows;

using NLog;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public App()
        {
            Startup += App_Startup;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            Current.DispatcherUnhandledException += ApplicationManager.HandleCommonException;
            // With OnExplicitShutdown the process keeps running until Shutdown is called, so the
            // failure path below must call it itself.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            bool init = false;
            try
            {
                init = ApplicationManager.InitializeApplication();
                if (init)
                {
                    MainWindowViewModel mainViewModel = new MainWindowViewModel();

                    MainWindow wnd = new MainWindow()
                    {
                        DataContext = mainViewModel
                    };
                    wnd.Closing += mainViewModel.OnApplicationClose;

                    Current.MainWindow = wnd;
                    wnd.Show();
                }
            }
            catch (Exception except)
            {
                ApplicationManager.HandleCommonException(except);
                init = false;
            }

            if (!init)
            {
                this.Shutdown();
            }
        }
    }
}
