/*
 * Marks an attribute as a reference value and carries the system entry it was read from. Text and
 * count stay at the base defaults of null and zero.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.

    using Torritix.QuickConnect.UnifiedConnectorModel;

    #endregion

    public class QcRefAttrValuePropertyValue : QcPropertyValue
    {
        private readonly SystemEntry rootEntry;

        public QcRefAttrValuePropertyValue(SystemEntry rootEntry)
        {
            this.rootEntry = rootEntry;
        }

        public override bool IsReferenceAttributeValue
        {
            get { return true; }
        }

        public SystemEntry RootEntry
        {
            get { return rootEntry; }
        }
    }
}
