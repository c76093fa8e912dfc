/*
 * Dialog page showing the attributes of two objects side by side, in two attribute lists that each
 * carry their own connection and connector. The caller passes both item views, a provider of
 * reference attribute values and an unmap callback. Clicking the unmap button sets DataReady,
 * disables the button and replaces both lists and headers with a done notice. The callback itself
 * runs later, in Validate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace Torritix.QuickConnect.UI
{
    public partial class RunHistoryEditModeMappingOperationDialog : Torritix.QuickConnect.UI.UICommon.DialogPage
    {
        /// <summary>
        /// Dependency properties, so the XAML can bind the lists and captions to these values.
        /// </summary>
        public static readonly DependencyProperty LeftAttributesProperty =
            DependencyProperty.Register("LeftAttributes", typeof(QcPropertyViewCollection), typeof(RunHistoryEditModeMappingOperationDialog));

        public static readonly DependencyProperty RightAttributesProperty =
            DependencyProperty.Register("RightAttributes", typeof(QcPropertyViewCollection), typeof(RunHistoryEditModeMappingOperationDialog));

        public static readonly DependencyProperty LeftDescriptionProperty =
            DependencyProperty.Register("LeftDescription", typeof(String), typeof(RunHistoryEditModeMappingOperationDialog));

        public static readonly DependencyProperty RightDescriptionProperty =
            DependencyProperty.Register("RightDescription", typeof(String), typeof(RunHistoryEditModeMappingOperationDialog));

        public string LeftDescription
        {
            get { return (string)GetValue(LeftDescriptionProperty); }
            set { SetValue(LeftDescriptionProperty, value); }
        }
        public string RightDescription
        {
            get { return (string)GetValue(RightDescriptionProperty); }
            set { SetValue(RightDescriptionProperty, value); }
        }

        public QcPropertyViewCollection LeftAttributes
        {
            get { return (QcPropertyViewCollection)GetValue(LeftAttributesProperty); }
            set { SetValue(LeftAttributesProperty, value); }
        }

        public QcPropertyViewCollection RightAttributes
        {
            get { return (QcPropertyViewCollection)GetValue(RightAttributesProperty); }
            set { SetValue(RightAttributesProperty, value); }
        }

        /// <summary>
        /// Run by Validate; when it is null, Validate returns false.
        /// </summary>
        private readonly Action unmapObjects;

        private readonly ObjectAttributesCommandBehaviour objectAttributesCommandBehaviour;

        /// <summary>
        /// DataReady starts false, so nothing counts as ready until the user clicks unmap.
        /// InitializeComponent must come before any access to named elements, including the
        /// ConnectionId and ConnectorId properties below.
        /// </summary>
        public RunHistoryEditModeMappingOperationDialog(IItemWithView<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> leftView, IItemWithView<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> rightView, IRefAttrValuesProvider refAttrValueProvider, Action unmapObjects)
        {
            DataReady = false;

            InitializeComponent();

            LeftAttributes = leftView.ItemView;
            RightAttributes = rightView.ItemView;
            // Built with this dialog and the reference value provider, and kept in a field for the
            // dialog's lifetime.
            objectAttributesCommandBehaviour = new ObjectAttributesCommandBehaviour(this, refAttrValueProvider);

            this.unmapObjects = unmapObjects;

            this.Loaded += RunHistoryMappingOperationDialog_Loaded;
        }

        /// <summary>
        /// Both attribute lists are made visible here, once the page has loaded.
        /// </summary>
        void RunHistoryMappingOperationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.LeftAttrList.Visibility = Visibility.Visible;
            this.RightAttrList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// These ids are stored on the list controls themselves rather than in fields, so they are
        /// usable only after construction.
        /// </summary>
        public Guid LeftConnectionId
        {
            get { return this.LeftAttrList.ConnectionId; }
            set { this.LeftAttrList.ConnectionId = value; }
        }

        public Guid RightConnectionId
        {
            get { return this.RightAttrList.ConnectionId; }
            set { this.RightAttrList.ConnectionId = value; }
        }

        public string LeftConnectorId
        {
            get
            {
                return this.LeftAttrList.ConnectorId;
            }
            set
            {
                this.LeftAttrList.ConnectorId = value;
                // Changing the connector also swaps the icon beside the left list.
                this.imgLeftCSIcon.Source = LocalConfiguration.GetIconSourceForConnector(value);
            }
        }

        public string RightConnectorId
        {
            get
            {
                return this.RightAttrList.ConnectorId;
            }
            set
            {
                this.RightAttrList.ConnectorId = value;
                this.imgRightCSIcon.Source = LocalConfiguration.GetIconSourceForConnector(value);
            }
        }

        /// <summary>
        /// Runs the unmap callback and returns true, or returns false when the dialog was built
        /// without one.
        /// </summary>
        public override bool Validate()
        {
            if (unmapObjects != null)
            {
                unmapObjects();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Once clicked the button stays disabled, so the unmap choice cannot be made twice in the
        /// same dialog.
        /// </summary>
        private void btnUnmap_Click(object sender, RoutedEventArgs e)
        {
            DataReady = true;
            btnUnmap.IsEnabled = false;
            this.LeftAttrList.Visibility = Visibility.Hidden;
            this.LeftHeader.Visibility = Visibility.Hidden;
            this.RightAttrList.Visibility = Visibility.Hidden;
            this.RightHeader.Visibility = Visibility.Hidden;
            this.boxMappingDone.Visibility = Visibility.Visible;
        }
    }
}
