using System;
using System.Data.SqlClient;
using NLog;

namespace JalneBex.QcDbConnection
{
    /// <summary>
    /// Represents a class that supplies the instances of
    /// <see cref="IQcDbConnection"/>.
    /// </summary>
    public class QcDbConnectionProvider : IQcDbConnectionProvider
    {
        /// <summary>
        /// Instantiates a new instance of
        /// <see cref="QcDbConnectionProvider"/> class.
        /// </summary>
        /// <param name="connProvider">
        /// A function that instantiates <see cref="SqlConnection"/>
        /// to open and pass to <see cref="IQcDbConnection"/>.
        /// </param>
        public QcDbConnectionProvider(Func<SqlConnection> connProvider)
        {
            innerConnProvider = connProvider;
        }

        /// <summary>
        /// Creates and returns the instance of <see cref="IQcDbConnection"/>.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="IQcDbConnection"/> or <b>null</b>, if
        /// the connection provider returned no connection.
        /// </returns>
        public IQcDbConnection CreateDbConnection()
        {
            // The factory may return null; that case returns null instead of throwing, so callers
            // must check the result.
            var sqlConnection = innerConnProvider();
            if (sqlConnection == null)
                return null;

            try
            {
                sqlConnection.Open();
                // From here the returned wrapper owns the opened connection.
                return new QcDbConnection(sqlConnection);
            }
            catch (Exception ex)
            {
                // Disposing here keeps a connection that failed to open from leaking, since no
                // wrapper takes ownership of it.
                sqlConnection.Dispose();
                log.DebugException("failed to open SQL connection!", ex);
                // Rethrow with "throw;" keeps the original stack trace; the failure is only logged
                // at debug level, so callers still handle it.
                throw;
            }
        }

        
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly Func<SqlConnection> innerConnProvider;
    }
}
