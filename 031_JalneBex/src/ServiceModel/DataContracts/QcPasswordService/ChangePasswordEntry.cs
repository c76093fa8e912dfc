/*
 * Carries a password change as four public data-member fields: a UTC time, an id, an object type
 * and the password text.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.ServiceModel.DataContracts.QcPasswordService
{
    [DataContract]
    public class ChangePasswordEntry
    {
        [DataMember]
        public DateTime UtcTime;

        [DataMember]
        public string Id;
   
        [DataMember]
        public string ObjectType;

        [DataMember]
        public string Password;
    }
}
