using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Defines a connection entry.
    /// </summary>
    [DataContract]
    public class ConnectionEntry
    {
        /// <summary>
        /// Unique ID assigned to every connection by QuickConnect.
        /// </summary>
        [DataMember] public String id;

        /// <summary>
        /// Unique ID of the QuickConnect instance that exposed the connection.
        /// </summary>
        [DataMember] public Guid projectId;

        /// <summary>
        /// Unique ID of the Type Processor (Sync Service) the connection registered with.
        /// </summary>
        [DataMember] public Guid typeProcessorId;

        /// <summary>
        /// Unique ID of the ConnectorInfo used to configure the connection.
        /// </summary>
        [DataMember] public String connectorInfoId;

        /// <summary>
        /// Name of the connection.
        /// </summary>
        [DataMember] public String name;

        /// <summary>
        /// User-provided description for the connection.
        /// </summary>
        [DataMember] public String description;

        /// <summary>
        /// Connection target object type. Visualizer uses this property to provide a list of mappings allowed for this object type.
        /// </summary>
        [DataMember] public String targetObjectType;

        /// <summary>
        /// Added for 4.7.1 when multiple connectors can contain a single connection.
        /// This property is to tell the UI whether to show the option for Reset Passwords.
        /// </summary>
        [DataMember] public Boolean isCanResetPassword;

        /// <summary>
        /// Added for 4.7.1 when multiple connectors can contain a single connection.
        /// This property is to tell the UI whether to show the option for Change Passwords.
        /// </summary>
        [DataMember] public Boolean isCanChangePassword;
    }
}
