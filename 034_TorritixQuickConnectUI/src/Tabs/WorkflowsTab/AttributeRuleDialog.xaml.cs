using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for AttributeRuleDialog.xaml
    /// </summary>
    public partial class AttributeRuleDialog : DialogPage
    {
        public AttributeRuleDialog()
        {
            InitializeComponent();
            
            // _vm is null until a data context of type AttributeRuleDialogViewModel is set.
            this.DataContextChanged += (s, e) => { _vm = DataContext as AttributeRuleDialogViewModel; };
        }

        /// <summary>
        /// Validates the user input.
        /// </summary>
        /// <returns>true, if the data contained in this dialog is valid.</returns>
        public override bool Validate()
        {
            // All validation, including any messages to the user, is left to the view model.
            return _vm.Validate();
        }

        private AttributeRuleDialogViewModel _vm;
    }
}
