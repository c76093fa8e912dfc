/*
 * Shows a run-history entry for a multivalued attribute: the constructor fills in the attribute
 * name, the operation and the value list, hides the operation panel when the operation is Add, and
 * picks the source icon from the connector id.
 */
using System.Collections.ObjectModel;
using Torritix.QuickConnect.ServiceModel;
using System.Windows;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Interaction logic for RunHistoryMultivaluedDialog.xaml
	/// </summary>
	internal partial class RunHistoryMultivaluedDialog : DialogPage
	{
		public RunHistoryMultivaluedDialog(string attrName, QcAttributeOperation attrOperation, ObservableCollection<string> valueList, string connectorId)
		{
			InitializeComponent ();
			txtAttributeName.Text = attrName;
			listValues.ValueList = valueList;
			txtAttributeOperation.Text = attrOperation.ToString ();
			if (attrOperation == QcAttributeOperation.Add)
			{
				panelAttributeOperation.Visibility = Visibility.Collapsed;
			}
			lblSourceDescription.Text = "Connected system object";
			imgSource.Source = LocalConfiguration.GetIconSourceForConnector (connectorId);
			// The value list stays as the markup declares it until Loaded fires, which happens
			// after construction once the page is laid out; the handler then makes it visible.
			this.Loaded += new RoutedEventHandler (MultivaluedDialog_Loaded);
		}

		private void MultivaluedDialog_Loaded(object sender, RoutedEventArgs e)
		{
			this.listValues.Visibility = Visibility.Visible;
		}
	}
}
