/*
 * A WPF control that holds one chosen connection and lets the user pick or add another through a
 * wizard. Setting ConnectionData, by binding or in code, fires a change callback that recomputes
 * IsConfigured. SpecifyConnectionCommand opens the wizard with connectors and connections narrowed
 * by the virtual filter methods. On success it records the connection in local configuration,
 * connects and caches the schema behind a splash, calls a subclass hook, and only then assigns
 * ConnectionData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using NLog;

namespace Torritix.QuickConnect.UI.BasicControls
{
    public partial class ConnectionPreSelectionControl : UserControl
    {
        /// <summary>
        /// One logger shared by every instance; only the failed connect or schema fetch is logged.
        /// </summary>
        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Defaults to false and is recomputed by ConnectionDataChanged whenever ConnectionData
        /// changes.
        /// </summary>
        public static readonly DependencyProperty IsConfiguredProperty =
            DependencyProperty.Register("IsConfigured", typeof (bool), typeof (ConnectionPreSelectionControl), new PropertyMetadata(false));
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof (ConnectionPreSelectionControl), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Registering ConnectionDataChanged here keeps IsConfigured in step with this property.
        /// </summary>
        public static readonly DependencyProperty ConnectionDataProperty =
            DependencyProperty.Register("ConnectionData", typeof(ConnectionData), typeof(ConnectionPreSelectionControl), new PropertyMetadata(null, ConnectionDataChanged));

        /// <summary>
        /// Backing field for SpecifyConnectionCommand, filled on first read.
        /// </summary>
        private System.Windows.Input.ICommand _specifyConnectionCommand;

        public ConnectionData ConnectionData
        {
            get { return (ConnectionData)GetValue(ConnectionDataProperty); }
            set { SetValue(ConnectionDataProperty, value); }
        }

        private static void ConnectionDataChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            var control = depObject as ConnectionPreSelectionControl;
            var connectionData = args.NewValue as ConnectionData;
            // True only for a non-null ConnectionData whose Connection is also non-null, so
            // assigning null or an empty ConnectionData clears IsConfigured.
            control.IsConfigured = connectionData != null && connectionData.Connection != null;
        }

        /// <summary>
        /// Gets or sets IsConfigured
        /// </summary>
        public bool IsConfigured
        {
            get { return (bool)GetValue(IsConfiguredProperty); }
            set { SetValue(IsConfiguredProperty, value); }
        }

        /// <summary>
        /// Gets or sets Description
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }


        public System.Windows.Input.ICommand SpecifyConnectionCommand
        {
            get
            {
                // Created once and reused, so every read returns the same command instance.
                if (_specifyConnectionCommand == null)
                {
                    _specifyConnectionCommand = new DelegateCommand<object>((o) => SpecifyConnection());
                }

                return _specifyConnectionCommand;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionPreSelectionControl()
        {
            InitializeComponent();
        }

        private void SpecifyConnection()
        {
            // The context is disposed when the method leaves, whether the wizard is accepted,
            // cancelled or throws.
            using (var context = new CreateConnectionDataContext())
            {
                var filteredConnectors = GetFilteredConnectors();
                // Connections are filtered by the connectors allowed here, and the current
                // selection is left out of the list.
                var filteredConnections = GetFilteredConnections();

                var page1 = new ConnectionSelectionPage(filteredConnections, filteredConnectors);

                // Any result other than true leaves ConnectionData and configuration untouched.
                if (NavigationWizard.ShowWizardDialog(
                    page1,
                    context,
                    "Add Connection") == true)
                {
                    // The connection is added only when its Id is not already stored, so picking
                    // an existing connection adds no duplicate.
                    if (!LocalConfiguration.Connections.Contains(context.Connection.Id))
                        LocalConfiguration.Connections.SetItemData(context.Connection, true);

                    // The connector is detached from the context so the new connection data holds
                    // it before the context is disposed.
                    var connectionData = new CommonConnectionData(
                        context.Connection, context.DetachConnector());

                    // here we get schema - many part of the UI will get schema async once updated, others will have to wait, but will do gracefully
                    try
                    {
                        LongOperation.Process(connectionData.EnsureConnectedAndSchemaCached, new SplashControl());
                    }
                    catch (Exception ex)
                    {
                        // The new data is disposed and the exception rethrown, so ConnectionData
                        // keeps its old value and the hook is not called; the connection already
                        // saved to configuration stays.
                        _log.DebugException("Unable to connect or get schema:", ex);
                        connectionData.Dispose();
                        throw;
                    }

                    // The hook runs before the assignment, so an override still sees the previous
                    // ConnectionData.
                    OnNewConnectionDataSelected(connectionData);

                    ConnectionData = connectionData;
                }
            }
        }

        /// <summary>
        /// Filtering type of connectors - for instance, inherited UI on publish page restricts connectors to those that can publish
        /// </summary>
        protected virtual List<QcConnectorInfo> GetFilteredConnectors()
        {
            // The base version offers every configured connector; overrides may narrow it.
            return LocalConfiguration.ConnectorConfigs.ToList();
        }

        /// <summary>
        /// Filtering type of connections - for instance, currently only publication connector supports publishing connections. 
        /// So 'QuickPublish' page filters all non-publishing  connections
        /// </summary>
        protected virtual List<Connection> GetFilteredConnections()
        {
            var allowedConnectors = GetFilteredConnectors();
            // Keeps only connections whose connector is among the allowed ones.
            var connections = LocalConfiguration.Connections.Where(c => FilterConnection(c, allowedConnectors));
            if (ConnectionData != null && ConnectionData.Connection != null)
            {
                var currentConnectionId = ConnectionData.Connection.Id;
                connections = connections.Where(con => con.Id != currentConnectionId);
            }
            // Materialises the deferred query so the wizard page gets a fixed list.
            return connections.ToList();
        }

        protected virtual bool FilterConnection(Connection connection, List<QcConnectorInfo> allowedConnectors)
        {
            // A connection passes when its ConnectorId equals the Id of any allowed connector.
            return allowedConnectors.Any(connector => connection.ConnectorId.Equals(connector.Id));
        }

        /// <summary>
        /// Empty by default; subclasses can act on a newly connected selection here.
        /// </summary>
        protected virtual void OnNewConnectionDataSelected(CommonConnectionData connectionData)
        {
            
        }
    }
}
