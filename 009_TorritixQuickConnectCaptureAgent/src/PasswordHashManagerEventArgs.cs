namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;

  /// <summary>
  /// Represents the event that is raised if somethings bad happens when
  /// interacting with HashManager.
  /// </summary>
  internal class PasswordHashManagerEventArgs : EventArgs
  {
    /// <summary>
    /// The <see cref="PasswordHashManagerOperations">operation</see> the
    /// capture agent tried to execute.
    /// </summary>
    public PasswordHashManagerOperations Operation { get; private set; }

    /// <summary>
    /// The Guid of the directory entry the capture agent tried to sync
    /// the password hash from.
    /// </summary>
    public Guid ObjectGuid { get; private set; }

    /// <summary>
    /// An undetermined value. Usually the capture agent tries to
    /// determine an address from a LDAP path name, later used to
    /// share emulated counters accross multiple replication targets
    /// in a writeback environment.
    /// </summary>
    public String RemoteAddress { get; private set; }

    /// <summary>
    /// The exceptions' message.
    /// </summary>
    public String ErrorMessage { get; private set; }

    /// <summary>
    /// C'tor <see cref="ActiveDirectoryHelper.CallPasswordHashMethods"/>
    /// </summary>
    /// <param name="operation"><see cref="Operation"/></param>
    /// <param name="objectGuid"><see cref="ObjectGuid"/></param>
    /// <param name="remoteAddress"><see cref="RemoteAddress"/></param>
    public PasswordHashManagerEventArgs(PasswordHashManagerOperations operation, Guid objectGuid, String remoteAddress)
      : this(operation, objectGuid, remoteAddress, null)
    {
    }

    /// <summary>
    /// C'tor
    /// </summary>
    /// <param name="operation"><see cref="Operation"/></param>
    /// <param name="objectGuid"><see cref="ObjectGuid"/></param>
    /// <param name="remoteAddress"><see cref="RemoteAddress"/></param>
    /// <param name="errorMessage"><see cref="ErrorMessage"/></param>
    public PasswordHashManagerEventArgs(PasswordHashManagerOperations operation,
      Guid objectGuid, string remoteAddress, string errorMessage)
    {
      // Values are stored exactly as passed, and nothing is validated.
      this.Operation = operation;
      this.ObjectGuid = objectGuid;
      this.RemoteAddress = remoteAddress;
      // Handlers choose the Information or Error entry by whether this is null.
      this.ErrorMessage = errorMessage;
    }
  }
}
