/*
 * Holds SQL Server connection settings as plain mutable values: QcSqlConfiguration names the
 * server, the configuration database and the execution database, and owns one QcSqlCredentials
 * that callers edit in place.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Defaults to Windows authentication. SqlUserName and SqlUserPassword are only stored, and
    /// nothing here checks them against UseWindowsAuthentication.
    /// </summary>
    public class QcSqlCredentials
    {

        private bool useWindowsAuth;
        private string login;
        private string password;

        public QcSqlCredentials()
        {
            useWindowsAuth = true;
        }

        public bool UseWindowsAuthentication
        {
            get
            {
                return useWindowsAuth;
            }
            set
            {
                useWindowsAuth = value;
            }
        }

        public string SqlUserName
        {
            get
            {
                return login;
            }
            set
            {
                login = value;
            }
        }

        /// <summary>
        /// The getter is internal, so callers outside this assembly can set the password but cannot
        /// read it back.
        /// </summary>
        public string SqlUserPassword
        {
            internal get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
    }

    public class QcSqlConfiguration
    {
        private string sqlServer;
        private string configurationDb;
        private string executionDb;

        /// <summary>
        /// Created together with the configuration and never replaced; SqlCredentials has no
        /// setter, so credentials change only through this instance.
        /// </summary>
        readonly QcSqlCredentials sqlCredentials = new QcSqlCredentials();

        public QcSqlConfiguration()
        {
        }

        public string SqlServer
        {
            get
            {
                return sqlServer;
            }
            set
            {
                sqlServer = value;
            }
        }

        public string ConfigurationDatabase
        {
            get
            {
                return configurationDb;
            }
            set
            {
                configurationDb = value;
            }
        }

        public string ExecutionDatabase
        {
            get
            {
                return executionDb;
            }
            set
            {
                executionDb = value;
            }
        }

        public QcSqlCredentials SqlCredentials
        {
            get
            {
                return sqlCredentials;
            }
        }

    }
}
