/*
 * Wizard step for a password sync rule that keeps its PwdSyncRuleData in step with DataContext.
 * Validate needs a target object type and a target connection, then hands off to the rule's
 * mapping-pair check. The Advanced button opens a settings dialog over the same data object.
 */
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
namespace Torritix.QuickConnect.UI.Tabs.PasswordSyncTab
{
    using System.Windows.Controls;
    using Torritix.QuickConnect.UI.BasicControls;
    using Torritix.QuickConnect.UI.ConfigurationManagers;
    
    /// <summary>
    /// Interaction logic for PasswordSyncRule_Add2.xaml
    /// </summary>
    public partial class PasswordSyncRule_Add2
    {
        private Torritix.QuickConnect.UI.DataContexts.PwdSyncRuleData _data;

        public PasswordSyncRule_Add2()
        {
            this.InitializeComponent();
            DataContextChanged += PasswordSyncRule_Add2_DataContextChanged;
        }

        void PasswordSyncRule_Add2_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Validate reads _data without a check, so DataContext must hold PwdSyncRuleData
            // first.
            this._data = DataContext as Torritix.QuickConnect.UI.DataContexts.PwdSyncRuleData;
        }

        public override bool Validate()
        {
            bool result = true;

            // An empty TargetObjectType or a Guid.Empty connection fails. The warning is shown and
            // the mapping-pair check is skipped.
            if (string.IsNullOrEmpty(_data.PasswordSyncRule.TargetObjectType) || _data.PasswordSyncRule.TargetConnectionId == System.Guid.Empty)
            {
                result = false;
            }

            if (!result)
            {
                ConfigurationValidator.ShowUnfilledWarning();
                return result;
            }
            return _data.ValidatePwdSyncRuleMappingPair();
        }

        private void btnAdvanced_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MultiTabEditPage multiTabDialogPage = new MultiTabEditPage { PageTitle = "Password Sync Settings", ShowDescription = false };

            // The view model is built on this step's _data, so the dialog works with the same
            // rule.
            var vm = new PasswordSyncOptionsDialogViewModel(_data);
            UnifiedConnectorModel.UI.CommonDialog.ShowDialog(multiTabDialogPage, vm);
        }
    }
}
