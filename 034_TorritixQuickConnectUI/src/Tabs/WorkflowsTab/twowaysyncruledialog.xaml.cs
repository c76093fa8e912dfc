/*
 * Dialog page whose code-behind caches its TwoWaySyncRuleDialogViewModel from DataContext and
 * delegates validation to it.
 */
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for TwoWaySyncRuleDialog.xaml
    /// </summary>
    public partial class TwoWaySyncRuleDialog : DialogPage
    {
        #region Constructors

        public TwoWaySyncRuleDialog()
        {
            this.InitializeComponent();
            // Recaches on every DataContext change; a context of another type sets _vm to null.
            this.DataContextChanged += (s, e) =>
            {
                _vm = this.DataContext as TwoWaySyncRuleDialogViewModel;
            };
        }

        #endregion

        #region Methods

        public override bool Validate()
        {
            // The result comes entirely from the view model, so DataContext must be assigned
            // before this runs.
            return _vm.Validate();
        }

        #endregion

        #region Data members

        private TwoWaySyncRuleDialogViewModel _vm;

        #endregion
    }
}
