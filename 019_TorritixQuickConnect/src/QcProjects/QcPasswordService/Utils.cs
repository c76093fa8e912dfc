/*
 * Helpers for the password service: creating the commit-or-dispose wrapper, enumerating over a
 * connection and wrapping text in single quotes.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.QcDbConnection;
using NLog;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
  internal static class Utils
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    public static DisposeIfNotCommited<T> CreateDisposeIfNotCommited<T>(T item)
      where T: class, IDisposable
    {
      return DisposeIfNotCommited<T>.Create(item);
    }

    public static IEnumerable<T> YieldFromConnection<T>(Func<IQcDbConnection> connFunc, Func<IQcDbConnection, IEnumerable<T>> enumerateFunc)
    {
      // connFunc runs only when enumeration starts. The connection is disposed when the loop
      // finishes or when the caller stops early and disposes the enumerator.
      using (var conn = connFunc())
      {
        foreach(var item in enumerateFunc(conn))
          yield return item;
      }
    }

    public static String SingleQuote(this String str)
    {
      // For example, "abc" becomes 'abc', and null becomes ''.
      return "'" + str + "'";
    }
  }
}
