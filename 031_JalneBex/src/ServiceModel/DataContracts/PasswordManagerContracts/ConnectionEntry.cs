/*
 * Public fields, each a [DataMember], carry one connection's ids, name, description and target
 * object type, plus the flags isCanResetPassword and isCanChangePassword. PasswordManagerClient
 * passes lists of these to and from its service.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.ServiceModel.DataContracts.PasswordManagerContracts
{
    [DataContract]
    public class ConnectionEntry
    {
        [DataMember]
        public string id;
        [DataMember]
        public Guid projectId;
        [DataMember]
        public Guid typeProcessorId;
        [DataMember]
        public string connectorInfoId;
        [DataMember]
        public string name;
        [DataMember]
        public string description;
        [DataMember]
        public string targetObjectType;
        [DataMember]
        public bool isCanResetPassword;
        [DataMember]
        public bool isCanChangePassword;
    }
}
