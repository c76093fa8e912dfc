using Torritix.QuickConnect.QcProjects.DBConnection;

namespace Torritix.QuickConnect.QcDbConnection
{
    using System;
    using System.Data.SqlClient;

    /// <summary>
    /// Exposes one provider for execution data and one for configuration; both are built once per
    /// instance.
    /// </summary>
    internal class DbConnectionProvidersManager : IDbConnectionProvidersManager
    {
        public IQcDbConnectionProvider ExecutionDataDbConnectionProvider
        {
            get { return executionDataDbConnectionProvider; }
        }

        public IQcDbConnectionProvider ConfigurationDbConnectionProvider
        {
            get { return configurationDbConnectionProvider; }
        }

        /// <summary>
        /// Each provider wraps a factory delegate, so a SqlConnection is created only when the
        /// provider invokes it, not at construction.
        /// </summary>
        private readonly IQcDbConnectionProvider executionDataDbConnectionProvider 
            = new QcDbConnectionProvider(new Func<SqlConnection>(DBConnectionProvider.GetQCExecutionDataSqlConnection));

        private readonly IQcDbConnectionProvider configurationDbConnectionProvider 
            = new QcDbConnectionProvider(new Func<SqlConnection>(DBConnectionProvider.GetQCConfigurationSqlConnection));
    }
}
