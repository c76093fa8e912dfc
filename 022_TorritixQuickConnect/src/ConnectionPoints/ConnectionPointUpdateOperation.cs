/*
 * Saves a connection point description through an opened connector connection and then marks it
 * present in the cache, the state the delete operation checks before deleting. Unlike delete, it
 * writes without consulting the cache, so repeated updates save again.
 */
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;


namespace Torritix.QuickConnect.ConnectionPoints
{
	internal class ConnectionPointUpdateOperation : ConnectionPointOperation
	{
		public ConnectionPointUpdateOperation(ConnectionPointInfo connectionPointInfo, ConnectionPointCache cache)
			: base(connectionPointInfo)
		{
			this.cache = cache;
		}

		public override void Execute(IQcConnectorConnection connection)
		{
			log.Debug("{");
			try
			{
				log.Debug("Update Connection Point {0}:{1}", ConnectionPointInfo.ConnectionPointDescription.QuickConnectServiceDNSName, ConnectionPointInfo.ConnectionPointDescription.ConnectionId);
				connection.SaveConnectionPoint(this.ConnectionPointInfo.ConnectionPointDescription);
				// Reached only when the save did not throw, so a failed save leaves the cache
				// unchanged.
				cache.MarkIsPresent(this.ConnectionPointInfo);
			}
			finally
			{
				log.Debug("}");
			}
		}

		private ConnectionPointCache cache;

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
