/*
 * Runs one connection point operation by obtaining a connector connection for the operation's
 * configured connection, opening it, running the operation and closing it. Close also runs when
 * the operation throws. Exceptions from lookup, open, the operation or close are logged at debug
 * level and swallowed, so callers never see them.
 */
using System;
using Torritix.QuickConnect.Server;
using NLog;


namespace Torritix.QuickConnect.ConnectionPoints
{
	internal class ConnectionPointOperationExecutor
	{
		public void Execute(ConnectionPointOperation operation)
		{
			IQcConnectorConnection connection = null;

			try
			{
				connection = Providers.QcConnectorConnectionProvider.GetConnection(operation.ConnectionPointInfo.Connection);
			}
			catch(Exception e)
			{
				log.Debug("An error occurs while obtaining connector for system '{0}': {1}", operation.ConnectionPointInfo.ConnectorInfo.Name, e.ToString());
			}

			// A null connection, from a failed lookup or a provider that returns null, means the
			// operation is skipped.
			if (connection != null)
			{
				try
				{
					// If Open throws, Close is not called, because the inner finally is entered
					// only after Open succeeds.
					connection.Open();
					
					try
					{
						operation.Execute(connection);
					}
					finally
					{
						connection.Close();
					}
				}
				catch(Exception e)
				{
					log.Debug("An error occurs while updating Connection Point for system '{0}': {1}", operation.ConnectionPointInfo.Connection.Name, e.ToString());
				}
			}
		}

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
