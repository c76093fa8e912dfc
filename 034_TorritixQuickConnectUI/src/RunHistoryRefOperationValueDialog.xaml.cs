/*
 * Shows the attributes of a reference-attribute operation value from the run history. The
 * constructor binds the value's view to the Attributes dependency property and creates an
 * ObjectAttributesCommandBehaviour for this dialog with the given values provider. The attribute
 * list is made visible only once the dialog has loaded. ConnectionId and ConnectorId hold nothing
 * themselves and pass straight through to the attribute list.
 */
using System;
using System.Windows;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Interaction logic for RunHistoryRefOperationValueDialog.xaml
	/// </summary>
	internal partial class RunHistoryRefOperationValueDialog : DialogPage
	{
		/// <summary>
		/// Registered with a null default, so Attributes is null until the constructor assigns the
		/// value's view.
		/// </summary>
		public static readonly DependencyProperty AttributesProperty = DependencyProperty.Register(
			"Attributes", typeof(QcPropertyViewCollection), typeof(RunHistoryRefOperationValueDialog), new PropertyMetadata(null));

		/// <summary>
		/// Also registered with a null default; nothing in this class sets it, so it stays null
		/// unless a caller or binding assigns it.
		/// </summary>
		public static readonly DependencyProperty ValueDescriptionProperty = DependencyProperty.Register(
			"ValueDescription", typeof(string), typeof(RunHistoryRefOperationValueDialog), new PropertyMetadata(null));


		public string ValueDescription
		{
			get
			{
				return (string)GetValue(ValueDescriptionProperty);
			}
			set
			{
				this.SetValue(ValueDescriptionProperty, value);
			}
		}
		
		public QcPropertyViewCollection Attributes
		{
			get
			{
				return (QcPropertyViewCollection)GetValue(AttributesProperty);
			}
			set
			{
				this.SetValue(AttributesProperty, value);
			}
		}

		private readonly ObjectAttributesCommandBehaviour objectAttributesCommandBehaviour;

		public RunHistoryRefOperationValueDialog(IItemWithView<IRefAttributeOperationValue> valueView, IRefAttrValuesProvider refAttrValueProvider)
		{
			InitializeComponent();
			Attributes = valueView.ItemView;
			objectAttributesCommandBehaviour = new ObjectAttributesCommandBehaviour(this, refAttrValueProvider);

			this.Loaded += new RoutedEventHandler(RunHistoryRefOperationValueDialog_Loaded);
		}

		private void RunHistoryRefOperationValueDialog_Loaded(object sender, RoutedEventArgs e)
		{
		    this.AttrList.Visibility = Visibility.Visible;
		}

		public Guid ConnectionId
		{
			get
			{
				return AttrList.ConnectionId;
			}
			set
			{
				AttrList.ConnectionId = value;
			}
		}

		public string ConnectorId
		{
			get
			{
				return AttrList.ConnectorId;
			}
			set
			{
				AttrList.ConnectorId = value;
				// The icon follows the connector id, so setting ConnectorId through this property
				// keeps the list's connector and the shown icon in step.
				imgCSIcon.Source = LocalConfiguration.GetIconSourceForConnector (value);
			}
		}
	}
}
