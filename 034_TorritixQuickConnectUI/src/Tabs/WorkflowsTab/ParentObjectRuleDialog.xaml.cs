/*
 * Dialog page for a parent-object rule whose Validate is delegated to the
 * ParentObjectRuleDialogViewModel taken from its DataContext, re-read on every DataContext change.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    using System.Windows;
    using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
    using Torritix.QuickConnect.UI.UICommon;

    public partial class ParentObjectRuleDialog : DialogPage
    {
        private ParentObjectRuleDialogViewModel _vm;

        public ParentObjectRuleDialog()
        {
            InitializeComponent();
            DataContextChanged += (s,e)  =>  { _vm = DataContext as ParentObjectRuleDialogViewModel; };
        }        

        public override bool Validate()
        {
            return _vm.Validate();            
        }
    }
}
