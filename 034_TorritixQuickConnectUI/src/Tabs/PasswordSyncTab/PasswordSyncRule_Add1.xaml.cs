using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.PasswordSyncTab
{
    /// <summary>
    /// First page of a new password sync rule: the connection and object type passwords come from.
    /// </summary>
    public partial class PasswordSyncRule_Add1 : WizardPage
    {
        public PasswordSyncRule_Add1()
        {
            InitializeComponent();
        }

        public override bool Validate()
        {
            var data = DataContext as PwdSyncRuleData;
            if (data == null || string.IsNullOrEmpty(data.PasswordSyncRule.SourceObjectType) || data.PasswordSyncRule.SourceConnectionId == System.Guid.Empty)
            {
                ConfigurationValidator.ShowUnfilledWarning();
                return false;
            }

            return true;
        }
    }
}
