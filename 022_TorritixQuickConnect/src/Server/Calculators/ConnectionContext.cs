/*
 * Bundles one connection's settings, its connector configuration, the live connector, the
 * used-attributes provider and a cache, so calculators can pass them around as one value that
 * cannot change after construction.
 */
using System;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Calculators
{
	public class ConnectionContext
	{
		public ConnectionContext(Connection connection, QcConnectorInfo connectorConfig, IQcConnectorConnection connector,
			IUsedAttributesProvider usedSchemaProvider, ConnectionCache cache)
		{
			// Every argument except the cache is required; the cache is stored as given, even when
			// it is null.
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

			if (connectorConfig == null)
			{
				throw new ArgumentNullException("connectorConfig");
			}

			if (connector == null)
			{
				throw new ArgumentNullException("connector");
			}

			if (usedSchemaProvider == null)
			{
				throw new ArgumentNullException("usedSchemaProvider");
			}

			Connection = connection;
			ConnectorConfig = connectorConfig;
			Connector = connector;
			UsedSchemaProvider = usedSchemaProvider;
			Cache = cache;
		}

		public Connection Connection { get; private set; }

		public QcConnectorInfo ConnectorConfig { get; private set; }

		public IQcConnectorConnection Connector { get; private set; }

		public IUsedAttributesProvider UsedSchemaProvider { get; private set; }

		/// <summary>
		/// This is the only property that may be null, because the constructor does not check it.
		/// </summary>
		public ConnectionCache Cache { get; private set; }
	}
}
