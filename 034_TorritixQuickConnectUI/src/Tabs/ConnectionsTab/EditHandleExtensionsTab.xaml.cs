/*
 * Code-behind for a control that, once loaded, builds the extension-handler list view model around
 * the handlers of the connection in its data context and publishes that view model through VM.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.ServiceModel;
using System.Windows.Markup;
using System.Data.SqlClient;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.AddConnectionExtensionWizard;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Interaction logic for EditHandleExtensionsTab.xaml
    /// </summary>
    public partial class EditHandleExtensionsTab : AdvancedUserControl
    {
        public EditHandleExtensionsTabViewModel VM
        {
            get { return _vm; }
            set 
            { 
                _vm = value; 
                // Notify is called with the property name so bindings to VM can re-read the
                // replacement view model.
                Notify("VM");
            }
        }

        private EditHandleExtensionsTabViewModel _vm;
        public EditHandleExtensionsTab()
        {
            InitializeComponent();
            Loaded += EditHandleExtensionsTab_Loaded;
        }

        private void EditHandleExtensionsTab_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other data context leaves VM unchanged. WPF can raise Loaded again when the
            // control is re-attached, and each time a new view model wraps the same handler
            // collection.
            var connectionData = DataContext as CommonConnectionData;
            if (connectionData != null)
            {
                VM = new EditHandleExtensionsTabViewModel(connectionData.Connection.ExtensionHandlers);
            }
        }
    }
}
