/*
 * Pairs a Connection with its connector, connector configuration and icon, all resolved by the
 * connection's ConnectorId. When no connector is passed in, one is obtained from the connectors
 * manager. Schema classes come from an explicitly set collection if there is one, else from the
 * connector, and the connector is disposed with this object.
 */
using System;
using System.Windows.Media;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.DataContexts
{
	public class CommonConnectionData : ConnectionData, IDisposable
	{
		private readonly Connection connection;
		private readonly QcConnector connector;
		private readonly QcConnectorInfo connectorConfig;
		private readonly ImageSource connectorIcon;
		private ClassSchemaCollection explicitSchemaClasses;

		public CommonConnectionData(Connection connection, QcConnector connector)
		{
			if (connection == null) throw new ArgumentNullException("connection");
			if (string.IsNullOrEmpty(connection.ConnectorId)) throw new ArgumentException("connection.ConnectorId");
			// A supplied connector must have the same ConnectorId as the connection; null is
			// allowed and resolved below.
			if (connector != null && connector.ConnectorId != connection.ConnectorId) throw new InvalidOperationException();

			this.connection = connection;
			this.connectorConfig = LocalConfiguration.GetConnector(connection.ConnectorId);
			this.connectorIcon = LocalConfiguration.GetIconSourceForConnector(connection.ConnectorId, false);

			this.connector = connector;
			if (this.connector == null)
			{
				{
					this.connector = LocalConfiguration.ConnectorsManager.GetConnector(connection);
				}
			}
		}

		public CommonConnectionData(Connection connection) : this(connection, null) { }

		public override Connection Connection { get { return this.connection; } }

		public override IQcConnector Connector { get { return this.connector; } }

		public override QcConnectorInfo ConnectorConfig { get { return this.connectorConfig; } }

		public override ClassSchemaCollection ConnectorSchemaClasses
		{
			get
			{
				ClassSchemaCollection res = null;

				// An explicitly assigned collection takes precedence; otherwise every read fetches
				// the classes from the connector in a long operation with a splash control, and
				// null results when there is no connector.
				if (this.explicitSchemaClasses != null)
				{
					res = this.explicitSchemaClasses;
				}
				else if (this.Connector != null)
				{
					LongOperation.Process(delegate {
						res = this.Connector.GetClassesCollection();
					}, new SplashControl());
				}
				return res;
			}
		}

		public override ImageSource ConnectorIcon { get { return this.connectorIcon; } }

		public void EnsureConnectedAndSchemaCached()
		{
			// Connect runs only when the connector is not already Connected, so repeated calls do
			// not reconnect.
			if (this.connector.State != ConnectionState.Connected)
				this.connector.Connect(this.connection);
			this.connector.GetClasses();
		}

		public ClassSchemaCollection ExplicitSchemaClasses
		{
			get { return this.explicitSchemaClasses; }
			set { this.explicitSchemaClasses = value; }
		}

		public void Dispose()
		{
			// Disposes the connector whether it was passed in or obtained in the constructor.
			if (this.connector != null)
				this.connector.Dispose();
		}
	}
}
