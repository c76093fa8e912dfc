/*
 * Wizard page that mirrors the source page for the target side, checking that the bound
 * MappingPairData has a target object type and a target connection, and raising the shared
 * unfilled-fields warning otherwise.
 */
namespace Torritix.QuickConnect.UI
{
    using System.Windows;
    using System.Windows.Controls;

    using Torritix.QuickConnect.UI.ConfigurationManagers;
    using Torritix.QuickConnect.UI.DataContexts;
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Interaction logic for AddMapping_Page2.xaml
    /// </summary>
    public partial class AddMapping_Page2 : WizardPage
    {
        #region Constructors and Destructors

        public AddMapping_Page2()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An empty or null TargetObjectType, a null TargetConnectionData, or a null Connection
        /// inside it each make the result false.
        /// </summary>
        public override bool Validate()
        {
            bool isValid = true;
            MappingPairData data = this.DataContext as MappingPairData;

            if (string.IsNullOrEmpty(data.TargetObjectType) ||
                data.TargetConnectionData == null || data.TargetConnectionData.Connection == null)
            {
                isValid = false;
            }

            if (!isValid)
            {
                // This is the same warning the source page shows.
                ConfigurationValidator.ShowUnfilledWarning();
            }

            return isValid;
        }

        #endregion
    }
}
