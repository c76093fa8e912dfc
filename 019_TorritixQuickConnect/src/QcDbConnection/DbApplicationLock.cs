/*
 * Takes and releases a named SQL Server application lock through sp_getapplock and
 * sp_releaseapplock on a connection supplied by the caller. The shorter constructors chain to the
 * five-argument one and fill in Exclusive mode, Session owner and a timeout of -1 where these are
 * omitted. SetLock puts the name, mode, owner and timeout into a query template, runs it as a
 * scalar query and records success in isLockSet; a negative result becomes a
 * DbApplicationLockException. ReleaseLock, also reached through Dispose, issues the release only
 * when the lock is set and the connection is open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Torritix.QuickConnect.QcProjects.TableManagers;
using NLog;

namespace Torritix.QuickConnect.QcDbConnection
{
  internal class DbApplicationLock : IQcDbLock
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private readonly IQcDbConnection connection;
    private readonly String lockName;
    private readonly DbLockOwner owner;
    private readonly DbLockMode mode;
    private readonly Int32 timeout;

    /// <summary>
    /// Set only after a successful SetLock and cleared by ReleaseLock. It blocks a second SetLock
    /// and decides whether a release is sent, so Dispose after a failed SetLock does nothing.
    /// </summary>
    private Boolean isLockSet;

    public DbApplicationLock(IQcDbConnection connection, String lockName)
      : this(connection, lockName, DbLockMode.Exclusive)
    {
    }

    public DbApplicationLock(IQcDbConnection connection, String lockName, DbLockMode mode)
      : this(connection, lockName, mode, DbLockOwner.Session)
    {
    }

    public DbApplicationLock(IQcDbConnection connection, String lockName, DbLockMode mode, Int32 timeout)
      : this(connection, lockName, mode, DbLockOwner.Session, timeout)
    {
    }

    public DbApplicationLock(IQcDbConnection connection, String lockName, DbLockMode mode, DbLockOwner owner)
      : this(connection, lockName, mode, owner, -1)
    {
    }

    public DbApplicationLock(IQcDbConnection connection, String lockName, DbLockMode mode, DbLockOwner owner, Int32 timeout)
    {
      this.connection = connection;
      this.lockName = lockName;
      this.owner = owner;
      this.mode = mode;
      this.timeout = timeout;
    }

    #region IDisposable Members

    public void Dispose()
    {
      ReleaseLock();
    }

    #endregion

    #region IQcDbLock Members

    /// <exception cref="DbApplicationLockException">Attempt to set DB lock failed.</exception>
    /// <exception cref="InvalidOperationException">Lock is already set.</exception>
    public void SetLock()
    {
      if (isLockSet)
        throw new InvalidOperationException("Lock is already set");

      if (log.IsDebugEnabled)
      {
        log.Debug("DbApplicationLock.SetLock()");
        log.Debug("lockName: {0}", lockName);
        log.Debug("owner: {0}", owner);
        log.Debug("mode: {0}", mode);
        log.Debug("timeout: {0}", timeout);
      }

      var lockQuery = new QueryBuilder(
        @"declare @res int
                  exec @res = sp_getapplock @Resource = '$lockName', @LockMode = '$lockMode', @LockOwner = '$lockOwner', @LockTimeout = $lockTimeout
                  select @res
                ");
      // The name is placed inside a quoted literal in the template, so its single quotes are
      // doubled first. Mode and owner come from the fixed mappings below.
      lockQuery.AddParameter("$lockName", EscapeSqlLiteral(lockName));
      lockQuery.AddParameter("$lockMode", GetDbApplicationLockModeString(mode));
      lockQuery.AddParameter("$lockOwner", GetDbApplicationLockOwnerString(owner));
      // SharedNoWait is sent as Shared with a timeout of 0, so the request returns at once instead
      // of waiting while the lock is held.
      lockQuery.AddParameter("$lockTimeout", (mode == DbLockMode.SharedNoWait ? 0 : timeout).ToString());

      var lockResult = connection.GetScalarQueryResult<Int32>(lockQuery.GetParametrizedQuery());
      // A result of 0 or more means the lock was granted. Negative codes, such as -1 for a
      // timeout, become the exception, and isLockSet stays false.
      if (lockResult < 0)
      {
        throw new DbApplicationLockException(lockResult);
      }

      isLockSet = true;
    }

    public String LockName
    {
      get
      {
        return lockName;
      }
    }

    public DbLockMode Mode
    {
      get
      {
        return mode;
      }
    }

    public DbLockOwner Owner
    {
      get
      {
        return owner;
      }
    }

    public void ReleaseLock()
    {
      if (!isLockSet || connection.State != ConnectionState.Open)
        return;

      var unlockQuery = new QueryBuilder(
        @"declare @res int
                  exec @res = sp_releaseapplock @Resource = '$lockName', @LockOwner = '$lockOwner'
                  select @res
                ");
      unlockQuery.AddParameter("$lockName", EscapeSqlLiteral(lockName));
      unlockQuery.AddParameter("$lockOwner", GetDbApplicationLockOwnerString(owner));

      // Only a SqlException is caught and logged, and the release result is not checked. isLockSet
      // is cleared either way.
      try
      {
        connection.GetScalarQueryResult<Int32>(unlockQuery.GetParametrizedQuery());
      }
      catch (SqlException e)
      {
        log.InfoException("release application lock failed!", e);
      }

      isLockSet = false;
    }

    #endregion

    private static String EscapeSqlLiteral(String value)
    {
      // Doubles each single quote, so a'b becomes a''b; null is returned as null.
      return value == null ? null : value.Replace("'", "''");
    }

    private static String GetDbApplicationLockModeString(DbLockMode mode)
    {
      switch (mode)
      {
        case DbLockMode.Exclusive:
          return "Exclusive";
        case DbLockMode.Shared:
        // The no-wait mode differs only in the timeout chosen in SetLock, not in the mode string.
        case DbLockMode.SharedNoWait:
          return "Shared";
        case DbLockMode.IntentExclusive:
          return "IntentExclusive";
        case DbLockMode.IntentShared:
          return "IntentShared";
        case DbLockMode.Update:
          return "Update";
      }

      throw new ArgumentOutOfRangeException("mode");
    }

    private static String GetDbApplicationLockOwnerString(DbLockOwner owner)
    {
      switch (owner)
      {
        case DbLockOwner.Session:
          return "Session";

        case DbLockOwner.Transaction:
          return "Transaction";
      }

      throw new ArgumentOutOfRangeException("owner");
    }
  }
}
