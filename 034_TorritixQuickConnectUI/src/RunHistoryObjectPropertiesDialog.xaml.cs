using System;
using System.Windows;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Properties of one object of a run. Reference values open further dialogs through the
    /// provider.
    /// </summary>
    public partial class RunHistoryObjectPropertiesDialog : DialogPage
    {
        public static readonly DependencyProperty AttributesProperty = DependencyProperty.Register("Attributes", typeof(QcPropertyViewCollection), typeof(RunHistoryObjectPropertiesDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty ObjectDescriptionProperty = DependencyProperty.Register("ObjectDescription", typeof(string), typeof(RunHistoryObjectPropertiesDialog), new PropertyMetadata(null));

        private readonly ObjectAttributesCommandBehaviour objectAttributesCommandBehaviour;

        public RunHistoryObjectPropertiesDialog(IItemWithView<SystemEntry> entryView, IRefAttrValuesProvider refAttrValueProvider)
        {
            InitializeComponent();
            Attributes = entryView.ItemView;
            objectAttributesCommandBehaviour = new ObjectAttributesCommandBehaviour(this, refAttrValueProvider);
        }

        public QcPropertyViewCollection Attributes
        {
            get { return (QcPropertyViewCollection)GetValue(AttributesProperty); }
            set { SetValue(AttributesProperty, value); }
        }

        public string ObjectDescription
        {
            get { return (string)GetValue(ObjectDescriptionProperty); }
            set { SetValue(ObjectDescriptionProperty, value); }
        }

        public Guid ConnectionId
        {
            get { return AttrList.ConnectionId; }
            set { AttrList.ConnectionId = value; }
        }

        public string ConnectorId
        {
            get { return AttrList.ConnectorId; }
            set
            {
                AttrList.ConnectorId = value;
                imgCSIcon.Source = LocalConfiguration.GetIconSourceForConnector(value);
            }
        }
    }
}
