/*
 * Dialog page code-behind; its constructor only builds the element tree declared in the matching
 * markup.
 */
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI;
namespace Torritix.QuickConnect.UI
{
    public partial class AboutDialog : DialogPage
    {
        public AboutDialog()
        {
            InitializeComponent();
            return;
        }
    }
}
