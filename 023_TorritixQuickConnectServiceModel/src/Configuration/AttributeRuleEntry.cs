using System;
using System.Text;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// The attribute rule entry is a <see cref="RuleEntryBase"/> representing attribute values.
    /// </summary>
    public class AttributeRuleEntry: RuleEntryBase
    {
        #region Properties
        /// <summary>
        /// The attributeName (such as <c>sn</c> or <c>customAttribute12</c>) to inject into the resulting attribute/value.
        /// </summary>
        public string AttributeName
        {
            get { return attributeName; }
            set { attributeName = value; }
        }
        private string attributeName;
        /// <summary>
        /// If true only a part of the attributeValue will be inserted into the resulting attribute/value.
        /// Only characters with a position in [<see cref="FromPosition"/>...<see cref="ToPosition"/>] will bet part of the result.
        /// </summary>
        public bool CutAttributeValue
        {
            get { return cutAttributeValue; }
            set { cutAttributeValue = value; }
        }
        private bool cutAttributeValue;
        /// <summary>
        /// If <see cref="CutAttributeValue"/> is true this variable represent the first (zero based) position where a character will get into the result.
        /// </summary>
        public int FromPosition
        {
            get { return fromPosition; }
            set { fromPosition = value; }
        }
        private int fromPosition;
        /// <summary>
        /// If <see cref="CutAttributeValue"/> is true this variable represent the last (zero based) potential position where a character will be placed in the result.
        /// A value of <c>-1</c> indicates that the last character of the attribute will be used.
        /// </summary>
        public int ToPosition
        {
            get { return toPosition; }
            set { toPosition = value; }
        }
        private int toPosition;
        /// <summary>
        /// If <see cref="FromPosition"/> is greater than the length of the attribute value or there are only <see cref="FromPosition"/> - <see cref="ToPosition"/> characters after <see cref="FromPosition"/>
        /// then place padding characters at the time of the value.
        /// </summary>
        /// <seealso cref="PaddingChar"/>
        public bool PadRight
        {
            get { return padRight; }
            set { padRight = value; }
        }
        private bool padRight;
        /// <summary>
        /// If <see cref="PadRight"/> is true use this <see cref="char"/> to pad extra characters in the resulting value.
        /// </summary>
        public char PaddingChar
        {
            get { return paddingChar; }
            set { paddingChar = value; }
        }
        private char paddingChar;
        /// <summary>
        /// Remove leading and trailing spaces from the attribute value.
        /// </summary>
        public bool TrimAttributeValue
        {
            get { return trimAttributeValue; }
            set { trimAttributeValue = value; }
        }
        private bool trimAttributeValue;
        /// <summary>
        /// Change the capitalization of the whole attribute.
        /// </summary>
        public bool ChangeCapitalization
        {
            get { return changeCapitalization; }
            set { changeCapitalization = value; }
        }
        private bool changeCapitalization;
        /// <summary>
        /// If <see cref="ChangeCapitalization"/> is true, this <see cref="Case"/> is used to set the attribute value's capitalization to.
        /// </summary>
        /// <seealso cref="Case"/>
        public Case ChangeCapitalizationTo
        {
            get { return changeCapitalizationTo; }
            set { changeCapitalizationTo = value; }
        }
        private Case changeCapitalizationTo;
        #endregion
        /// <summary>
        /// Defaults: no cutting from the first character to the end (-1), padding with '.', and
        /// uppercase, which applies only once ChangeCapitalization is enabled.
        /// </summary>
        internal AttributeRuleEntry()
        {
            AttributeName = string.Empty;
            CutAttributeValue = false;
            FromPosition = 0;
            ToPosition = -1;
            PadRight = false;
            PaddingChar = '.';
            TrimAttributeValue = false;
            ChangeCapitalization = false;
            ChangeCapitalizationTo= Case.Uppercase;
        }

        /// <inheritdoc />
        public override RuleEntryType Type
        {
            get { return RuleEntryType.Attribute; }
        }
        /// <inheritdoc />
        public override string ShortDisplayView
        {
            get {
                if (!CutAttributeValue)
                    return string.Format("%<{0}>", AttributeName);
                else {
                    // Positions are shown one-based. For example, FromPosition 0 with ToPosition 4
                    // displays "%1,5<sn>", and ToPosition -1 shows "end".
                    string f = (FromPosition + 1).ToString(), t = ToPosition == -1 ? "end" : (ToPosition + 1).ToString();
                    return string.Format("%{0},{1}<{2}>", f, t, AttributeName);
                }
            }
        }
        /// <inheritdoc />
        public override string LongDisplayView
        {
            get {
                // Sized for the three optional changes. Adding another option requires a larger
                // array.
                string[] changes = new string[3];
                int count = 0;
                if (CutAttributeValue)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("includes characters from positions ").Append(FromPosition + 1);
                    sb.Append(" to ").Append(ToPosition == -1 ? "last" : (ToPosition + 1).ToString());
                    if (PadRight)
                    {
                        sb.Append("; filled with ").Append(PaddingChar);
                    }
                    changes[count++] = sb.ToString();
                }
                if (TrimAttributeValue)
                {
                    changes[count++] = "trimmed";
                }
                if (ChangeCapitalization)
                {
                    changes[count++] = string.Format("capitalization changed to {0}", ChangeCapitalizationTo.ToString().ToLower());
                }
                StringBuilder ret = new StringBuilder();
                ret.AppendFormat("<{0}>", AttributeName);
                if (count > 0)
                {
                    // Joins only the filled slots. For example, trimming plus lowercase gives
                    // "<sn>: trimmed; capitalization changed to lowercase."
                    ret.Append(": ").Append(string.Join("; ", changes, 0, count)).Append(".");
                }
                return ret.ToString();
            }
        }
    }
}
