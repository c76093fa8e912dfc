using System.Windows;
using System.Windows.Controls;

using Torritix.QuickConnect.UnifiedConnectorModel.UI;



namespace Torritix.QuickConnect.Connectors.ExchangeConnectorUI
{
	/// <summary>
	/// Interaction logic for AdvancedConnectionPage.xaml
	/// </summary>
	public partial class AdvancedConnectionPage : ConnectorPage
	{
		private ExConnectionInfoHelper _parameters;
		public ExConnectionInfoHelper Parameters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;

				// Must match the property name, or bindings to Parameters miss the change.
				Notify("Parameters");
			}
		}

		public AdvancedConnectionPage()
		{
			this.InitializeComponent();

			// The console gives the page the connection's parameters before showing it.
			this.Loaded += (sender, e) => Parameters = new ExConnectionInfoHelper(ConnectionParameters);
		}

		/// <summary>
		/// Always returns true; this page accepts any input.
		/// </summary>
		public override bool Validate()
		{
			return true;
		}
	}
}
