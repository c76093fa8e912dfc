namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;

  using Torritix.QuickConnect.ServerCommon;

  /// <summary>
  /// Represents the event that is raised if startup, shutdown or
  /// failing to startup are states of interest to ab application.
  /// </summary>
  internal class ServiceExecutionEventArgs : EventArgs
  {
    /// <summary>
    /// Readonly, set once by either constructor.
    /// </summary>
    private readonly ServiceExecutionStage serviceExecutionStage;

    /// <summary>
    /// The execution stage of the service <see cref="ServiceExecutionStage"/>
    /// </summary>
    public ServiceExecutionStage ExecutionStage
    {
      get
      {
        return this.serviceExecutionStage;
      }
    }

    /// <summary>
    /// The message of the service activity <see cref="message"/>
    /// </summary>
    public String Message
    {
      get
      {
        return this.message;
      }
    }

    /// <summary>
    /// Stays null when the single-argument constructor is used; the Failed handler then writes a
    /// null message.
    /// </summary>
    private readonly String message;

    /// <summary>
    /// ServiceExecutionEventArgs C'tor, with <see cref="ExecutionStage"/>
    /// as the only parameter.
    /// </summary>
    /// <param name="executionStage">Defines the execution state of a <see cref="CaptureAgentService"/></param>
    public ServiceExecutionEventArgs(ServiceExecutionStage executionStage)
    {
      // Message is left null, which suits the Started and Stopped stages, since they log no
      // message.
      this.serviceExecutionStage = executionStage;
    }

    /// <summary>
    /// ServiceExecutionEventArgs C'tor, with <see cref="ExecutionStage"/> and
    /// <see cref="Message"/> as parameters.
    /// </summary>
    /// <param name="executionStage">Defines the execution state of a <see cref="CaptureAgentService"/></param>
    /// <param name="message"><see cref="ServiceExecutionEventArgs.message"/></param>
    public ServiceExecutionEventArgs(ServiceExecutionStage executionStage, String message)
    {
      this.serviceExecutionStage = executionStage;
      this.message = message;
    }
  }
}
