namespace JalneBex.ServiceModel
{
	using System;
	using System.ServiceModel;
	using System.ServiceModel.Channels;

	/// <summary>
	/// This class allow clients to listen to real-time service status changes using a duplex communication channel.
	/// </summary>
	public class QcServiceMonitorClient : DuplexClientBase<IQcServiceMonitor>, IQcServiceMonitor
	{
		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// The callback instance receives the status updates pushed by the service over the duplex
		/// channel.
		/// </summary>
		public QcServiceMonitorClient(InstanceContext callbackInstance)
			: base(callbackInstance)
		{ }

		public QcServiceMonitorClient(InstanceContext callbackInstance, string endpointConfigurationName)
			: base(callbackInstance, endpointConfigurationName)
		{ }

		public QcServiceMonitorClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
			: base(callbackInstance, endpointConfigurationName, remoteAddress)
		{ }

		public QcServiceMonitorClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(callbackInstance, endpointConfigurationName, remoteAddress)
		{ }

		public QcServiceMonitorClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
			: base(callbackInstance, binding, remoteAddress)
		{ }
		public void StartMonitoring()
		{
			log.Debug("{");
			try {
				// Every exception from the service call, including faults and communication
				// errors, is logged and then rethrown, so callers learn that monitoring failed to
				// start.
				Channel.StartMonitoring();
			} catch (Exception ex) {
				// Exceptions are logged at Debug level and then passed on to the caller.
				log.DebugException(string.Empty, ex);
				throw;
			} finally {
				// The closing brace is logged in finally so each "{" entry is paired with a "}"
				// whether the call succeeds or fails.
				log.Debug("}");
			}
		}

		public void StopMonitoring()
		{
			log.Debug("{");
			try {
				Channel.StopMonitoring();
			} catch (Exception ex) {
				log.DebugException(string.Empty, ex);
			} finally {
				log.Debug("}");
			}
		}

	}
}
