/*
 * Wizard page for the source half of a mapping pair: its validation reports whether the
 * MappingPairData bound as DataContext has a source object type and a source connection chosen,
 * and warns the user when it does not.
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
    /// Interaction logic for AddMapping_Page1.xaml
    /// </summary>
    public partial class AddMapping_Page1 : WizardPage
    {
        #region Constructors and Destructors

        public AddMapping_Page1()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Returns true only when all three source fields are set, reading them from the page's
        /// DataContext as MappingPairData.
        /// </summary>
        public override bool Validate()
        {
            bool isValid = true;
            MappingPairData data = this.DataContext as MappingPairData;
                        
            // The || chain short-circuits, so SourceConnectionData is checked for null before its
            // Connection is read.
            if (string.IsNullOrEmpty(data.SourceObjectType) ||
                data.SourceConnectionData == null || data.SourceConnectionData.Connection == null)
            {
                isValid = false;
            }

            if (!isValid)
            {
                // The warning is shown once per failed call, however many fields are missing.
                ConfigurationValidator.ShowUnfilledWarning();                
            }

            return isValid;
        }

        #endregion
    }
}
