/*
 * Two target-side pre-selection controls for sync steps, each narrowing which connectors and
 * connections can be chosen. The password-sync control keeps only connectors that can be
 * password-sync targets and also admits connections that override password sync. When a connection
 * is selected, it fills the connection's ExplicitSchemaClasses with the classes that can receive
 * passwords before passing it to the base. The workflow-step control keeps connectors that support
 * export and admits other connections only when they override the handling that matches the
 * SyncContext type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.BasicControls
{
    /// <summary>
    /// Control that displays set of available connection types
    /// used to select connection type that should be used for sync target side
    /// </summary>
    public class PwdSyncTargetConnectionPreSelectionControl : SyncStepConnectionPreSelectionControl
    {
        protected override List<QcConnectorInfo> GetFilteredConnectors()
        {
            // Whatever the base allows is narrowed to connectors flagged as password-sync targets.
            return base.GetFilteredConnectors().Where(c => c.CanBePasswordSyncTarget).ToList();
        }

        protected override bool FilterConnection(Connection connection, List<QcConnectorInfo> allowedConnectors)
        {
            if (!allowedConnectors.Any(connector => connection.ConnectorId.Equals(connector.Id)))
                // This connection is not on the list of explicitly allowed connectors. 
                // check that it has IdentityAuthProvider as fallback (no password changed)
                return ExtensionsHelper.ConnectionHasHandler(connection, HandlingMethodsSeq.Override,
                    HandlingMethods.PasswordSync);
            // A connection whose connector is in the allowed list is accepted without any handler
            // check.
            return true;
        }

        protected override void OnNewConnectionDataSelected(CommonConnectionData connectionData)
        {
            // ExplicitSchemaClasses is always replaced. If the schema, config or connection is
            // missing, it becomes an empty collection.
            var supportedClasses = connectionData.ConnectorSchemaClasses;
            var explicitClasses = new ClassSchemaCollection();
            if (supportedClasses != null && connectionData.ConnectorConfig != null && connectionData.Connection != null)
            {
                if (connectionData.ConnectorConfig.PasswordsConfiguration.ContainsKey(string.Empty) ||
                    ExtensionsHelper.ConnectionHasHandler(connectionData.Connection, HandlingMethodsSeq.Override, HandlingMethods.PasswordSync))
                // If connector supports setting password to all classes or connection configured to support IdentityAuthProvider fallback
                // Set destination as all classes supported by connector
                {
                    explicitClasses = supportedClasses;
                }
                else
                {
                    // Each configured class name is looked up in the connector schema, and names
                    // the schema lacks are skipped. For example, keys user and group with only
                    // user in the schema yield just user.
                    foreach (var className in connectionData.ConnectorConfig.PasswordsConfiguration.Keys)
                    {
                        ClassSchemaDefinition classDefinition = null;
                        if (supportedClasses.TryGetValue(className, out classDefinition))
                        {
                            explicitClasses.Add(classDefinition);
                        }
                    }
                }
            }

            connectionData.ExplicitSchemaClasses = explicitClasses;
            // The base handling runs after ExplicitSchemaClasses is set, so it sees the narrowed
            // class list.
            base.OnNewConnectionDataSelected(connectionData);
        }
    }

    public class WorkflowStepTargetConnectionPreSelectionControl : SyncStepConnectionPreSelectionControl
    {
        protected override List<QcConnectorInfo> GetFilteredConnectors()
        {
            return base.GetFilteredConnectors().Where(conConfig => conConfig.SupportsExport).ToList();
        }

        protected override bool FilterConnection(Connection connection, List<QcConnectorInfo> allowedConnectors)
        {
            // The connector match is tested first, so SyncContext is only consulted for
            // connections whose connector is not in the allowed list.
            return allowedConnectors.Any(connector => connection.ConnectorId.Equals(connector.Id)) ||
                   ConnectionHasExportHandler(connection);
        }

        private bool ConnectionHasExportHandler(Connection conn)
        {
            // SyncContext must be set before connections are filtered. Any type other than the
            // three listed throws NotImplementedException.
            switch (SyncContext.Type)
            {
                // A connection that overrides the operation the step writes can be its target.
                case SyncSettingsType.Provision:
                    return ExtensionsHelper.ConnectionHasHandler(conn, HandlingMethodsSeq.Override,
                        HandlingMethods.Create);
                case SyncSettingsType.Update:
                    return ExtensionsHelper.ConnectionHasHandler(conn, HandlingMethodsSeq.Override,
                        HandlingMethods.Modify, HandlingMethods.Move, HandlingMethods.Rename);
                case SyncSettingsType.Deprovision:
                    return ExtensionsHelper.ConnectionHasHandler(conn, HandlingMethodsSeq.Override,
                        HandlingMethods.Delete, HandlingMethods.Modify, HandlingMethods.Move);
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
