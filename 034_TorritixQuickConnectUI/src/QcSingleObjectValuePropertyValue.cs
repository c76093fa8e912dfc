/*
 * Wraps one already-chosen value for display. The count is always one, and the text comes from
 * PropertyValueConverter on each read, so a null value reads as null.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.

    #endregion

    public class QcSingleObjectValuePropertyValue : QcPropertyValue
    {
        private readonly object value;

        public QcSingleObjectValuePropertyValue(object value)
        {
            this.value = value;
        }

        public override string FirstValue
        {
            get { return PropertyValueConverter.ConverToString(value); }
        }

        public override int ValuesCount
        {
            get { return 1; }
        }
    }
}
