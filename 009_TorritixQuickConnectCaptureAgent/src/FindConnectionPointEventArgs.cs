namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;

  using Torritix.QuickConnect.UnifiedConnectorModel;

  /// <summary>
  /// Represents the event that is raised if the searching for ConnectionPoints
  /// resulted in error.
  /// </summary>
  internal class FindConnectionPointEventArgs : EventArgs
  {
    /// <summary>
    /// <see cref="ConnectionPointDescription"/>
    /// </summary>
    public IConnectionPointDescription ConnectionPointDescription { get; private set; }

    /// <summary>
    /// The exception's message.
    /// </summary>
    public String ErrorMessage { get; private set; }

    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="connectionPointDescription"><see cref="ConnectionPointDescription"/></param>
    public FindConnectionPointEventArgs(IConnectionPointDescription connectionPointDescription)
      : this(connectionPointDescription, null)
    {
    }

    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="connectionPointDescription"><see cref="ConnectionPointDescription"/></param>
    /// <param name="errorMessage"><see cref="ErrorMessage"/></param>
    public FindConnectionPointEventArgs(IConnectionPointDescription connectionPointDescription, string errorMessage)
    {
      // Null is accepted here, but the event log handler dereferences it without a check.
      this.ConnectionPointDescription = connectionPointDescription;
      // Null means the connection point was selected; a non-null value means it was skipped, which
      // is logged as a warning.
      this.ErrorMessage = errorMessage;
    }
  }
}
