/*
 * Wraps a WCF duplex channel to a service monitor, so callers can start and stop monitoring while
 * the service calls back into a local object. Every constructor hands its callback
 * InstanceContext, and any endpoint name, address or binding, to DuplexClientBase, which builds
 * the channel. The two operations then forward to that channel: failures when starting reach the
 * caller, while failures when stopping are dropped.
 */
using System;
using System.Security.Cryptography;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class QcServiceMonitorClient : DuplexClientBase<IQcServiceMonitor>, IQcServiceMonitor
    {

        /// <summary>
        /// The InstanceContext wraps the object that receives the service's callbacks; with no
        /// other argument, the endpoint is read from configuration.
        /// </summary>
        public QcServiceMonitorClient(InstanceContext callbackInstance)
            : base(callbackInstance)
        {
        }

        public QcServiceMonitorClient(InstanceContext callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        public QcServiceMonitorClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        public QcServiceMonitorClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Binding and address are supplied in code, so no endpoint configuration is read.
        /// </summary>
        public QcServiceMonitorClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// Start monitoring service
        /// </summary>
        public void StartMonitoring()
        {
            // Any exception from the channel is passed on, so callers learn that monitoring
            // failed to start.
            Channel.StartMonitoring();
        }

        /// <summary>
        /// Stop monitoring service
        /// </summary>
        public void StopMonitoring()
        {
            // Failures are discarded here, unlike in StartMonitoring.
            try
            {
                Channel.StopMonitoring();
            }
            catch (Exception)
            {
            }

        }

    }

}
