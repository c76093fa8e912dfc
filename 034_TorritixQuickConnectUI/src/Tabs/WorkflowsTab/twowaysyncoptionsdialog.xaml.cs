/*
 * Dialog page whose code-behind only keeps a typed reference to its
 * TwoWaySyncOptionsDialogViewModel and hands validation to it.
 */
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for TwoWaySyncOptionsDialog.xaml
    /// </summary>
    public partial class TwoWaySyncOptionsDialog : DialogPage
    {
        #region Constructors

        public TwoWaySyncOptionsDialog()
        {
            this.InitializeComponent();
            // Each DataContext change recaches the view model; a context of any other type leaves
            // _vm null.
            this.DataContextChanged += (s, e) =>
                {
                    _vm = this.DataContext as TwoWaySyncOptionsDialogViewModel;
                };
         }

        #endregion

        #region Data members

        private TwoWaySyncOptionsDialogViewModel _vm;

        #endregion

        #region Methods

        public override bool Validate()
        {
            // Validation belongs entirely to the view model, so DataContext must be set before
            // Validate is called.
            return _vm.Validate();
        }

        #endregion

    }
}
