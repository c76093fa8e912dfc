using System.Collections.Generic;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.BasicControls.ViewModels
{
    /// <summary>
    /// View model of a page made of titled tabs. Tabs show in the order they are added.
    /// </summary>
    public class MultiTabEditPageViewModel : ViewModelBase
    {
        private readonly Dictionary<string, SimpleDialogPage> _tabPages = new Dictionary<string, SimpleDialogPage>();
        private SimpleDialogPage _selectedTabPage;

        public Dictionary<string, SimpleDialogPage> TabPages
        {
            get { return _tabPages; }
        }

        public SimpleDialogPage SelectedTabPage
        {
            get { return _selectedTabPage; }
            set
            {
                _selectedTabPage = value;
                Notify("SelectedTabPage");
            }
        }
    }
}
