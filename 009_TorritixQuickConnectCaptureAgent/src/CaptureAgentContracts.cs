namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;
  using System.Collections.Generic;

  using Torritix.QuickConnect.AdsiHelpers;
  using Torritix.QuickConnect.UnifiedConnectorModel;

  /// <summary>
  /// The agent's settings: a fixed list of connection points (null: find them in the directory)
  /// and how recently a connection point must have been updated to be used.
  /// </summary>
  internal interface IConfigurationManager
  {
    IList<IConnectionPointDescription> ConnectionPoints { get; }

    TimeSpan ConnectionPointUpdateTimeSpan { get; }
  }

  internal class ConfigurationManager : IConfigurationManager
  {
    public ConfigurationManager()
    {
      this.ConnectionPointUpdateTimeSpan = TimeSpan.FromDays(1);
    }

    public IList<IConnectionPointDescription> ConnectionPoints { get; set; }

    public TimeSpan ConnectionPointUpdateTimeSpan { get; set; }
  }

  /// <summary>
  /// The agent's shared managers.
  /// </summary>
  internal static class Managers
  {
    private static IConfigurationManager configurationManager = new ConfigurationManager();

    public static IConfigurationManager ConfigurationManager
    {
      get { return configurationManager; }
      set { configurationManager = value; }
    }
  }

  internal interface IConnectionPointHelper
  {
    List<IConnectionPointDescription> FindConnectionPointsInDomain(BindingInfo bindingInfo, string domainDn);
  }

  /// <summary>
  /// Handlers of the agent's events that report to the event log.
  /// </summary>
  internal interface IEventLogManager
  {
    void ServiceExecutionProgress(Object sender, ServiceExecutionEventArgs eventArgs);

    void ConnectionPointSearching(Object sender, FindConnectionPointEventArgs eventArgs);

    void ProcessingPassword(Object sender, ProcessingPasswordEventArgs eventArgs);

    void PasswordHashManagerOperation(Object sender, PasswordHashManagerEventArgs eventArgs);

    void SidHistoryOperation(Object sender, SidHistoryOperationEventArgs eventArgs);
  }

  internal enum PasswordHashManagerOperations
  {
    Enqueue,
    Dequeue
  }

  internal enum SidHistoryOperations
  {
    Add,
    Remove
  }

  /// <summary>
  /// Key of a replication group: the group id together with the service URL that serves it.
  /// </summary>
  internal sealed class ReplicationGroupIdWrapper : IEquatable<ReplicationGroupIdWrapper>
  {
    private ReplicationGroupIdWrapper(Guid replicationGroupId, string serviceUrl)
    {
      this.ReplicationGroupId = replicationGroupId;
      this.ServiceUrl = serviceUrl ?? string.Empty;
    }

    public Guid ReplicationGroupId { get; private set; }

    public string ServiceUrl { get; private set; }

    public static ReplicationGroupIdWrapper CreateReplicationGroupIdWrapper(Guid replicationGroupId, string serviceUrl)
    {
      return new ReplicationGroupIdWrapper(replicationGroupId, serviceUrl);
    }

    public bool Equals(ReplicationGroupIdWrapper other)
    {
      return other != null
             && this.ReplicationGroupId == other.ReplicationGroupId
             && string.Equals(this.ServiceUrl, other.ServiceUrl, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object obj)
    {
      return this.Equals(obj as ReplicationGroupIdWrapper);
    }

    public override int GetHashCode()
    {
      return this.ReplicationGroupId.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.ServiceUrl);
    }
  }

  /// <summary>
  /// The connection points of one service that share a replication group.
  /// </summary>
  internal class ReplicationGroup
  {
    public ReplicationGroup(ReplicationGroupIdWrapper id, IList<IConnectionPointDescription> connectionPoints)
    {
      this.Id = id;
      this.ConnectionPoints = connectionPoints;
    }

    public ReplicationGroupIdWrapper Id { get; private set; }

    public IList<IConnectionPointDescription> ConnectionPoints { get; private set; }
  }

  /// <summary>
  /// A stored password event waiting for the replication group it is sent to.
  /// </summary>
  internal class FileLink
  {
    public FileLink(ReplicationGroupIdWrapper replicationGroupIdWrapper)
    {
      this.ReplicationGroupIdWrapper = replicationGroupIdWrapper;
    }

    public ReplicationGroupIdWrapper ReplicationGroupIdWrapper { get; private set; }
  }
}
