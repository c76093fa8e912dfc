/*
 * Wraps a connection parameter collection and exposes its database settings (type, server,
 * database, port, auth mode, login, password, password attributes) as typed properties. The
 * constructor writes a default under each current key that is missing, carrying an older auth-type
 * value forward when one is set, so later property setters can index current keys directly. Most
 * getters prefer the current key and fall back to the older lowercase key when the current value
 * is empty, and their setters write the current key and drop the older one. IsParametersValid
 * combines the getters into a required-fields check.
 */
using System;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
    public class ConnectionInfoHelper
    {
        /// <summary>
        /// Current parameter names; these are the keys the constructor guarantees and the setters
        /// write.
        /// </summary>
        public static class Parameters
        {
            public const string DBServer = "SQLServerInstance";
            public const string DBDatabase = "SQLServerDB";
            public const string DBAuthType = "AuthType";
            public const string DBUserName = "SQLServerUserName";
            public const string DBPassword = "SQLServerPassword";
            public const string PasswordAttributes = "pwdAttributes";
            public const string DBType = "DBType";
            public const string DBPort = "DBPort";
        }

        /// <summary>
        /// Older parameter names, read only as fallbacks; the setters remove the matching older key
        /// once a current value is written. PasswordAttributes has the same name in both sets.
        /// </summary>
        public static class ParametersOld
        {
            public const string DBServer = "dbserver";
            public const string DBName = "dbname";
            public const string DBAuthType = "dbauthtype";
            public const string DBLogin = "dblogin";
            public const string DBPassword = "dbpassword";
            public const string AEUser = "aeuser";
            public const string AEPassword = "aepassword";
            public const string PasswordAttributes = "pwdAttributes";
        }

        /// <summary>
        /// Defaults added by the constructor for missing keys. The auth default also serves as the
        /// value UseIntegrationSecurity compares against, so changing it changes which stored
        /// values count as integrated security.
        /// </summary>
        const string _dbtypeDefault = "MSSQL";
        const string _dbserverDefault = "";
        const string _dbnameDefault = "";
        const string _dbauthtypeDefault = "Windows";
        const string _dbloginDefault = "";
        const string _dbpasswordDefault ="";
        const string _dbportDefault = "1521";
        const string _pwdAttrDefault = "";

        /// <summary>
        /// The wrapped collection; the constructor adds keys to this same instance, so the defaults
        /// are visible to every other holder of it.
        /// </summary>
        readonly QcConnectionParameterCollection _connectionParameters;

        /// <summary>
        /// Converts the interface collection with FromIConnectionParameterCollection, then runs the
        /// same default filling as the other constructor.
        /// </summary>
        public ConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
            : this(QcConnectionParameterCollection.FromIConnectionParameterCollection(connectionParameters))
        {
        }

        public ConnectionInfoHelper(QcConnectionParameterCollection connectionParameters)
        {
            if (connectionParameters == null) throw new ArgumentNullException("connectionParameters");
            _connectionParameters = connectionParameters;

            //Init parameters
            if (!connectionParameters.Contains(Parameters.DBType)) connectionParameters.Add(Parameters.DBType, _dbtypeDefault);
            if (!connectionParameters.Contains(Parameters.DBServer)) connectionParameters.Add(Parameters.DBServer, _dbserverDefault);
            if (!connectionParameters.Contains(Parameters.DBDatabase)) connectionParameters.Add(Parameters.DBDatabase, _dbnameDefault);
            // The auth type is the only setting migrated here: a missing AuthType takes a
            // non-empty dbauthtype value, else "Windows". Example: with dbauthtype = "SQL" and no
            // AuthType, AuthType becomes "SQL" and UseIntegrationSecurity reads false. Server,
            // database, login and password get empty defaults instead, which leaves their getters
            // free to fall back to the older keys.
            if (!connectionParameters.Contains(Parameters.DBAuthType)) connectionParameters.Add(Parameters.DBAuthType,
                connectionParameters.Contains(ParametersOld.DBAuthType) && !String.IsNullOrEmpty(connectionParameters[ParametersOld.DBAuthType].Value)
                    ? connectionParameters[ParametersOld.DBAuthType].Value
                    : _dbauthtypeDefault);
            if (!connectionParameters.Contains(Parameters.DBUserName)) connectionParameters.Add(Parameters.DBUserName, _dbloginDefault);
            if (!connectionParameters.Contains(Parameters.DBPassword)) connectionParameters.Add(Parameters.DBPassword, _dbpasswordDefault);
            if (!connectionParameters.Contains(Parameters.PasswordAttributes)) connectionParameters.Add(Parameters.PasswordAttributes, _pwdAttrDefault);
            if (!connectionParameters.Contains(Parameters.DBPort)) connectionParameters.Add(Parameters.DBPort, _dbportDefault);
        }

        #region external properties

        /// <summary>
        /// Returns the stored type, or "MSSQL" when the key is absent or empty. The setter indexes
        /// the key directly, relying on the constructor having added it.
        /// </summary>
        public string DBType {
            get
            {
                if (_connectionParameters.Contains(Parameters.DBType))
                {
                   var dbtype = _connectionParameters[Parameters.DBType].Value;
                   if(!String.IsNullOrEmpty(dbtype)) return dbtype;
                }
                return _dbtypeDefault;
            }
            set { _connectionParameters[Parameters.DBType].Value = value; }
        }
        /// <summary>
        /// Lookup order is SQLServerInstance, then dbserver, then null. Because the constructor
        /// seeds SQLServerInstance with an empty string, a collection holding only dbserver =
        /// "srv01" still yields "srv01".
        /// </summary>
        public string DBServer
        {
            get
            {
                if (_connectionParameters.Contains(Parameters.DBServer))
                {
                    var server = _connectionParameters[Parameters.DBServer].Value;
                    if (!String.IsNullOrEmpty(server)) return server;
                }
                if (_connectionParameters.Contains(ParametersOld.DBServer))
                {
                    var server = _connectionParameters[ParametersOld.DBServer].Value;
                    if (!String.IsNullOrEmpty(server)) return server;
                }
                return null;
            }
            set 
            { 
                // Removing the older key after writing keeps it from resurfacing: without this,
                // setting the server to an empty string would make the getter fall back to the
                // stale dbserver value.
                _connectionParameters[Parameters.DBServer].Value = value;
                _connectionParameters.Remove(ParametersOld.DBServer);
            }
        }
        /// <summary>
        /// Same lookup as DBServer: SQLServerDB, then dbname, then null.
        /// </summary>
        public string DBDatabase
        {
            get
            {
                if (_connectionParameters.Contains(Parameters.DBDatabase))
                {
                    var db = _connectionParameters[Parameters.DBDatabase].Value;
                    if (!String.IsNullOrEmpty(db)) return db;
                }
                if (_connectionParameters.Contains(ParametersOld.DBName))
                {
                    var db = _connectionParameters[ParametersOld.DBName].Value;
                    if (!String.IsNullOrEmpty(db)) return db;
                }
                return null;
            }
            set 
            { 
                _connectionParameters[Parameters.DBDatabase].Value = value;
                _connectionParameters.Remove(ParametersOld.DBName);
            }
        }
        /// <summary>
        /// There is no older key for the port, so this returns the stored value (the constructor's
        /// default unless changed) or null when it is empty.
        /// </summary>
        public string DBPort
        {
            get
            {
                if (_connectionParameters.Contains(Parameters.DBPort))
                {
                    var port = _connectionParameters[Parameters.DBPort].Value;
                    if (!String.IsNullOrEmpty(port)) return port;
                }
                return null;
            }
            set
            {
                _connectionParameters[Parameters.DBPort].Value = value;
            }
        }

        /// <summary>
        /// True only when the auth type equals "Windows" exactly, case included; any other value,
        /// such as "SQL" or "windows", means SQL authentication. An empty AuthType reads as false
        /// here without consulting the older key.
        /// </summary>
        public bool UseIntegrationSecurity
        {
            get
            {
                if (_connectionParameters.Contains(Parameters.DBAuthType))
                {
                    var authType = _connectionParameters[Parameters.DBAuthType].Value;
                    return authType == _dbauthtypeDefault;
                }
                if (_connectionParameters.Contains(ParametersOld.DBAuthType))
                {
                    var authType = _connectionParameters[ParametersOld.DBAuthType].Value;
                    return authType == _dbauthtypeDefault;
                }
                return false;
            }
            set
            {
                // Writes one of the two values this class recognises, "Windows" or "SQL", and
                // removes dbauthtype like the other setters.
                _connectionParameters[Parameters.DBAuthType].Value = value ? _dbauthtypeDefault : "SQL";
                _connectionParameters.Remove(ParametersOld.DBAuthType);
            }
        }
        /// <summary>
        /// Login lookup: SQLServerUserName, then dblogin, then null.
        /// </summary>
        public string DBUserName
        {
            get
            {
                if (_connectionParameters.Contains(Parameters.DBUserName))
                {
                    var userName = _connectionParameters[Parameters.DBUserName].Value;
                    if (!String.IsNullOrEmpty(userName)) return userName;
                }
                if (_connectionParameters.Contains(ParametersOld.DBLogin))
                {
                    var userName = _connectionParameters[ParametersOld.DBLogin].Value;
                    if (!String.IsNullOrEmpty(userName)) return userName;
                }
                return null;
            }
            set 
            { 
                _connectionParameters[Parameters.DBUserName].Value = value;
                _connectionParameters.Remove(ParametersOld.DBLogin);
            }
        }

        /// <summary>
        /// Password lookup: SQLServerPassword, then dbpassword, then null; the setter clears
        /// dbpassword in the same way.
        /// </summary>
        public string DBPassword
        {
            get
            {
                if (_connectionParameters.Contains(Parameters.DBPassword))
                {
                    var password = _connectionParameters[Parameters.DBPassword].Value;
                    if (!String.IsNullOrEmpty(password)) return password;
                }
                if (_connectionParameters.Contains(ParametersOld.DBPassword))
                {
                    var password = _connectionParameters[ParametersOld.DBPassword].Value;
                    if (!String.IsNullOrEmpty(password)) return password;
                }
                return null;
            }
            set 
            { 
                _connectionParameters[Parameters.DBPassword].Value = value;
                _connectionParameters.Remove(ParametersOld.DBPassword);
            }
        }

        /// <summary>
        /// Stored as an XML string: each read builds the collection from that string, so changes
        /// reach the parameters only when a collection is assigned through the setter, which
        /// serialises it with ToXmlString. Without the key, an empty collection is returned.
        /// </summary>
        public PwdAttrDefCollection PasswordAttributes
        {
            get
            {
                if (_connectionParameters.Contains(Parameters.PasswordAttributes))
                {
                    var param = _connectionParameters[Parameters.PasswordAttributes];
                    return PwdAttrDefCollection.FromXmlString(param.Value);
                }
                return new PwdAttrDefCollection();
            }
            set 
            {
                var pwdXmlString = value.ToXmlString();
                _connectionParameters[Parameters.PasswordAttributes].Value = pwdXmlString;                
            }
        }

        /// <summary>
        /// Requires server and database, and a login only when integrated security is off. Example:
        /// server "srv01", database "hr", AuthType "SQL" and no login gives false; the same with
        /// AuthType "Windows" gives true. The getters' fallbacks apply, so values under older keys
        /// count.
        /// </summary>
        public bool IsParametersValid
        {
            get
            {
                if (String.IsNullOrEmpty(DBServer)) return false;
                if (String.IsNullOrEmpty(DBDatabase)) return false;
                if (!UseIntegrationSecurity && String.IsNullOrEmpty(DBUserName)) return false;

                return true;
            }
        }
        #endregion
    }
}
