/*
 * Declares a session-bound contract for reading workflows page by page, and a client proxy that
 * forwards each operation unchanged over ClientBase's Channel. A caller gets a Guid from
 * CreateWorkflowsChannel and passes it with a page size to GetWorkflowsPage as often as needed. It
 * then hands the same Guid to CloseSyncHistoryChannel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using JalneBex.Common.Configuration;


namespace JalneBex.ServiceModelPublic
{
  /// <summary>
  /// SessionMode.Required makes WCF refuse, for this contract, any binding that cannot carry a
  /// session.
  /// </summary>
  [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCConfigurationServiceContract", SessionMode = SessionMode.Required)]
  public interface IQCConfigurationServiceContract
  {
    [OperationContract]
    Guid CreateWorkflowsChannel(string workflowNameFilter);

    [OperationContract]
    IList<Workflow> GetWorkflowsPage(Guid channelId, int pageSize);

    [OperationContract]
    bool CloseSyncHistoryChannel(Guid channelId);
  }

  public class QCConfigurationServiceClient : ClientBase<IQCConfigurationServiceContract>, IQCConfigurationServiceContract
  {
    /// <summary>
    /// The parameterless constructor takes the endpoint for this contract from the application
    /// configuration, and throws if there is none or more than one.
    /// </summary>
    public QCConfigurationServiceClient() { }

    public QCConfigurationServiceClient(string endpointConfigurationName) :
      base(endpointConfigurationName) { }

    public QCConfigurationServiceClient(string endpointConfigurationName, string remoteAddress) :
      base(endpointConfigurationName, remoteAddress) { }

    public QCConfigurationServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
      base(endpointConfigurationName, remoteAddress) { }

    public QCConfigurationServiceClient(Binding binding, EndpointAddress remoteAddress) :
      base(binding, remoteAddress) { }


    public Guid CreateWorkflowsChannel(string workflowNameFilter)
    {
      return Channel.CreateWorkflowsChannel(workflowNameFilter);
    }

    public IList<Workflow> GetWorkflowsPage(Guid channelId, int pageSize)
    {
      return Channel.GetWorkflowsPage(channelId, pageSize);
    }

    /// <summary>
    /// This operation takes the Guid from CreateWorkflowsChannel; its name matches the close
    /// operation in the other reader contracts.
    /// </summary>
    public bool CloseSyncHistoryChannel(Guid channelId)
    {
      return Channel.CloseSyncHistoryChannel(channelId);
    }
  }
}
