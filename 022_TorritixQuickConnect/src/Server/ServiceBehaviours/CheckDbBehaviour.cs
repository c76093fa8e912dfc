/*
 * Stops a WCF service from running any operation while its database is unavailable. As a service
 * behavior, it registers itself as a message inspector on every endpoint of the host. Each
 * incoming request is then checked against ServiceEnvironment before dispatch. The extension
 * element lets service configuration attach the behavior by type.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.Server.ServiceEnvironments;

namespace Torritix.QuickConnect.Server.ServiceBehaviours
{
    internal class CheckDbBehaviour : IServiceBehavior, IDispatchMessageInspector
    {
        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }


        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // One inspector instance, this behavior, is shared by every endpoint dispatcher of
            // every channel dispatcher, so each request to the host passes through
            // AfterReceiveRequest.
            foreach (ChannelDispatcher cDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpointDispatcher in cDispatcher.Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
                }
            }
        }


        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        #endregion


        #region IDispatchMessageInspector Members

        /// <summary>
        /// Runs before the operation is invoked. Throwing here means the operation never executes.
        /// The exception text is the resource message followed, on a new line, by the detail
        /// message ServiceEnvironment holds.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (!ServiceEnvironment.Instance.DbIsAvailable)
            {
                throw new InvalidOperationException(
                        ErrorStrings.DbNotAvailable + Environment.NewLine + ServiceEnvironment.Instance.DbNotAvailableMessage);
            }

            // No correlation state is needed, because BeforeSendReply does nothing with the reply.
            return null;
        }


        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        #endregion
    }


    internal class CheckDbBehaviourExtensionElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get
            {
                return typeof (CheckDbBehaviour);
            }
        }


        /// <summary>
        /// Called by WCF when the behavior is configured through this extension element; each call
        /// returns a new behavior instance.
        /// </summary>
        protected override object CreateBehavior()
        {
            return new CheckDbBehaviour();
        }
    }
}
