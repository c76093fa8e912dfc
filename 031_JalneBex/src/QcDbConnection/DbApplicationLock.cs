/*
 * Takes and releases a named SQL Server application lock on one connection by running
 * sp_getapplock and sp_releaseapplock. The shorter constructors chain down to the five-argument
 * one, filling in Exclusive mode, Session owner and a timeout of -1. SetLock fills the query's
 * placeholders, runs it and reads back the integer result code. The isLockSet flag links the two
 * calls: SetLock refuses to run twice, and ReleaseLock, which Dispose calls, does nothing unless a
 * lock was set.
 */
using System;
using JalneBex.QcProjects.TableManagers;
using NLog;
using System.Data;
using System.Data.SqlClient;

namespace JalneBex.QcDbConnection
{
  internal class DbApplicationLock : IQcDbLock, IDisposable
  {
    static readonly Logger log = LogManager.GetCurrentClassLogger();
    private readonly IQcDbConnection connection;
    private readonly string lockName;
    private readonly DbLockOwner owner;
    private readonly DbLockMode mode;
    private readonly int timeout;

    public DbApplicationLock(IQcDbConnection connection, string lockName)
      : this(connection, lockName, DbLockMode.Exclusive)
    {
    }

    public DbApplicationLock(IQcDbConnection connection, string lockName, DbLockMode mode)
      : this(connection, lockName, mode, DbLockOwner.Session)
    {
    }

    public DbApplicationLock(IQcDbConnection connection, string lockName, DbLockMode mode, int timeout)
      : this(connection, lockName, mode, DbLockOwner.Session, timeout)
    {
    
    }

    public DbApplicationLock(IQcDbConnection connection, string lockName, DbLockMode mode, DbLockOwner owner)
      : this(connection, lockName, mode, owner, -1)
    {
    }

    /// <summary>
    /// Values are stored as given; a caller that gives no timeout gets -1 from the shorter
    /// overloads, which sp_getapplock reads as waiting without limit.
    /// </summary>
    public DbApplicationLock(IQcDbConnection connection, string lockName, DbLockMode mode, DbLockOwner owner, int timeout)
    {
      this.connection = connection;
      this.lockName = lockName;
      this.owner = owner;
      this.mode = mode;
      this.timeout = timeout;
    }

    /// <summary>
    /// Set only after a lock is granted and cleared by ReleaseLock, so a second SetLock before a
    /// release throws.
    /// </summary>
    bool isLockSet = false;

    public void Dispose()
    {
      ReleaseLock();
    }

    public void SetLock()
    {
      if (isLockSet) throw new InvalidOperationException("Lock is already set");
      if (log.IsDebugEnabled)
      {
        log.Debug("DbApplicationLock.SetLock()");
        log.Debug("lockName: {0}", lockName);
        log.Debug("owner: {0}", owner);
        log.Debug("mode: {0}", mode);
        log.Debug("timeout: {0}", timeout);
      }

      // AddParameter fills the dollar placeholders below, and the final select returns the
      // procedure's result code as the scalar that GetScalarQueryResult reads.
      var query = new QueryBuilder(
        @"declare @res int
                  exec @res = sp_getapplock @Resource = '$lockName', @LockMode = '$lockMode', @LockOwner = '$lockOwner', @LockTimeout = $lockTimeout
                  select @res
                ");
      query.AddParameter("$lockName", lockName);
      query.AddParameter("$lockMode", GetDbApplicationLockModeString(mode));
      query.AddParameter("$lockOwner", GetDbApplicationLockOwnerString(owner));
      query.AddParameter("$lockTimeout", timeout.ToString()); 
      var result =  connection.GetScalarQueryResult<int>(query.GetParametrizedQuery());
      
      // sp_getapplock returns zero or a positive code when the lock is granted and a negative code
      // when it is not, so only negative codes throw, and isLockSet stays false.
      if (result < 0)
      {
        throw new DbApplicationLockException(result);
      }

      isLockSet = true;
    }

    public string LockName
    {
      get { return lockName; }
    }

    public DbLockMode Mode
    {
      get { return mode; }
    }

    public DbLockOwner Owner
    {
      get { return owner; }
    }

    public void ReleaseLock()
    {
      // Returning early means Dispose does nothing after a failed or missing SetLock, and a second
      // call does nothing either.
      if (!isLockSet || connection.State != ConnectionState.Open)
        return;
      var query = new QueryBuilder(
  @"declare @res int
                  exec @res = sp_releaseapplock @Resource = '$lockName', @LockOwner = '$lockOwner'
                  select @res
                ");
      query.AddParameter("$lockName", lockName);
      query.AddParameter("$lockOwner", GetDbApplicationLockOwnerString(owner));
      // Only a SqlException is caught and logged, so isLockSet is still cleared. Any other
      // exception propagates and leaves the flag set.
      try
      {
        var result = connection.GetScalarQueryResult<int>(query.GetParametrizedQuery());
      }
      catch (SqlException ex)
      {
        log.InfoException("release application lock failed!", ex);
      }
      isLockSet = false;
    }

    /// <summary>
    /// Gives the mode names that sp_getapplock accepts. An unmapped value throws before any query
    /// is sent.
    /// </summary>
    private static string GetDbApplicationLockModeString(DbLockMode mode)
    {
      switch (mode)
      {
        case DbLockMode.Exclusive:
          return "Exclusive";
        case DbLockMode.Shared:
          return "Shared";
        case DbLockMode.IntentExclusive:
          return "IntentExclusive";
        case DbLockMode.IntentShared:
          return "IntentShared";
        case DbLockMode.Update:
          return "Update";
        default:
          throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Gives the owner names the procedures accept. Any other value throws.
    /// </summary>
    private static string GetDbApplicationLockOwnerString(DbLockOwner owner)
    {
    switch(owner){
      case DbLockOwner.Session: 
        return "Session";
      case DbLockOwner.Transaction:
        return "Transaction";
      default:
        throw new NotImplementedException();
      }
    }
  }
}
