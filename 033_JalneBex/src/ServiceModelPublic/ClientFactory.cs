/*
 * Builds the five service clients, each from a caller-given Binding and EndpointAddress passed
 * straight to that client's matching constructor, so no configuration file is read. The methods
 * are virtual, letting a derived factory return other instances of these client types.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace JalneBex.ServiceModelPublic
{
  public class ClientFactory
  {
    public virtual QCWorkflowServiceClient CreateQCWorkflowService(Binding binding, EndpointAddress endpointAddress)
    {
      return new QCWorkflowServiceClient(binding, endpointAddress);
    }

    public virtual QCSyncHistoryReaderClient CreateQCSyncHistoryReader(Binding binding, EndpointAddress endpointAddress)
    {
      return new QCSyncHistoryReaderClient(binding, endpointAddress);
    }

    public virtual QCObjectsReaderClient CreateQCObjectsReader(Binding binding, EndpointAddress endpointAddress)
    {
      return new QCObjectsReaderClient(binding, endpointAddress);
    }

    public virtual QCConfigurationServiceClient CreateQCConfigurationService(Binding binding, EndpointAddress endpointAddress)
    {
      return new QCConfigurationServiceClient(binding, endpointAddress);
    }

    /// <summary>
    /// Unlike its four siblings, this method's name keeps the Client suffix.
    /// </summary>
    public virtual QCPasswordSyncServiceClient CreateQCPasswordSyncServiceClient(Binding binding, EndpointAddress endpointAddress)
    {
      return new QCPasswordSyncServiceClient(binding, endpointAddress);
    }
  }
}
