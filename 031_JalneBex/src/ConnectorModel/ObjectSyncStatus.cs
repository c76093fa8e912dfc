/*
 * Holds the sync status of one SystemEntry, pairing the entry with a status type and an optional
 * error message for UI bindings. Both constructors pass through the three-argument one, and the
 * private setters fix every value once it is built.
 */
using System;

namespace JalneBex.ConnectorModel
{
  /// <summary>
  ///   Model for publishing synchronization status of object to UI bindings
  /// </summary>
  public class ObjectSyncStatus
  {
    private SystemEntry _object;
    private SyncStatusType _statuType;
    private String _errorMessage;

    /// <summary>
    /// Leaves ErrorMessage null, for statuses that carry no error text.
    /// </summary>
    public ObjectSyncStatus(SystemEntry sourceObject, SyncStatusType statusType)
      : this(sourceObject, statusType, null)
    {}

    public ObjectSyncStatus(SystemEntry sourceObject, SyncStatusType statusType, String errorMessage)
    {
      Object = sourceObject;
      StatusType = statusType;
      ErrorMessage = errorMessage;
    }

    public SystemEntry Object
    {
      get { return _object; }
      private set { _object = value; }
    }
    public SyncStatusType StatusType
    {
      get { return _statuType; }

      private set { _statuType = value; }
    }
    public String ErrorMessage
    {
      get { return _errorMessage; }
      private set { _errorMessage = value; }
    }
  }
}
