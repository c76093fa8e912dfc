/*
 * A dialog page for a mapping rule condition. It hands validation to the view model found in its
 * DataContext, so the dialog's result is whatever that view model's Validate returns.
 */
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab
{
  public partial class MappingRuleConditionDialog : DialogPage
  {
    public MappingRuleConditionDialog()
    {
      InitializeComponent();
    }

    public override bool Validate()
    {
      MappingRuleConditionDialogViewModel viewModel = DataContext as MappingRuleConditionDialogViewModel;
      return viewModel.Validate();
    }
  }
}
