/*
 * Code-behind for the mapping pair navigation page; it loads its XAML layout and declares an NLog
 * logger for the class.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab
{
    /// <summary>
    /// Interaction logic for MappingPairPage.xaml
    /// </summary>
    public partial class MappingPairPage : NavigationPage
    {
        /// <summary>
        /// Static, so one logger, named after this class, serves every page instance.
        /// </summary>
        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public MappingPairPage()
        {
            InitializeComponent();
        }
    }
}
