namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;
  using System.Collections.Generic;
  using System.ServiceModel;

  using Torritix.QuickConnect.ServiceModel.Internal;
  using Torritix.QuickConnect.UnifiedConnectorModel;

  /// <summary>
  /// The agent's path for one captured password: finds the connection points of the machine's
  /// domain, keeps the current ones, and hands the password to the password service of each
  /// replication group with the connection ids that group serves. Each step is reported through
  /// the events that the event log manager handles.
  /// </summary>
  internal class PasswordEventProcessor
  {
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    private readonly CaptureAgentEnvironment environment;
    private readonly ConnectionPointManager connectionPointManager;
    private readonly Func<string, IQcPasswordService> passwordServiceFactory;

    public PasswordEventProcessor(CaptureAgentEnvironment environment,
                                  ConnectionPointManager connectionPointManager,
                                  Func<string, IQcPasswordService> passwordServiceFactory)
    {
      this.environment = environment;
      this.connectionPointManager = connectionPointManager;
      this.passwordServiceFactory = passwordServiceFactory;
    }

    public PasswordEventProcessor()
      : this(new CaptureAgentEnvironment(),
             new ConnectionPointManager(Managers.ConfigurationManager, new ConnectionPointHelper()),
             CreatePasswordServiceClient)
    {
    }

    public event EventHandler<FindConnectionPointEventArgs> ConnectionPointSearching;

    public event EventHandler<ProcessingPasswordEventArgs> ProcessingPassword;

    public void Subscribe(IEventLogManager eventLogManager)
    {
      this.ConnectionPointSearching += eventLogManager.ConnectionPointSearching;
      this.ProcessingPassword += eventLogManager.ProcessingPassword;
    }

    /// <summary>
    /// Sends the new password of the object (its objectGUID) to every current replication group;
    /// returns how many groups took it.
    /// </summary>
    public int ProcessPassword(DateTime utcTime, Guid objectGuid, string objectType, string password)
    {
      var current = new List<IConnectionPointDescription>();
      foreach (var cp in this.connectionPointManager.FindConnectionPoints(this.environment.BindingInfo, this.environment.DomainDn))
      {
        if (this.connectionPointManager.CheckConnectionPoint(cp))
        {
          current.Add(cp);
          this.Raise(this.ConnectionPointSearching, new FindConnectionPointEventArgs(cp));
        }
        else
        {
          this.Raise(this.ConnectionPointSearching, new FindConnectionPointEventArgs(cp, "The connection point was not updated within the configured time span."));
        }
      }

      int delivered = 0;
      foreach (var group in this.connectionPointManager.GetReplicationGroups(current))
      {
        var connectionPoint = group.ConnectionPoints[0];
        try
        {
          var client = this.passwordServiceFactory(group.Id.ServiceUrl);
          try
          {
            client.SyncPassword(utcTime, objectGuid.ToString("B"), objectType, password,
                                this.connectionPointManager.GetConnectionIdListForReplicationGroup(group));
          }
          finally
          {
            var disposable = client as IDisposable;
            if (disposable != null)
            {
              disposable.Dispose();
            }
          }

          delivered++;
          this.Raise(this.ProcessingPassword, new ProcessingPasswordEventArgs(connectionPoint));
        }
        catch (Exception ex)
        {
          log.WarnException("Can't deliver the password to " + group.Id.ServiceUrl, ex);
          this.Raise(this.ProcessingPassword, new ProcessingPasswordEventArgs(connectionPoint, ex.Message));
        }
      }

      return delivered;
    }

    private static IQcPasswordService CreatePasswordServiceClient(string serviceUrl)
    {
      return new QcPasswordServiceClient(new NetTcpBinding(), new EndpointAddress(serviceUrl));
    }

    private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
    {
      if (handler != null)
      {
        handler(this, args);
      }
    }
  }
}
