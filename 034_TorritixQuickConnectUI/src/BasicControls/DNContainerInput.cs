using System;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.BasicControls
{
    /// <summary>
    /// Asks for a container by its path (distinguished name) and looks it up in the connected
    /// system; the dialog closes only on a container that exists.
    /// </summary>
    public class DNContainerInput : DialogPage
    {
        private readonly TextBox _path = new TextBox();

        public DNContainerInput()
        {
            PageTitle = "Specify Container";
            Description = "Type the distinguished name of the container.";
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Container DN:" });
            panel.Children.Add(_path);
            Content = panel;
        }

        /// <summary>
        /// The connector that looks the container up.
        /// </summary>
        public IQcConnector ConnectedSystem { get; set; }

        /// <summary>
        /// The container found, once the dialog is confirmed.
        /// </summary>
        public ContainerEntry SelectedObject { get; private set; }

        public override bool Validate()
        {
            var path = _path.Text.Trim();
            if (path.Length == 0)
            {
                ConfigurationValidator.ShowUnfilledWarning();
                return false;
            }

            try
            {
                SelectedObject = ConnectedSystem.LookupContainerByPath(path);
            }
            catch (Exception ex)
            {
                QCMessageBox.Show(ex, "Cannot find the container");
                return false;
            }

            if (SelectedObject == null)
            {
                QCMessageBox.Show(string.Format("The container '{0}' does not exist.", path), "Cannot find the container");
                return false;
            }

            return true;
        }
    }
}
