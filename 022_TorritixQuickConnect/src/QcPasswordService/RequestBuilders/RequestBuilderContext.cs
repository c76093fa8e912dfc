using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.QcPasswordService.RequestBuilders
{
    /// <summary>
    /// Context used for building request form InputRecord for password synchronization
    /// </summary>
    internal class RequestBuilderContext
    {
        /// <summary>
        /// Source connection
        /// </summary>
        public Connection SourceConnection { get; set; }
        /// <summary>
        /// Target connection
        /// </summary>
        public Connection TargetConnection { get; set; }
        /// <summary>
        /// LinkedObjectTypesPair
        /// </summary>
        public LinkedObjectTypesPair LinkedObjectTypesPair { get; set; }

        /// <summary>
        /// SouceObject and TargetObject are set by RequestBuilder during building, not by
        /// RequestBuilderContextFactory.
        /// </summary>
        public PasswordSynchronizationRule Rule { get; set; }
        public SystemEntry SouceObject { get; set; }
        public SystemEntry TargetObject { get; set; }
    }
}
