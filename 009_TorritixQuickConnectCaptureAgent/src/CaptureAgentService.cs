namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;
  using System.ServiceProcess;

  using PasswordFilterStandIn;

  using Torritix.QuickConnect.ServerCommon;

  /// <summary>
  /// The capture agent's service: hands each password the domain controller's password filter captures to the
  /// <see cref="PasswordEventProcessor"/>, and reports its stages and the passwords' processing to the event log.
  /// </summary>
  internal class CaptureAgentService : ServiceBase
  {
    private PasswordFilter passwordFilter;

    public CaptureAgentService()
    {
      this.ServiceName = "CaptureAgentService";
    }

    public event EventHandler<ServiceExecutionEventArgs> ExecutionProgress;

    protected override void OnStart(string[] args)
    {
      var eventLogManager = new EventLogManager();
      this.ExecutionProgress += eventLogManager.ServiceExecutionProgress;
      try
      {
        var processor = new PasswordEventProcessor();
        processor.Subscribe(eventLogManager);
        this.passwordFilter = new PasswordFilter((utcTime, objectGuid, objectType, password) => processor.ProcessPassword(utcTime, objectGuid, objectType, password));
        this.OnExecutionProgress(new ServiceExecutionEventArgs(ServiceExecutionStage.Started));
      }
      catch (Exception ex)
      {
        this.OnExecutionProgress(new ServiceExecutionEventArgs(ServiceExecutionStage.StartingFailed, ex.Message));
        throw;
      }
    }

    protected override void OnStop()
    {
      if (this.passwordFilter != null)
      {
        this.passwordFilter.Dispose();
        this.passwordFilter = null;
      }

      this.OnExecutionProgress(new ServiceExecutionEventArgs(ServiceExecutionStage.Stopped));
      this.ExitCode = 0;
    }

    private void OnExecutionProgress(ServiceExecutionEventArgs eventArgs)
    {
      var handler = this.ExecutionProgress;
      if (handler != null)
      {
        handler(this, eventArgs);
      }
    }
  }
}
