using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    public partial class DefaultConnectorUI
    {
        /// <summary>
        /// Tries to connect with the parameters the page holds and tells the user the outcome.
        /// </summary>
        public static readonly RoutedCommand TestConnectionCommand = new RoutedCommand("TestConnection", typeof(DefaultConnectorUI));

        static DefaultConnectorUI()
        {
            CommandManager.RegisterClassCommandBinding(typeof(DefaultConnectorUI), new CommandBinding(TestConnectionCommand,
                (s, e) => ((DefaultConnectorUI)s).TestConnection(),
                (s, e) => e.CanExecute = ((DefaultConnectorUI)s).TestConnectionCommand_CanExecuted()));
        }

        private void TestConnection()
        {
            if (TestConnect(ConnectorProxy, ConnectionParameters, false))
            {
                ConnectorProxy.Disconnect();
                QCMessageBox.Show("The connection succeeded with the specified settings.", "Test Connection", InformationWindowType.Information);
            }
        }
    }
}
