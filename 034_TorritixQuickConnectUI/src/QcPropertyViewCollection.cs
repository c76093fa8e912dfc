/*
 * Holds property views keyed by each view's own PropertyDescriptor, so one descriptor maps to at
 * most one view.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.


    using Torritix.QuickConnect.Common.Collections;
    using Torritix.QuickConnect.ServiceModel.Internal;

    #endregion

    public class QcPropertyViewCollection : SimpleKeyedCollection<QcPropertyDescriptor, QcPropertyView>
    {
        #region Constructors.

        public QcPropertyViewCollection()
            : base(view => view.PropertyDescriptor)
        {
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Returns the stored view's StringView, or null when no view is stored for the descriptor.
        /// </summary>
        public string GetStringView(QcPropertyDescriptor descriptor)
        {
            QcPropertyView value;
            if (TryGetValue(descriptor, out value))
            {
                return value.StringView;
            }

            return null;
        }

        #endregion
    }
}
