/*
 * A page for a constant text rule entry. LoadData shows the entry's text in a text box, and
 * SaveData replaces RuleEntry with a new text entry holding that box's text.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.UI
{
  public partial class PVG_ConstantPage
  {
    public PVG_ConstantPage()
    {
      InitializeComponent();
    }

    public override void SaveData()
    {
      RuleEntry = RuleEntryFactory.CreateTextRuleEntry();
      RuleEntry.AsTextRuleEntry.Value = txtValue.Text;
    }

    public override void LoadData(RuleEntry data)
    {
      base.LoadData(data);
      txtValue.Text = data.AsTextRuleEntry.Value;
    }
  }
}
