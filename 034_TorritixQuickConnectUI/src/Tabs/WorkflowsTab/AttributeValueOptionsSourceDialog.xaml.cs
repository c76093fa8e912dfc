/*
 * Edits how an AttributeValueRule reshapes a source attribute value: keep the whole value or cut a
 * character range, pad it, trim it, change its case and, for a multi-valued source, pick which
 * values to use. The constructor builds the option dictionaries behind the combo boxes. LoadData
 * copies the rule held in Rule into the controls, and Validate writes the controls back into that
 * same object through SaveData. Both skip the rule when Rule is null. Whenever either the From or
 * the To selection changes, the other list is rebuilt so the start cannot pass the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.ServiceModel;
using System.Windows;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for AttributeValueOptionsSourceDialog.xaml
    /// </summary>
    public partial class AttributeValueOptionsSourceDialog : DialogPage
    {
        /// <summary>
        /// max lenght of the attribute value
        /// </summary>
        const int ATTRIBUTE_MAX_LENGTH = 50;
        /// <summary>
        /// Each dictionary maps a display label to a zero-based character position; the Low one
        /// feeds the From box and the High one the To box.
        /// </summary>
        public static readonly DependencyProperty AttributeStringIndexesPropertyLow =
    DependencyProperty.Register("AttributeStringIndexesLow", typeof(Dictionary<string, int>), typeof(AttributeValueOptionsSourceDialog));
        public static readonly DependencyProperty AttributeStringIndexesPropertyHigh =
    DependencyProperty.Register("AttributeStringIndexesHigh", typeof(Dictionary<string, int>), typeof(AttributeValueOptionsSourceDialog));
        public static readonly DependencyProperty UseMVAttributeValuesProperty =
    DependencyProperty.Register("SourceUseMVAttributeValues", typeof(Dictionary<string, UseMVAttributeValues>), typeof(AttributeValueOptionsSourceDialog));
        public static readonly DependencyProperty CaseProperty =
    DependencyProperty.Register("CaseOfValue", typeof(Dictionary<string, Case>), typeof(AttributeValueOptionsSourceDialog));

        /// <summary>
        /// Edited in place: SaveData writes straight into this object, so the caller sees the
        /// changes without a copy.
        /// </summary>
        public AttributeValueRule Rule { get; set; }

        public QcAttributeOperation OperationType { get; set; }

        /// <summary>
        /// When false, SaveData leaves the rule's UseMVAttributeValues unchanged.
        /// </summary>
        public bool IsSourceMultiValueAttribute { get; set; }

        public Dictionary<string, int> AttributeStringIndexesLow
        {
            get { return (Dictionary<string, int>)GetValue(AttributeStringIndexesPropertyLow); }
            set { SetValue(AttributeStringIndexesPropertyLow, value); }
        }

        public Dictionary<string, int> AttributeStringIndexesHigh
        {
            get { return (Dictionary<string, int>)GetValue(AttributeStringIndexesPropertyHigh); }
            set { SetValue(AttributeStringIndexesPropertyHigh, value); }
        }

        public Dictionary<string, UseMVAttributeValues> SourceSelectValue
        {
            get { return (Dictionary<string, UseMVAttributeValues>)GetValue(UseMVAttributeValuesProperty); }
            set { SetValue(UseMVAttributeValuesProperty, value); }
        }

        public Dictionary<string, Case> CaseOfValue
        {
            get { return (Dictionary<string, Case>)GetValue(CaseProperty); }
            set { SetValue(CaseProperty, value); }
        }

        public AttributeValueOptionsSourceDialog()
            : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets selections on comboFrom and comboTo,
            // which must exist by then.
            InitializeAttributeStringIndexes();
        }

        /// <summary>
        /// Never rejects input; it only copies the control state into Rule and returns true.
        /// </summary>
        public override bool Validate()
        {
            SaveData();

            return true;
        }

        /// <summary>
        /// Initializes the attribute string indexes.
        /// </summary>
        private void InitializeAttributeStringIndexes()
        {
            // The From list starts with only position 0 ("1"), and the To list starts with all
            // positions 0..49, so the initial range is the full value.
            this.AttributeStringIndexesLow = GetIndexes(this.comboFrom, 0, false);
            this.AttributeStringIndexesHigh = GetIndexes(this.comboTo, 0, true);
            this.comboFrom.SelectedIndex = 0;
            //the lastitem in the to box must be the last: last
            this.comboTo.SelectedIndex = this.AttributeStringIndexesHigh.Count - 1;
            this.SourceSelectValue = new Dictionary<string, UseMVAttributeValues>()
            {
                { "All attribute values", UseMVAttributeValues.AllValues },
                { "Only first attribute value", UseMVAttributeValues.FirstValue },
                { "Only last attribute value", UseMVAttributeValues.LastValue }
            };

            this.CaseOfValue = new Dictionary<string, Case>()
            {
                { "lowercase", Case.Lowercase },
                { "UPPERCASE", Case.Uppercase }
            };
        }

        /// <summary>
        /// Builds labels from zero-based positions, shown one-based. With isUpperLimit the range is
        /// limit..49; otherwise it is 0..limit. For example, limit 5 gives {"1":0 … "6":5} for
        /// From, and {"6":5 … "49":48, "last":49} for To.
        /// </summary>
        private Dictionary<string, int> GetIndexes(ComboBox comboSrc, int limit, bool isUpperLimit)
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            int lower = isUpperLimit ? limit : 0;
            int upper = isUpperLimit ? AttributeValueOptionsSourceDialog.ATTRIBUTE_MAX_LENGTH : limit + 1;
            for (int i = lower; i < upper; i++)
            {
                // Position 49 is labelled "last" instead of "50", because selecting it means "up
                // to the end of the value".
                dict.Add(i < 49 ? (i + 1).ToString() : "last", i);
            }
            return dict;
        }

        private void comboAttributeStringIndexes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection falls back to the widest bounds, 0 and 49, so a cleared box doesn't
            // narrow the other list.
            int lower = (this.comboFrom.SelectedValue == null) ? 0 : ((KeyValuePair<string, int>)(this.comboFrom.SelectedValue)).Value;
            int upper = (this.comboTo.SelectedValue == null) ? ATTRIBUTE_MAX_LENGTH - 1 : ((KeyValuePair<string, int>)this.comboTo.SelectedValue).Value;

            // Choosing From = 10 limits To to 10..49; choosing To = 20 limits From to 0..20. This
            // keeps From <= To.
            if (sender == this.comboFrom)
            {
                this.AttributeStringIndexesHigh = GetIndexes(this.comboTo, lower, true);
            }
            else if (sender == this.comboTo)
            {
                this.AttributeStringIndexesLow = GetIndexes(this.comboFrom, upper, false);
            }
        }

        /// <summary>
        /// Saves the dialog's data. Change AttributeValueRule.
        /// </summary>
        public void SaveData()
        {
            // set rule by selected items
            if (Rule != null)
            {
                // The lifted ! keeps null, and ?? turns null into false. So only an explicitly
                // unchecked "all" button means the value is cut.
                this.Rule.CutAttributeValue = !this.btnAll.IsChecked ?? false;

                if (this.Rule.CutAttributeValue)
                {
                    this.Rule.FromPosition = ((KeyValuePair<string, int>)this.comboFrom.SelectedValue).Value;
                    // The last To item stands for the end of the value and is stored as -1, which
                    // SelectComboItemByValue maps back to the last item on load.
                    if (comboTo.SelectedIndex == this.comboTo.Items.Count - 1)
                    {
                        this.Rule.ToPosition = -1;
                    }
                    else
                    {
                        this.Rule.ToPosition = ((KeyValuePair<string, int>)this.comboTo.SelectedValue).Value;
                    }

                    // Padding needs both the checkbox and a non-empty text; only the first
                    // character of the text is used.
                    if (chkFill.IsChecked == true && !string.IsNullOrEmpty(this.txtFillingCharacter.Text))
                    {
                        this.Rule.PadRight = true;
                        this.Rule.PaddingChar = this.txtFillingCharacter.Text[0];
                    }
                    else
                    {
                        this.Rule.PadRight = false;
                    }
                }
                else
                {
                    // Keeping the whole value is stored as the full range 0 to -1, with no
                    // padding, whatever the combo boxes show.
                    this.Rule.FromPosition = 0;
                    this.Rule.ToPosition = -1;
                    this.Rule.PadRight = false;
                }

                // .Value requires these checkboxes to hold true or false here rather than an
                // indeterminate state.
                this.Rule.TrimAttributeValue = chkTrim.IsChecked.Value;
                this.Rule.ChangeCapitalization = chkCaseChange.IsChecked.Value;
                // The case is written even when ChangeCapitalization is off, so the rule keeps the
                // last chosen case.
                this.Rule.ChangeCapitalizationTo = ((KeyValuePair<string, Case>)this.comboCase.SelectedItem).Value ;

                if (this.IsSourceMultiValueAttribute)
                {
                    this.Rule.UseMVAttributeValues = ((KeyValuePair<string, UseMVAttributeValues>)this.comboUseMVAttributeValues.SelectedItem).Value;
                }
            }
        }

        /// <summary>
        /// Loads radio buttons, value indexes, padding, trimming, case and multi-value options from the rule.
        /// </summary>
        public override void LoadData()
        {
            base.LoadData();
            // set controls according to the object
            if (Rule != null)
            {
                // The two radio buttons are set as opposites. A null on btnAll is passed to
                // btnSubstring as null instead of being negated.
                this.btnAll.IsChecked = !this.Rule.CutAttributeValue;
                this.btnSubstring.IsChecked = this.btnAll.IsChecked == null ? null : !this.btnAll.IsChecked;
                this.SelectComboItemByValue(this.comboFrom, this.Rule.FromPosition);
                this.SelectComboItemByValue(this.comboTo, this.Rule.ToPosition);
                this.chkFill.IsChecked = this.Rule.PadRight;
                if(this.Rule.PadRight)
                {
                    this.txtFillingCharacter.Text = this.Rule.PaddingChar.ToString();
                }
                this.chkCaseChange.IsChecked = this.Rule.ChangeCapitalization;
                if(this.Rule.ChangeCapitalization)
                {
                    this.comboCase.SelectedValue = this.Rule.ChangeCapitalizationTo;
                }
                this.chkTrim.IsChecked = this.Rule.TrimAttributeValue;
                // Runs regardless of ChangeCapitalization, so the case box reflects the rule even
                // when case change is off.
                this.SelecCaseOfValue(this.comboCase, this.Rule.ChangeCapitalizationTo);
                this.SelectSourceSelectingValue(this.comboUseMVAttributeValues, this.Rule.UseMVAttributeValues);
            }

            // IsSourceMultiValueAttribute is a plain property without change notification, so
            // bindings on it are refreshed here once loading is done.
            this.Notify("IsSourceMultiValueAttribute");
        }

        /// <summary>
        /// Selects the item in the combo box by its value.
        /// </summary>
        /// <param name="combo">combo</param>
        /// <param name="valueToSelect">value by which to select the item</param>
        private void SelectComboItemByValue(ComboBox combo, int valueToSelect)
        {
            //if end value is -1 (it denotes the end of value) last item must be selected
            if (valueToSelect != -1)
            {
                // Searches the box's current items, so a position outside the rebuilt list leaves
                // the selection unchanged.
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
                // -1 is the stored form of the "last" item, so it maps to the final entry rather
                // than to a matching value.
                combo.SelectedIndex = combo.Items.Count - 1;
            }

        }

        /// <summary>
        /// Leaves the current selection as it is when no item carries the given value.
        /// </summary>
        private void SelectSourceSelectingValue(ComboBox combo, UseMVAttributeValues valueToSelect)
        {
            foreach (KeyValuePair<string, UseMVAttributeValues> item in combo.Items)
            {
                if (item.Value == valueToSelect)
                {
                    combo.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Matches the given case against the entries from CaseOfValue and selects the first hit;
        /// when none matches, the selection stays unchanged.
        /// </summary>
        private void SelecCaseOfValue(ComboBox combo, Case valueToSelect)
        {
            foreach (KeyValuePair<string, Case> item in combo.Items)
            {
                if (item.Value == valueToSelect)
                {
                    combo.SelectedItem = item;
                    break;
                }
            }
        }
    }
}
