namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;
  using System.Diagnostics;

  using Torritix.QuickConnect.ServerCommon;
  using static Torritix.QuickConnect.EventLogging.LogProviders;

  using CategoryIds = Torritix.QuickConnect.EventLogging.CategoryIds;

  using NLog;

  /// <summary>
  /// Manages the service to event log interaction.<para/>
  /// <para/>
  /// Application can register for
  /// the different events <see cref="IEventLogManager"/> offers and
  /// create NT Event Log messages based upoon the service operation
  /// state.
  /// </summary>
  internal class EventLogManager : IEventLogManager
  {
    /// <summary>
    /// Registers to the services' startup, shutdown events
    /// and reports back into the NT Event Log via <see cref="QCEventLog"/> utility.
    /// </summary>
    /// <param name="sender">Represents the sender of the <see cref="ServiceExecutionEventArgs"/></param>
    /// <param name="eventArgs"><see cref="ServiceExecutionEventArgs"/></param>
    public void ServiceExecutionProgress(Object sender, ServiceExecutionEventArgs eventArgs)
    {
      // The version, platform, OS version and user name are collected for every stage, even though
      // only Started and Failed write them.
      string productVersionWithBuildAndRevisionNumber = SolutionWideGlobals.ProductVersionWithBuildAndRevisionNumber;
      string OsPlattform = Environment.OSVersion.Platform.ToString();
      string OsVersion = Environment.OSVersion.VersionString;
      string UserName = Environment.UserName;

      try
      {
        // Stages other than Started, Stopped and Failed write nothing.
        switch (eventArgs.ExecutionStage)
        {
          case ServiceExecutionStage.Started:
            QCEventLog.WriteCaptureAgentServiceStartedEvent(
              CategoryIds.CaptureAgentService,
              EventLogEntryType.Information,
              productVersionWithBuildAndRevisionNumber,
              OsPlattform,
              OsVersion,
              UserName
              );
            break;
          case ServiceExecutionStage.Stopped:
            QCEventLog.WriteCaptureAgentServiceStoppedEvent(
              CategoryIds.CaptureAgentService,
              EventLogEntryType.Information
              );
            break;
          case ServiceExecutionStage.StartingFailed:
            var message = eventArgs.Message;
            QCEventLog.WriteCaptureAgentServiceCriticalErrorOnServiceStartOccurredEvent(
              CategoryIds.CaptureAgentService,
              EventLogEntryType.Error,
              productVersionWithBuildAndRevisionNumber,
              OsPlattform,
              OsVersion,
              UserName,
              message
              );
            break;
        }
      }
      catch (Exception exp)
      {
        // Event log failures are only sent to NLog, so a broken event source never disturbs the
        // service that raised the event.
        log.ErrorException("Failed!", exp);
      }
    }

    /// <summary>
    /// Invoked once a ConnectionPoint has been found or skipped due
    /// to an error ocurred during the search.
    /// </summary>
    /// <param name="sender">Represents the sender of the <see cref="FindConnectionPointEventArgs"/></param>
    /// <param name="eventArgs"><see cref="FindConnectionPointEventArgs"/></param>
    public void ConnectionPointSearching(Object sender, FindConnectionPointEventArgs eventArgs)
    {
      try
      {
        // A null ErrorMessage marks success. An empty string still counts as an error and produces
        // a warning entry.
        if (null == eventArgs.ErrorMessage)
        {
          QCEventLog.WriteCaptureAgentServiceConnectionPointSelectedEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Information,
            eventArgs.ConnectionPointDescription.ReplicationGroupId,
            eventArgs.ConnectionPointDescription.Site,
            eventArgs.ConnectionPointDescription.QuickConnectServiceDNSName,
            eventArgs.ConnectionPointDescription.ServiceURL,
            eventArgs.ConnectionPointDescription.ServiceId
            );
        }
        else
        {
          QCEventLog.WriteCaptureAgentServiceConnectionPointSkippedEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Warning,
            eventArgs.ConnectionPointDescription.ReplicationGroupId,
            eventArgs.ConnectionPointDescription.Site,
            eventArgs.ConnectionPointDescription.QuickConnectServiceDNSName,
            eventArgs.ConnectionPointDescription.ServiceURL,
            eventArgs.ConnectionPointDescription.ServiceId,
            eventArgs.ErrorMessage
            );
        }
      }
      catch (Exception exp)
      {
        // Swallowed for the same reason as in ServiceExecutionProgress.
        log.ErrorException("Failed!", exp);
      }
    }

    /// <summary>
    /// Invokeds everytime the Capture Agent accesses a ConnectionPoint, independent of if
    /// a ConnectionPoint has been found or skipped due an error.
    /// </summary>
    /// <param name="sender">Represents the sender of the <see cref="ProcessingPasswordEventArgs"/></param>
    /// <param name="eventArgs"><see cref="ProcessingPasswordEventArgs"/></param>
    public void ProcessingPassword(Object sender, ProcessingPasswordEventArgs eventArgs)
    {
      try
      {
        // As for connection points, success and failure are distinguished only by whether
        // ErrorMessage is null; the failed entry is written as Error, not Warning.
        if (null == eventArgs.ErrorMessage)
        {
          QCEventLog.WriteCaptureAgentServiceProcessingPasswordEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Information,
            eventArgs.ConnectionPointDescription.ReplicationGroupId,
            eventArgs.ConnectionPointDescription.Site,
            eventArgs.ConnectionPointDescription.QuickConnectServiceDNSName,
            eventArgs.ConnectionPointDescription.ServiceURL,
            eventArgs.ConnectionPointDescription.ServiceId
            );
        }
        else
        {
          QCEventLog.WriteCaptureAgentServiceProcessingPasswordFailedEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Error,
            eventArgs.ConnectionPointDescription.ReplicationGroupId,
            eventArgs.ConnectionPointDescription.Site,
            eventArgs.ConnectionPointDescription.QuickConnectServiceDNSName,
            eventArgs.ConnectionPointDescription.ServiceURL,
            eventArgs.ConnectionPointDescription.ServiceId,
            eventArgs.ErrorMessage
            );
        }
      }
      catch (Exception exp)
      {
        log.ErrorException("Failed!", exp);
      }
    }

    /// <summary>
    /// Invokes in case the capture agent queues hashes into HashManager or fails.
    /// </summary>
    /// <param name="sender">Represents the sender of the <see cref="PasswordHashManagerEventArgs"/></param>
    /// <param name="eventArgs"><see cref="PasswordHashManagerEventArgs"/></param>
    public void PasswordHashManagerOperation(Object sender, PasswordHashManagerEventArgs eventArgs)
    {
      try
      {
        // The operation goes to the log as its enum name via ToString.
        if (null == eventArgs.ErrorMessage)
        {
          QCEventLog.WriteCaptureAgentServicePasswordHashManagerEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Information,
            eventArgs.Operation.ToString(),
            eventArgs.ObjectGuid,
            eventArgs.RemoteAddress
            );
        }
        else
        {
          QCEventLog.WriteCaptureAgentServicePasswordHashManagerFailedEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Error,
            eventArgs.Operation.ToString(),
            eventArgs.ObjectGuid,
            eventArgs.RemoteAddress,
            eventArgs.ErrorMessage
            );
        }
      }
      catch (Exception exp)
      {
        log.ErrorException("Failed!", exp);
      }
    }

    /// <summary>
    /// Inkoved in case the capture agent tries to modify SIDHistory on the directory entry.
    /// </summary>
    /// <param name="sender">Represents the sender of the <see cref="SidHistoryOperationEventArgs"/></param>
    /// <param name="eventArgs"><see cref="SidHistoryOperationEventArgs"/></param>
    public void SidHistoryOperation(Object sender, SidHistoryOperationEventArgs eventArgs)
    {
      try
      {
        if (null == eventArgs.ErrorMessage)
        {
          // Sids is passed through as given, so it may be null on success.
          QCEventLog.WriteCaptureAgentServiceSidHistoryEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Information,
            eventArgs.Operation.ToString(),
            eventArgs.ObjectGuid,
            eventArgs.Sids,
            eventArgs.RemoteAddress
            );
        }
        else
        {
          QCEventLog.WriteCaptureAgentServiceSidHistoryFailedEvent(
            CategoryIds.PasswordSyncManagement,
            EventLogEntryType.Error,
            eventArgs.Operation.ToString(),
            eventArgs.ObjectGuid,
            eventArgs.Sids,
            eventArgs.RemoteAddress,
            eventArgs.ErrorMessage
            );
        }
      }
      catch (Exception exp)
      {
        log.ErrorException("Failed!", exp);
      }
    }

    #region Private Members
    /// <summary>
    /// Declared at the end of the class but static, so it is initialised before any handler runs.
    /// </summary>
    private static Logger log = LogManager.GetCurrentClassLogger();
    #endregion
  }
}
