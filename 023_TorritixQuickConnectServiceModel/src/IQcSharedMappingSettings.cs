using System;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Specifies mapping settings spanning two IQcService instances
    /// </summary>
    public interface IQcSharedMappingSettings
    {
        /// <summary>
        /// Gets the IQcMappingPair in the local IQcService associated. This always returns a non-null value.
        /// </summary>
        IQcMappingPair MappingPair
        { get; }
        /// <summary>
        /// Gets the IQcMappingPair in the remote IQcService associated. This can return null if the the remote IQcMappingPair is not obtainable.
        /// </summary>
        IQcMappingPair SharedMappingPair
        { get; }
        /// <summary>
        /// Returns the locally associated connectionId wben given a shared connectionId name.
        /// </summary>
        /// <param name="connectionId"></param>
        Guid GetAssociatedConnection(Guid connectionId);
        /// <summary>
        /// Specifies the the locally associated connectionId for a shared connection.
        /// </summary>
        /// <param name="connectionId"></param>
        /// <param name="sharedConnectionId"></param>
        void SetAssociatedConnection(Guid connectionId, Guid sharedConnectionId);
    }
}
