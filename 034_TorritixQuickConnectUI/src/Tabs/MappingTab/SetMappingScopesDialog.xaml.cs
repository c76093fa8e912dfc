using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab
{
    /// <summary>
    /// Dialog that sets the containers and conditions limiting one side of a mapping rule; its
    /// data is a SetMappingScopesDialogViewModel. The caller reads the two controls afterwards.
    /// </summary>
    public partial class SetMappingScopesDialog : DialogPage
    {
        public SetMappingScopesDialog()
        {
            InitializeComponent();
        }
    }
}
