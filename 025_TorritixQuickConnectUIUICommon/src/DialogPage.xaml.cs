using Torritix.QuickConnect.UnifiedConnectorModel.UI;
namespace Torritix.QuickConnect.UI.UICommon
{
    /// <summary>
    /// Use a user control instead of custom wizard page if we don't need to leverage the functions provided by IWizardPage
    /// Such as HeaderOne/Two/ContentPage
    /// </summary>
    public partial class DialogPage : SimpleDialogPage
    {
        /// <summary>
        /// Initializes a new instance of the DialogPage class.
        /// </summary>
        public DialogPage()
        {
        }
    }
}
