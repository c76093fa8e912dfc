using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.ViewModels
{
    /// <summary>
    /// Dialog for one filter condition; its FilterConfigurationViewModel checks the input.
    /// </summary>
    public partial class FilterConfiguration : DialogPage
    {
        public FilterConfiguration()
        {
            InitializeComponent();
        }

        public override bool Validate()
        {
            var model = DataContext as FilterConfigurationViewModel;
            return model != null && model.Validate();
        }
    }
}
