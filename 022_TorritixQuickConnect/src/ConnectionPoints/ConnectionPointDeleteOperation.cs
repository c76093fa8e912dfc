/*
 * Deletes a connection point through a connector connection that the caller has already opened,
 * but only when the cache reports it present, and then marks it deleted in that cache. The update
 * operation marks entries present in the same cache type, so the two together keep it in step with
 * the connector.
 */
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;


namespace Torritix.QuickConnect.ConnectionPoints
{
	internal class ConnectionPointDeleteOperation : ConnectionPointOperation
	{
		public ConnectionPointDeleteOperation(ConnectionPointInfo connectionPointInfo, ConnectionPointCache cache)
			: base(connectionPointInfo)
		{
			this.cache = cache;
		}

		public override void Execute(IQcConnectorConnection connection)
		{
			log.Debug("{");
			try
			{
				// When the cache says the point is absent, nothing is sent to the connector. If
				// DeleteConnectionPoint throws, MarkIsDeleted is never reached and the cache still
				// reports the point present.
				if (cache.IsConnectionPointPresent(this.ConnectionPointInfo, connection))
				{
					log.Debug("Delete Connection Point {0}:{1}", ConnectionPointInfo.ConnectionPointDescription.QuickConnectServiceDNSName, ConnectionPointInfo.ConnectionPointDescription.ConnectionId);
					connection.DeleteConnectionPoint(this.ConnectionPointInfo.ConnectionPointDescription);
					cache.MarkIsDeleted(this.ConnectionPointInfo);
				}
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
