/*
 * A dialog page that edits one rule entry, either an attribute or a text entry. LoadDataPages
 * picks a single page view model to match the entry's type. The PagesViewModels setter then copies
 * the dialog's schema, rule entry and icon into that page, and the selected page loads the data.
 * Validate has the selected page save its input, checks the field that the entry type requires,
 * and only then copies the page's entry back into RuleEntry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
  public partial class PVGDialog : DialogPage
  {
    public static DependencyProperty ObjectSchemaProperty = DependencyProperty.Register("ObjectSchema", typeof(AttributeSchemaCollection), typeof(PVGDialog));
    public AttributeSchemaCollection ObjectSchema
    {
      get { return (AttributeSchemaCollection)GetValue(ObjectSchemaProperty); }
      set
      {
        SetValue(ObjectSchemaProperty, value);
      }
    }

    private List<PVGPageViewModel> _pagesViewModels;
    public List<PVGPageViewModel> PagesViewModels
    {
      get { return _pagesViewModels; }
      set
      {
        this._pagesViewModels = value;
        // The values are copied once, at the moment of assignment. ObjectSchema, RuleEntry and
        // ConnectorIcon should therefore be set before the list is assigned, because later changes
        // to them don't reach the pages.
        foreach (PVGPageViewModel p in value)
        {
          p.ContentPage.ObjectSchema = ObjectSchema;
          p.ContentPage.RuleEntry = RuleEntry;
          p.ContentPage.ConnectorIcon = ConnectorIcon;
        }

        Notify("PagesViewModels");
      }
    }

    private RuleEntry _ruleEntry;
    public RuleEntry RuleEntry
    {
      get { return _ruleEntry; }
      set
      {
        _ruleEntry = value;

        Notify("RuleEntry");
      }
    }

    private ImageSource _connectorIcon;
    public ImageSource ConnectorIcon
    {
      get { return _connectorIcon; }
      set
      {
        _connectorIcon = value;

        Notify("ConnectorIcon");
      }
    }

    public PVGDialog()
    {
      InitializeComponent();
    }

    public override bool Validate()
    {
      // If nothing is selected, the checks are skipped and the dialog passes with RuleEntry
      // unchanged.
      PVGPageViewModel pvgpvm = listOptions.SelectedItem as PVGPageViewModel;
      if (pvgpvm != null)
      {
        PVG_Page page = pvgpvm.ContentPage;
        // Saving comes first so that the checks below read the values just entered rather than the
        // entry that was loaded.
        page.SaveData();

        // Entry types other than attribute and text pass without any check.
        switch (page.RuleEntry.Type)
        {
          case RuleEntryType.Attribute:
            if (string.IsNullOrEmpty(page.RuleEntry.AsAttributeRuleEntry.AttributeName))
            {
              QCMessageBox.Show("Please, select attribute", "PVG configuration error");
              return false;
            }
            break;
          case RuleEntryType.Text:
            if (string.IsNullOrEmpty(page.RuleEntry.AsTextRuleEntry.Value))
            {
              QCMessageBox.Show("Text value cannot be empty", "PVG configuration error");
              return false;
            }
            break;
        }

        // Only an entry that passed its check is copied back, so a failed check leaves the
        // dialog's RuleEntry as it was.
        RuleEntry = page.RuleEntry;
      }

      return true;
    }

    public void LoadDataPages(RuleEntry data)
    {
      switch (data.Type)
      {
        case RuleEntryType.Attribute:
          PagesViewModels = new List<PVGPageViewModel> { new PVGPropertyPageViewModel() };
          break;
        case RuleEntryType.Text:
          PagesViewModels = new List<PVGPageViewModel> { new PVGConstantPageViewModel() };
          break;
        default:
          // Any other entry type is rejected here, before PagesViewModels is replaced.
          throw new System.ArgumentOutOfRangeException();
      }

      if (PagesViewModels.Count > 0)
      {
        // The data goes to whichever page the list currently has selected, not directly to the
        // newly created view model.
        PVGPageViewModel pvgpvm = listOptions.SelectedItem as PVGPageViewModel;
        pvgpvm.ContentPage.LoadData(data);
      }
    }
  }
}
