/*
 * Defines a NavigationPage subclass whose only behavior is building its markup-declared content
 * when constructed.
 */
namespace Torritix.QuickConnect.UI.Tabs.FindUserTab
{
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    /// <summary>
    /// Interaction logic for FindUserTab.xaml
    /// </summary>
    public partial class FindUserTab : NavigationPage
    {
        #region Constructors and Destructors

        public FindUserTab()
        {
            // Builds the page's markup-defined elements before any of them can be used.
            this.InitializeComponent();
        }

        #endregion
    }
}
