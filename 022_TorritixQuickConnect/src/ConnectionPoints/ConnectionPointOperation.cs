/*
 * Base for operations on one connection point; the info given at construction also tells the
 * executor which connection to obtain.
 */
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel;


namespace Torritix.QuickConnect.ConnectionPoints
{
	internal abstract class ConnectionPointOperation
	{
		public ConnectionPointInfo ConnectionPointInfo { get; private set; }

		public ConnectionPointOperation(ConnectionPointInfo connectionPointInfo)
		{
			this.ConnectionPointInfo = connectionPointInfo;
		}

		/// <summary>
		/// ConnectionPointOperationExecutor calls this after Open and closes the connection
		/// afterwards.
		/// </summary>
		public abstract void Execute(IQcConnectorConnection connection);
	}
}
