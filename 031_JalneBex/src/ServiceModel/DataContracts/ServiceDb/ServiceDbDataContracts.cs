/*
 * Holds two data contracts that expose serialized fields through plain get/set properties.
 * ServiceInstanceInfo names a service instance by id, computer name and version, and DbConfig
 * holds database connection settings. DataMember sits on the fields, so the serialized member
 * names are the field names, and renaming a field changes the contract.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.ServiceModel.DataContracts.ServiceDb
{
    [DataContract]
    public class ServiceInstanceInfo
    {
        [DataMember]
        private Guid serviceId;

        [DataMember]
        public string computerName;
        
        [DataMember]
        public string serviceVersion;

        public Guid ServiceId
        {
            get { return serviceId; }
            set { serviceId = value; }
        }

        public string ComputerName
        {
            get { return computerName; }
            set { computerName = value; }
        }

        public string ServiceVersion
        {
            get { return serviceVersion; }
            set { serviceVersion = value; }
        }
    }

    [DataContract]
    public class DbConfig
    {
        [DataMember]
        private string database;
        
        [DataMember]
        private string dataSource;
        
        [DataMember]
        private string userId;
        
        [DataMember]
        private string clearTextPassword;
        
        /// <summary>
        /// The only member without a property; the class does not tie it to ClearTextPassword, so
        /// either one may be set alone.
        /// </summary>
        [DataMember]
        public byte[] EncryptedPassword;
        
        /// <summary>
        /// Stored as an int rather than a bool; this class gives its values no meaning.
        /// </summary>
        [DataMember]
        private int integratedSecurity;

        public string Database
        {
            get { return database; }
            set { database = value; }
        }

        public string DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public string ClearTextPassword
        {
            get { return clearTextPassword; }
            set { clearTextPassword = value; }
        }

        public int IntegratedSecurity
        {
            get { return integratedSecurity; }
            set { integratedSecurity = value; }
        }
    }
}
