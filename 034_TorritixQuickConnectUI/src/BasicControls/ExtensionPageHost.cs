using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.BasicControls
{
    /// <summary>
    /// Shows an extension's settings page as a dialog page; the page's own check decides
    /// whether the dialog may close.
    /// </summary>
    public class ExtensionPageHost : SimpleDialogPage
    {
        private readonly QcExtensionPage _page;

        public ExtensionPageHost(QcExtensionPage page)
        {
            _page = page;
            PageTitle = page.EditPageTitle;
            Content = page;
        }

        public override bool Validate()
        {
            return _page.Validate();
        }
    }
}
