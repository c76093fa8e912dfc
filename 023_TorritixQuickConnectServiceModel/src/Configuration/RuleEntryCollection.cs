using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// A collection of instances of <see cref="RuleEntry"/>.
    /// </summary>
    /// <remarks>
    /// Null is not allowed.
    /// </remarks>
    public class RuleEntryCollection : ConfigurationObjectsCollection<RuleEntry>
    {
        internal RuleEntryCollection()
        {
        }

        /// <summary>
        /// Moves the rule entry from one index to another.
        /// </summary>
        /// <param name="oldIndex">The rule entry's current index</param>
        /// <param name="newIndex">The rule entry's new index</param>
        public void MoveRuleEntry(int oldIndex, int newIndex)
        {
            // Removing first shifts the later items down. newIndex is therefore taken against the
            // shortened list; for example, moving index 1 to 3 in five items ends with the entry
            // at index 3 of the final list.
            RuleEntry ruleEntry = this[oldIndex];
            RemoveItem(oldIndex);
            try
            {
                InsertItem(newIndex, ruleEntry);
            }
            catch
            {
                InsertItem(oldIndex, ruleEntry);
                throw;
            }
        }
        /// <summary>
        /// Moves the rule entry down 1 position.
        /// </summary>
        /// <param name="ruleEntryIndex"></param>
        public void MoveRuleEntryDown(int ruleEntryIndex)
        {
            // No bounds check is made. Moving the last entry down throws from InsertItem, and
            // moving index 0 up asks for index -1.
            MoveRuleEntry(ruleEntryIndex, ruleEntryIndex + 1);
        }
        /// <summary>
        /// Moves the rule entry up 1 position.
        /// </summary>
        /// <param name="ruleEntryIndex"></param>
        public void MoveRuleEntryUp(int ruleEntryIndex)
        {
            MoveRuleEntry(ruleEntryIndex, ruleEntryIndex - 1);
        }

        /// <summary>
        /// Besides null, this rejects entries created with the public constructor and never read,
        /// because their inner entry is null.
        /// </summary>
        protected override void ValidateItem(RuleEntry item)
        {
            base.ValidateItem(item);

            if (item.InnerEntry == null)
                throw new ArgumentException("invalid RuleEntry", "item.InnerEntry");
        }
    }
}
