using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    /// <summary>
    /// Checks of configuration items before they are saved.
    /// </summary>
    public static class ConfigurationValidator
    {
        public const string UnfilledWarning = "Please fill in all required fields.";

        /// <summary>
        /// Tells the user that a required field of the page is empty.
        /// </summary>
        public static void ShowUnfilledWarning()
        {
            QCMessageBox.Show(UnfilledWarning, "Required fields are empty");
        }

        /// <summary>
        /// Key: whether the connection passes the chosen checks; Value: why it does not.
        /// </summary>
        public static KeyValuePair<bool, string> ValidateConnection(Connection connection, ValidationOptions options)
        {
            if (connection == null)
            {
                return new KeyValuePair<bool, string>(false, "No connection is specified.");
            }

            if ((options & ValidationOptions.ValidateAnchor) != 0 &&
                (connection.UniqueIdAttributes == null || connection.UniqueIdAttributes.Count == 0))
            {
                return new KeyValuePair<bool, string>(false, "Specify at least one anchor attribute for the connection.");
            }

            return new KeyValuePair<bool, string>(true, string.Empty);
        }
    }
}
