/*
 * Retries one connection's failed password requests on a fixed period: each tick of the wrapped
 * SimpleTimer calls ApplyFailedRequests for that connection. StartTimer starts it, ForceApply
 * triggers the action immediately through the timer, and Close ends it.
 */
using System;
using Torritix.QuickConnect.Common.Tools;
using Torritix.QuickConnect.QcPasswordService.RequestAppliers;
using Managers = Torritix.QuickConnect.Server.Managers;
using Providers = Torritix.QuickConnect.Server.Providers;
using static Torritix.QuickConnect.Server.Managers;
using static Torritix.QuickConnect.Server.Providers;
using NLog;

namespace Torritix.QuickConnect.QcPasswordService
{
  class RequestApplierTimer
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private Guid connectionId;
    private RequestApplierManager requestApplierManager;
    private SimpleTimer timer;

    /// <summary>
    /// Read when the instance is created, so a later change to the setting affects only timers
    /// created afterwards, not ones already held by the strategy.
    /// </summary>
    private TimeSpan applyPeriod = Managers.PasswordSettingsManager.FailedRequestSpreadTimeSpan;

    public RequestApplierTimer(Guid connectionId, RequestApplierManager requestApplierManager)
    {
      log.Debug("{");
      try
      {
        this.connectionId = connectionId;
        this.requestApplierManager = requestApplierManager;
        timer = new SimpleTimer(TimerAction, applyPeriod, false);
        log.Debug("Use RequestApplierTimer period={0}(seconds)", applyPeriod.TotalSeconds);
      }
      finally
      {
        log.Debug("}");
      }
    }

    public void StartTimer()
    {
      timer.Start();
    }

    public void ForceApply()
    {
      timer.ForceExecuteAction();
    }

    public void Close()
    {
      timer.Close();
    }

    private void TimerAction()
    {
      log.Debug("In Timer proc for connection {0}", connectionId);
      requestApplierManager.ApplyFailedRequests(connectionId);
    }
  }
}
