/*
 * Small helpers for the password service: a factory for DisposeIfNotCommited wrappers, an iterator
 * scoped to one connection, and a quoting extension.
 */
using System;
using System.IO;
using System.Collections.Generic;
using JalneBex.QcDbConnection;

namespace JalneBex.QcProjects.QcPasswordService
{
    internal static class Utils
    {
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public static DisposeIfNotCommited<T> CreateDisposeIfNotCommited<T>(T item)
            where T : class, IDisposable
        {
            return DisposeIfNotCommited<T>.Create(item);
        }

        /// <summary>
        /// Enumeration is deferred: connFunc runs only when enumeration starts, and the connection
        /// is disposed when enumeration ends or is stopped early.
        /// </summary>
        public static IEnumerable<T> YieldFromConnection<T>(Func<IQcDbConnection> connFunc, Func<IQcDbConnection, IEnumerable<T>> enumerateFunc)
        {
            using (IQcDbConnection connection = connFunc())
            {
                foreach (T item in enumerateFunc(connection))
                {
                    yield return item;
                }
            }
        }

        #region Strings
        /// <summary>
        /// Wraps the text in single quotes; for example, abc becomes 'abc'.
        /// </summary>
        public static string SingleQuote(this string str)
        {
            return "'" + str + "'";
        }
        #endregion
    }
}
