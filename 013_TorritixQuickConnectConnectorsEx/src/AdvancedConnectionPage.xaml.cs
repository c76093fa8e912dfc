using System.Windows;
using System.Windows.Controls;

using Torritix.QuickConnect.UI.UICommon;



namespace Torritix.QuickConnect.Connectors.ExchangeConnectorUI
{
	/// <summary>
	/// Interaction logic for AdvancedConnectionPage.xaml
	/// </summary>
	public partial class AdvancedConnectionPage : DialogPage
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
