using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// What to do with reference values whose referenced objects have no mapping in the target
    /// system.
    /// </summary>
    public enum NotMappedReferencesAction
    {
        /// <summary>
        /// Indicates that not mapped references should be unchanged (originally requested action)
        /// </summary>
        Keep,
       
        /// <summary>
        /// Indicates that not mapped references should be removed
        /// </summary>
        Remove
    }
}
