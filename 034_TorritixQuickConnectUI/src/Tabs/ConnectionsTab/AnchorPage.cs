using System;
using System.Linq;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Connection page for the anchor: the attributes whose values identify an object of the
    /// connected system, separated by semicolons.
    /// </summary>
    public class AnchorPage : ConnectorPage
    {
        private readonly Connection _connection;
        private readonly TextBox _attributes = new TextBox();

        public AnchorPage(Connection connection, bool supportsCascadeImport)
        {
            _connection = connection;
            SupportsCascadeImport = supportsCascadeImport;
            PageTitle = "Anchor";
            Description = "Specify the attributes that identify an object (separate names with semicolons).";
            _attributes.Text = string.Join(";", connection.UniqueIdAttributes.ToArray());
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Anchor attributes:" });
            panel.Children.Add(_attributes);
            Content = panel;
        }

        /// <summary>
        /// Whether the connector imports a container's children with it.
        /// </summary>
        public bool SupportsCascadeImport { get; private set; }

        /// <summary>
        /// Stores the typed names as the connection's anchor; at least one is needed.
        /// </summary>
        public override bool Validate()
        {
            var names = _attributes.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim()).Where(n => n.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (names.Count == 0)
            {
                QCMessageBox.Show("Specify at least one anchor attribute.", "Anchor is not specified");
                return false;
            }

            _connection.UniqueIdAttributes.Clear();
            foreach (var name in names)
            {
                _connection.UniqueIdAttributes.Add(name);
            }

            return true;
        }
    }
}
