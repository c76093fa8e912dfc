namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;

  /// <summary>
  /// Represents the event that is raised if processing a SIDHistory operation resulted
  /// in an error.
  /// </summary>
  internal class SidHistoryOperationEventArgs : EventArgs
  {
    /// <summary>
    /// The Operation the capture agent tried to action.
    /// </summary>
    public SidHistoryOperations Operation { get; private set; }

    /// <summary>
    /// ObjectGuid of the directory entry, the capture agent tried to process.
    /// </summary>
    public Guid ObjectGuid { get; private set; }

    /// <summary>
    /// Indicates the <see cref="SidHistoryOperations.Add"/> and
    /// <see cref="SidHistoryOperations.Remove"/> failures. <para/>
    /// <para/>
    /// Eventually contains a list of SIDs that caused the error.
    /// </summary>
    public String[] Sids { get; private set; }

    /// <summary>
    /// Indicates <see cref="SidHistoryOperations.Roundtrip"/> failures.<para/>
    /// <para/>
    /// Usually contains the value of SIDHistory on the directory entry.
    /// </summary>
    public String RemoteAddress { get; private set; }

    /// <summary>
    /// The exceptions' message.
    /// </summary>
    public String ErrorMessage { get; private set; }

    /// <summary>
    /// C'tor <see cref="SidHistoryOperationEventArgs(SidHistoryOperations, Guid, String[], String, String)"/>
    /// </summary>
    /// <param name="operation"><see cref="Operation"/></param>
    /// <param name="objectGuid"><see cref="ObjectGuid"/></param>
    /// <param name="sids"><see cref="Sids"/></param>
    /// <param name="remoteAddress"><see cref="RemoteAddress"/></param>
    public SidHistoryOperationEventArgs(SidHistoryOperations operation, Guid objectGuid, String[] sids, String remoteAddress)
      : this(operation, objectGuid, sids, remoteAddress, null)
    {
    }

    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="operation"><see cref="Operation"/></param>
    /// <param name="objectGuid"><see cref="ObjectGuid"/></param>
    /// <param name="sids"><see cref="Sids"/></param>
    /// <param name="remoteAddress"><see cref="RemoteAddress"/></param>
    /// <param name="errorMessage"><see cref="ErrorMessage"/></param>
    public SidHistoryOperationEventArgs(SidHistoryOperations operation,
      Guid objectGuid, string[] sids, string remoteAddress, string errorMessage)
    {
      // All values are stored exactly as passed, and null sids or addresses are accepted.
      this.Operation = operation;
      this.ObjectGuid = objectGuid;
      this.Sids = sids;
      this.RemoteAddress = remoteAddress;
      // Event log handlers treat a null here as success and any non-null value, including an empty
      // string, as failure.
      this.ErrorMessage = errorMessage;
    }
  }
}
