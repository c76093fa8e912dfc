/*
 * Dialog page for mapping a left-hand object to a partner that the user searches for. The
 * constructor receives the left item view, a provider of reference attribute values, a search
 * callback and a map callback. At load only the left list is shown. The search button asks the
 * callback for a partner object and then fills and shows the right list, or resets the search
 * panel when nothing is returned. DataReady follows the search result, and Validate runs the map
 * callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace Torritix.QuickConnect.UI
{
    public partial class RunHistoryManualMappingDialog : Torritix.QuickConnect.UI.UICommon.DialogPage
    {
        /// <summary>
        /// Dependency properties, so the XAML can bind the lists, captions and search caption to
        /// these values.
        /// </summary>
        public static readonly DependencyProperty LeftAttributesProperty =
            DependencyProperty.Register("LeftAttributes", typeof(QcPropertyViewCollection), typeof(RunHistoryManualMappingDialog));

        public static readonly DependencyProperty RightAttributesProperty =
            DependencyProperty.Register("RightAttributes", typeof(QcPropertyViewCollection), typeof(RunHistoryManualMappingDialog));

        public static readonly DependencyProperty LeftDescriptionProperty =
            DependencyProperty.Register("LeftDescription", typeof(String), typeof(RunHistoryManualMappingDialog));

        public static readonly DependencyProperty RightDescriptionProperty =
            DependencyProperty.Register("RightDescription", typeof(String), typeof(RunHistoryManualMappingDialog));

        public static readonly DependencyProperty SearchCaptionProperty =
            DependencyProperty.Register("SearchCaption", typeof(String), typeof(RunHistoryManualMappingDialog));


        public string SearchCaption
        {
            get { return (string)GetValue(SearchCaptionProperty); }
            set { SetValue(SearchCaptionProperty, value); }
        }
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

        private readonly ObjectAttributesCommandBehaviour objectAttributesCommandBehaviour;

        /// <summary>
        /// Receives the dialog itself, so the callback can read its properties. It returns the
        /// object to map with, or null when there is none.
        /// </summary>
        private readonly Func<RunHistoryManualMappingDialog, IItemWithView<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry>> findObjectToMapWith;

        /// <summary>
        /// Run by Validate; when it is null, Validate returns false.
        /// </summary>
        private readonly Action mapObjects;

        /// <summary>
        /// DataReady starts false because no partner object has been found yet. InitializeComponent
        /// must come before any access to named elements.
        /// </summary>
        public RunHistoryManualMappingDialog(IItemWithView<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry> leftView, IRefAttrValuesProvider refAttrValueProvider, Func<RunHistoryManualMappingDialog, IItemWithView<Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry>> findObjectToMapWith, Action mapObjects)
        {
            DataReady = false;

            InitializeComponent();

            LeftAttributes = leftView.ItemView;
            objectAttributesCommandBehaviour = new ObjectAttributesCommandBehaviour(this, refAttrValueProvider);

            this.findObjectToMapWith = findObjectToMapWith;
            this.mapObjects = mapObjects;

            this.Loaded += NotMappedDialog_Loaded;
        }

        /// <summary>
        /// Only the left list is shown here; the right list stays hidden until a search finds an
        /// object.
        /// </summary>
        void NotMappedDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.LeftAttrList.Visibility = Visibility.Visible;
        }

        public Guid LeftConnectionId
        {
            get { return this.LeftAttrList.ConnectionId; }
            set { this.LeftAttrList.ConnectionId = value; }
        }

        /// <summary>
        /// This value is stored on the list control, so it is usable only after construction, even
        /// while the right list is hidden.
        /// </summary>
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
                // Changing the connector also swaps the icon beside the right list.
                this.imgRightCSIcon.Source = LocalConfiguration.GetIconSourceForConnector(value);
            }
        }

        /// <summary>
        /// Runs the map callback and returns true, or returns false when the dialog was built
        /// without one.
        /// </summary>
        public override bool Validate()
        {
            if (mapObjects != null)
            {
                mapObjects();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The callback runs synchronously on the UI thread. A non-null result fills
        /// RightAttributes, swaps the search panel for the right list and sets DataReady. A null
        /// result restores the search panel and clears DataReady, so a failed repeat search
        /// withdraws an earlier match.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            var mappingProvider = findObjectToMapWith(this);
            if (mappingProvider != null)
            {
                RightAttributes = mappingProvider.ItemView;

                btnSearchAgain.Visibility = Visibility.Visible;
                RightAttrList.Visibility = Visibility.Visible;
                pnlSearch.Visibility = Visibility.Hidden;

                DataReady = true;
            }
            else
            {
                btnSearchAgain.Visibility = Visibility.Hidden;
                RightAttrList.Visibility = Visibility.Hidden;
                pnlSearch.Visibility = Visibility.Visible;

                DataReady = false;
            }
        }
    }
}
