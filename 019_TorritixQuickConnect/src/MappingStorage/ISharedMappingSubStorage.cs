using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.MappingStorage
{
    /// <summary>
    /// Defines shared mapping storage
    /// </summary>
    public interface ISharedMappingSubStorage
    {
        /// <summary>
        /// Sharing snap-in that storage is for
        /// </summary>
        SharedMappingSettings SharedMappingRule { get; }
    }
}
