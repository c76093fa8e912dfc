/*
 * Holds the two ways pending password requests are applied per connection. The new-request
 * strategy applies them at once, connection by connection. The failed-request strategy instead
 * starts a RequestApplierTimer per connection, creating it on first need and keeping it for reuse,
 * so failed requests are retried on that timer's period. Both strategies lock on themselves while
 * walking connections, check the operation's stop flag in their loops, and log a not-configured
 * database as a warning instead of failing.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Common.LongOperation;
using Torritix.QuickConnect.QcPasswordService.RequestAppliers;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Managers = Torritix.QuickConnect.Server.Managers;
using Providers = Torritix.QuickConnect.Server.Providers;
using static Torritix.QuickConnect.Server.Managers;
using static Torritix.QuickConnect.Server.Providers;
using NLog;

namespace Torritix.QuickConnect.QcPasswordService
{
  class ApplyNewRequestStrategy : IApplyRequestStrategy
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private RequestApplierManager requestApplierManager;

    public ApplyNewRequestStrategy(RequestApplierManager requestApplierManager)
    {
      this.requestApplierManager = requestApplierManager;
    }

    public void ApplyRequests(LongOperation lo)
    {
      log.Debug("{");
      try
      {
        lock (this)
        {
          // The stop flag is checked after logging each connection but before applying, so a stop
          // leaves the remaining connections for a later call.
          foreach (var connectionId in PasswordStorageManager.GetConnectionsRequiresNewOperation())
          {
            log.Debug("Where are pending new operations for Connection {0}", connectionId);
            if (lo.ShouldStop)
            {
              break;
            }
            requestApplierManager.ApplyNewRequests(connectionId);
          }
        }
      }
      catch (QcProjects.Exceptions.DbNotConfiguredException ex)
      {
        log.WarnException("DB is not configured currently", ex);
      }
      finally
      {
        log.Debug("}");
      }
    }

    /// <summary>
    /// Applies requests for one connection without taking the lock or checking the stop flag.
    /// </summary>
    public void ApplyRequests(LongOperation lo, Guid connectionId)
    {
      log.Debug("{");
      try
      {
        requestApplierManager.ApplyNewRequests(connectionId);
      }
      catch (QcProjects.Exceptions.DbNotConfiguredException ex)
      {
        log.WarnException("DB is not configured currently", ex);
      }
      finally
      {
        log.Debug("}");
      }
    }
  }

  class ApplyFailedRequestStrategy : IApplyRequestStrategy
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private RequestApplierManager requestApplierManager;
    /// <summary>
    /// One timer per connection id; entries are added but never removed, and Close closes them
    /// without clearing the map.
    /// </summary>
    private Dictionary<Guid, RequestApplierTimer> timers = new Dictionary<Guid, RequestApplierTimer>();

    public ApplyFailedRequestStrategy(RequestApplierManager requestApplierManager)
    {
      this.requestApplierManager = requestApplierManager;
    }

    /// <summary>
    /// Closes every timer under the same lock used when adding them, so no timer is added while the
    /// close is in progress.
    /// </summary>
    public void Close()
    {
      lock (this)
      {
        foreach (var timer in timers.Values)
        {
          timer.Close();
        }
      }
    }

    public void ApplyRequests(LongOperation lo)
    {
      log.Debug("{");
      try
      {
        // Uses the same lock as Close and the single-connection overload, so two threads never
        // change the timers map at once.
        lock (this)
        {
          foreach (var connectionId in PasswordStorageManager.GetConnectionsRequiresFailedOperation())
          {
            log.Debug("Where are pending failed operations for Connection {0}", connectionId);
            if (lo.ShouldStop)
            {
              break;
            }
            RequestApplierTimer timer;
            // Reusing an existing timer keeps at most one timer per connection, however often
            // failures are reported.
            if (!timers.TryGetValue(connectionId, out timer))
            {
              timer = new RequestApplierTimer(connectionId, requestApplierManager);
              timers.Add(connectionId, timer);
            }
            timer.StartTimer();
          }
        }
      }
      catch (QcProjects.Exceptions.DbNotConfiguredException ex)
      {
        log.WarnException("DB is not configured currently", ex);
      }
      finally
      {
        log.Debug("}");
      }
    }

    public void ApplyRequests(LongOperation lo, Guid connectionId)
    {
      log.Debug("{");
      try
      {
        lock (this)
        {
          RequestApplierTimer timer;
          if (!timers.TryGetValue(connectionId, out timer))
          {
            timer = new RequestApplierTimer(connectionId, requestApplierManager);
            timers.Add(connectionId, timer);
          }
          timer.StartTimer();
        }
      }
      catch (QcProjects.Exceptions.DbNotConfiguredException ex)
      {
        log.WarnException("DB is not configured currently", ex);
      }
      finally
      {
        log.Debug("}");
      }
    }

    /// <summary>
    /// Runs each known timer's action now, through ForceApply, instead of waiting for its period; a
    /// stop request skips the remaining timers.
    /// </summary>
    public void ForceApplyRequests(LongOperation lo)
    {
      log.Debug("{");
      try
      {
        lock (this)
        {
          foreach (var timer in timers.Values)
          {
            if (lo.ShouldStop)
            {
              break;
            }
            timer.ForceApply();
          }
        }
      }
      finally
      {
        log.Debug("}");
      }
    }
  }
}
