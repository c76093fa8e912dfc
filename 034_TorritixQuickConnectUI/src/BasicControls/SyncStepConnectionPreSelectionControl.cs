/*
 * Extends the connection pre-selection control for sync steps with two dependency properties: the
 * connection already chosen on the other side of the sync, and the sync settings in use. The base
 * control's connection list is narrowed so the other side's connection cannot be picked again. The
 * target controls in this document read SyncContext when deciding which connections to admit, so
 * it should be set before the list is filtered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;

namespace Torritix.QuickConnect.UI.BasicControls
{
    public class SyncStepConnectionPreSelectionControl : ConnectionPreSelectionControl
    {
        public static readonly DependencyProperty AnotherSideConnectionDataProperty =
            DependencyProperty.Register("AnotherSideConnectionData", typeof(ConnectionData),
                typeof(ConnectionPreSelectionControl));

        public static readonly DependencyProperty SyncContextProperty = DependencyProperty.Register("SyncContext",
            typeof(SyncSettings), typeof(ConnectionPreSelectionControl));

        /// <summary>
        /// Previously selected connection on another end of pipe. Used to prevent sync inside of the same connection
        /// </summary>
        public ConnectionData AnotherSideConnectionData
        {
            get { return (ConnectionData) GetValue(AnotherSideConnectionDataProperty); }
            set { SetValue(AnotherSideConnectionDataProperty, value); }
        }

        public SyncSettings SyncContext
        {
            get { return (SyncSettings) GetValue(SyncContextProperty); }
            set { SetValue(SyncContextProperty, value); }
        }

        protected override List<Connection> GetFilteredConnections()
        {
            // With no other-side selection, or a selection that has no Connection, the base list
            // is returned unchanged.
            if (AnotherSideConnectionData == null || AnotherSideConnectionData.Connection == null)
            {
                return base.GetFilteredConnections();
            }

            // Matching is by Id. For example, if the other side holds connection X, every entry
            // whose Id equals X's is dropped, so source and target cannot be the same connection.
            var anotherSideConnectionId = AnotherSideConnectionData.Connection.Id;
            return base.GetFilteredConnections().Where(con => con.Id != anotherSideConnectionId).ToList();
        }
    }
}
