/*
 * Edits an attribute rule entry: which attribute, whether the whole value or only a substring is
 * used, optional right padding, trimming and case change. Substring positions are zero-based but
 * shown one-based, 50 of them, with the last one labelled "last". Choosing a start position
 * rebuilds the end list so it begins at that start, and choosing an end rebuilds the start list so
 * it stops at that end. LoadData fills the controls from a rule entry and SaveData writes them
 * back. The final end entry is stored as -1, and loading maps -1 back to that entry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;


namespace Torritix.QuickConnect.UI
{
    public partial class PVG_PropertyPage : PVG_Page
    {
        /// <summary>
        /// Dependency properties, so assigning a new dictionary raises WPF property-change
        /// notification for anything bound to it.
        /// </summary>
        public static readonly DependencyProperty AttributeStringIndexesPropertyLow =
            DependencyProperty.Register("AttributeStringIndexesLow", typeof(Dictionary<string, int>), typeof(PVG_PropertyPage));
        public Dictionary<string, int> AttributeStringIndexesLow
        {
            get { return (Dictionary<string, int>)GetValue(AttributeStringIndexesPropertyLow); }
            set { SetValue(AttributeStringIndexesPropertyLow, value); }
        }
        public static readonly DependencyProperty AttributeStringIndexesPropertyHigh =
            DependencyProperty.Register("AttributeStringIndexesHigh", typeof(Dictionary<string, int>), typeof(PVG_PropertyPage));
        public Dictionary<string, int> AttributeStringIndexesHigh
        {
            get { return (Dictionary<string, int>)GetValue(AttributeStringIndexesPropertyHigh); }
            set { SetValue(AttributeStringIndexesPropertyHigh, value); }
        }

        /// <summary>
        /// Number of selectable positions; index 49 is the "last" entry.
        /// </summary>
        private const int ATTRIBUTE_MAX_LENGTH = 50;

        public PVG_PropertyPage()
        {
            this.InitializeComponent();
            InitializeAttributeStringIndexes();
        }

        private void InitializeAttributeStringIndexes()
        {
            AttributeStringIndexesLow = GetIndexes(comboFrom, 0, true);
            AttributeStringIndexesHigh = GetIndexes(comboTo, 0, true);

            comboFrom.SelectedIndex = 0;
            // Start defaults to the first position and end to the last entry ("last"), so the
            // initial selection covers the whole value.
            comboTo.SelectedIndex = AttributeStringIndexesHigh.Count - 1;
        }

        /// <summary>
        /// With isUpperLimit, returns positions limit..49; otherwise 0..limit. Keys are one-based
        /// labels, except index 49, which is labelled "last". For example, limit 5 upper gives
        /// "6".."49","last"; limit 5 lower gives "1".."6".
        /// </summary>
        private Dictionary<string, int> GetIndexes(ComboBox comboSrc, int limit, bool isUpperLimit)
        {
            var res = new Dictionary<string, int>();
            int start = isUpperLimit ? limit : 0;
            int end = isUpperLimit ? ATTRIBUTE_MAX_LENGTH : limit + 1;

            for (int i = start; i < end; i++)
            {
                res.Add((i < ATTRIBUTE_MAX_LENGTH - 1) ? (i + 1).ToString() : "last", i);
            }

            return res;
        }

        private void comboAttributeStringIndexes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The fallbacks 0 and 49 are the full range, used when a combo has no selection yet.
            var combFromValue = (comboFrom.SelectedValue != null) ? (((KeyValuePair<string, int>)comboFrom.SelectedValue).Value) : 0;
            var combToValue = (comboTo.SelectedValue != null) ? (((KeyValuePair<string, int>)comboTo.SelectedValue).Value) : ATTRIBUTE_MAX_LENGTH - 1;

            // Start and end may be equal, because each bound is inclusive in the list built for
            // the other combo.
            if (sender == comboFrom)
            {
                AttributeStringIndexesHigh = GetIndexes(comboTo, combFromValue, true);
            }
            else if (sender == comboTo)
            {
                AttributeStringIndexesLow = GetIndexes(comboFrom, combToValue, false);
            }
        }

        public override void SaveData()
        {
            var entry = RuleEntry.AsAttributeRuleEntry;

            // A null IsChecked does not equal false, so an indeterminate button counts as not
            // cutting.
            entry.CutAttributeValue = btnAll.IsChecked == false;

            AttributeSchemaDefinition attributeDef = txtAttribute.Tag as AttributeSchemaDefinition;
            // The schema definition kept in Tag supplies the real name; free text is used only
            // when no definition was attached.
            entry.AttributeName = (attributeDef != null) ? attributeDef.Name : txtAttribute.Text;

            if (entry.CutAttributeValue)
            {
                entry.FromPosition = ((KeyValuePair<string, int>)comboFrom.SelectedValue).Value;
                // Choosing the last end entry saves -1 instead of 49, which SelectComboItemByValue
                // turns back into the last item.
                if (comboTo.SelectedIndex == comboTo.Items.Count - 1)
                {
                    entry.ToPosition = -1;
                }
                else
                {
                    entry.ToPosition = ((KeyValuePair<string, int>)comboTo.SelectedValue).Value;
                }

                // Padding is enabled only when a fill text exists, and only its first character is
                // kept.
                if (chkFill.IsChecked.GetValueOrDefault(false) && !string.IsNullOrEmpty(txtFillingCharacter.Text))
                {
                    entry.PadRight = true;
                    entry.PaddingChar = txtFillingCharacter.Text[0];
                }
                else
                {
                    entry.PadRight = false;
                }
            }

            entry.TrimAttributeValue = chkTrim.IsChecked.Value;
            entry.ChangeCapitalization = chkCaseChange.IsChecked.Value;
            entry.ChangeCapitalizationTo = (ServiceModel.Case)comboCase.SelectedItem;
        }

        public override void LoadData(ServiceModel.RuleEntry data)
        {
            base.LoadData(data);
            var entry = data.AsAttributeRuleEntry;

            // The two buttons are set as opposites so exactly one mode shows as selected.
            btnAll.IsChecked = !entry.CutAttributeValue;
            btnSubstring.IsChecked = !btnAll.IsChecked;

            AttributeSchemaDefinition objectAttribute = null;
            // If the name is not in the schema, objectAttribute stays null and the text is built
            // from the name alone.
            ObjectSchema.TryGetValue(entry.AttributeName, out objectAttribute);

            this.txtAttribute.Text = UI.UICommon.SchemaRepresentationHelper.GetAttributeRepresentation(entry.AttributeName, objectAttribute);
            this.txtAttribute.Tag = objectAttribute;

            if (entry.CutAttributeValue)
            {
                // The start is set before the end. If that start change narrows the end list
                // through the selection handler, the saved end is then looked up in the narrowed
                // list.
                SelectComboItemByValue(comboFrom, entry.FromPosition);
                SelectComboItemByValue(comboTo, entry.ToPosition);

                chkFill.IsChecked = entry.PadRight;
                if (entry.PadRight)
                {
                    txtFillingCharacter.Text = entry.PaddingChar.ToString();
                }
            }

            chkCaseChange.IsChecked = entry.ChangeCapitalization;
            if (entry.ChangeCapitalization)
            {
                comboCase.SelectedValue = entry.ChangeCapitalizationTo;
            }

            chkTrim.IsChecked = entry.TrimAttributeValue;
        }

        /// <summary>
        /// -1 selects the last item. Any other value selects the first item with that index, and
        /// the selection stays unchanged if none matches.
        /// </summary>
        private void SelectComboItemByValue(ComboBox combo, int valueToSelect)
        {
            if (valueToSelect != -1)
            {
                foreach (KeyValuePair<string, int> item in combo.Items)
                {
                    if (item.Value == valueToSelect)
                    {
                        combo.SelectedItem = item;
                        break;
                    }
                }
            }
            else
            {
                combo.SelectedIndex = combo.Items.Count - 1;
            }
        }

        private void btnSelectAttribute_Click(object sender, RoutedEventArgs e)
        {
            AttributesSelectionDialogViewModel viewModel = new AttributesSelectionDialogViewModel(ObjectSchema);
            var attributeSelectionWindow = new AttributesSelectionDialog() { PageIcon = this.ConnectorIcon };
            bool? result = CommonDialog.ShowDialog(attributeSelectionWindow, viewModel);

            // The attribute is replaced only when the dialog returns true; false or null leaves it
            // as it was.
            if (result.GetValueOrDefault(false) && result.HasValue)
            {
                txtAttribute.Text = UI.UICommon.SchemaRepresentationHelper.GetAttributeRepresentation(viewModel.SelectedAttribute.Name, viewModel.SelectedAttribute);
                // Tag keeps the chosen definition so SaveData stores its Name rather than the
                // displayed text.
                this.txtAttribute.Tag = viewModel.SelectedAttribute;
            }
        }
    }
}
