using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class TextRuleEntry : RuleEntryBase
    {
        private string value;

        internal TextRuleEntry()
        {
            this.Value = string.Empty;
        }

        /// <summary>
        /// The setter accepts null, and ShortDisplayView then returns null.
        /// </summary>
        public string Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
            }
        }

        public override RuleEntryType Type
        {
            get 
            {
                return RuleEntryType.Text;
            }
        }

        public override string ShortDisplayView
        {
            get 
            {
                return this.Value;
            }
        }

        /// <summary>
        /// Wraps the text in angle brackets, so "abc" gives "&lt;abc&gt;" and null gives
        /// "&lt;&gt;".
        /// </summary>
        public override string LongDisplayView
        {
            get
            {
                return string.Format("<{0}>", this.Value);
            }
        }
    }
}
