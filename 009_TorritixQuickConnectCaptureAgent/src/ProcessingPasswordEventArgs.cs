namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;

  using Torritix.QuickConnect.UnifiedConnectorModel;

  /// <summary>
  /// Represents the event that is raised everytime a ConnectionPoint is accessed.
  /// </summary>
  internal class ProcessingPasswordEventArgs : EventArgs
  {
    /// <summary>
    /// <see cref="ConnectionPointDescription"/>
    /// </summary>
    public IConnectionPointDescription ConnectionPointDescription { get; private set; }

    /// <summary>
    /// Indicates a configuration mishap or failing to connect to a Quick Connect
    /// backend server. Contains the exceptions' message.
    /// </summary>
    public String ErrorMessage { get; private set; }

    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="connectionPointDescription"><see cref="ConnectionPointDescription"/></param>
    public ProcessingPasswordEventArgs(IConnectionPointDescription connectionPointDescription)
      : this(connectionPointDescription, null)
    {
    }

    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="connectionPointDescription"><see cref="ConnectionPointDescription"/></param>
    /// <param name="errorMessage"><see cref="ErrorMessage"/></param>
    public ProcessingPasswordEventArgs(IConnectionPointDescription connectionPointDescription, string errorMessage)
    {
      // Null is accepted here, but the event log handler reads its fields unconditionally.
      this.ConnectionPointDescription = connectionPointDescription;
      // Null means success; any other value is logged as a processing failure with Error severity.
      this.ErrorMessage = errorMessage;
    }
  }
}
