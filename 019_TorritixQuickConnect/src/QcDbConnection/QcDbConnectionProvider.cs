/*
 * Turns a caller-supplied SqlConnection factory into open connections wrapped in QcDbConnection.
 * The factory runs once per CreateDbConnection call.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using Torritix.QuickConnect.ServiceModelPublic;
using NLog;

namespace Torritix.QuickConnect.QcDbConnection
{
    public class QcDbConnectionProvider : IQcDbConnectionProvider
    {
        private readonly Func<SqlConnection> innerConnProvider;

        public QcDbConnectionProvider(Func<SqlConnection> connProvider)
        {
            innerConnProvider = connProvider;
        }

        public IQcDbConnection CreateDbConnection()
        {
            var conn = innerConnProvider();
            // A null from the factory is passed back as null, with nothing opened or logged.
            if (conn == null)
            {
                return null;
            }

            try
            {
                conn.Open();
                return new QcDbConnection(conn);
            }
            catch (Exception e)
            {
                // If Open fails, the connection is disposed before logging and rethrowing, so the
                // caller gets the original exception and nothing left to close.
                conn.Dispose();
                log.DebugException("failed to open SQL connection!", e);
                throw;
            }
        }

        #region fields
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        #endregion

    }
}
