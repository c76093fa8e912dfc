/*
 * Shows an operation that failed in sync run history as a source attribute list beside a target
 * attribute list. The constructor stores both item views in dependency properties for the XAML to
 * bind, and binds the shared ShowSource command to this dialog. The Loaded handler then collapses
 * whichever sections have no attributes. The connector and connection ID properties pass straight
 * through to the named list controls, so they can only be set after construction. Executing
 * ShowSource toggles the source pane and the grid column widths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI
{
    public partial class RunHistoryOperationErrorDialog : DialogPage
    {
        /// <summary>
        /// Built in the constructor from this dialog and the reference-attribute value provider;
        /// the field keeps that behaviour object referenced for the dialog's lifetime.
        /// </summary>
        private readonly ObjectAttributesCommandBehaviour objectAttributesCommandBehaviour;        

        /// <summary>
        /// One static command shared by every instance; each dialog adds its own binding in the
        /// constructor, so execution routes to that instance's handler.
        /// </summary>
        private static RoutedCommand _showSource = new RoutedCommand();
        public static RoutedCommand ShowSource { get { return _showSource; } }

        #region Dependency Properties

        /// <summary>
        /// Registered with a null default, so the properties stay null until the constructor
        /// assigns the item views.
        /// </summary>
        public static readonly DependencyProperty SourceAttributesProperty = DependencyProperty.Register("SourceAttributes", typeof(QcPropertyViewCollection), typeof(RunHistoryOperationErrorDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty TargetAttributesProperty = DependencyProperty.Register("TargetAttributes", typeof(QcPropertyViewCollection), typeof(RunHistoryOperationErrorDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty SourceDescriptionProperty = DependencyProperty.Register("SourceDescription", typeof(string), typeof(RunHistoryOperationErrorDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty TargetDescriptionProperty = DependencyProperty.Register("TargetDescription", typeof(string), typeof(RunHistoryOperationErrorDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(RunHistoryOperationErrorDialog), new PropertyMetadata(null));
        public string SourceDescription { get { return (string)GetValue(SourceDescriptionProperty); } set { SetValue(SourceDescriptionProperty, value); } }
        public string TargetDescription { get { return (string)GetValue(TargetDescriptionProperty); } set { SetValue(TargetDescriptionProperty, value); } }
        public QcPropertyViewCollection SourceAttributes { get { return (QcPropertyViewCollection)GetValue(SourceAttributesProperty); } set { SetValue(SourceAttributesProperty, value); } }
        public QcPropertyViewCollection TargetAttributes { get { return (QcPropertyViewCollection)GetValue(TargetAttributesProperty); } set { SetValue(TargetAttributesProperty, value); } }
        public string ErrorMessage { get { return (string)GetValue(ErrorMessageProperty); } set { SetValue(ErrorMessageProperty, value); } }

        #endregion Dependency Properties

        /// <summary>
        /// sourceView and targetView are dereferenced at once, and their ItemView collections are
        /// later read for Count, so neither may be null.
        /// </summary>
        public RunHistoryOperationErrorDialog(IItemWithView<IOperation> sourceView, IItemWithView<IOperation> targetView, IRefAttrValuesProvider refAttrValueProvider)
        {
            // Must run first: the named controls used below and in the ID properties exist only
            // after the XAML is loaded.
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ShowSource, ExecutedShowSource));

            SourceAttributes = sourceView.ItemView;
            TargetAttributes = targetView.ItemView;
            objectAttributesCommandBehaviour = new ObjectAttributesCommandBehaviour(this, refAttrValueProvider);

            Loaded += RunHistoryOperationErrorDialog_Loaded;
        }

        void RunHistoryOperationErrorDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // With an empty source, the header, list and toggle button all collapse, so the source
            // cannot be reopened. An empty target only collapses its list.
            if (SourceAttributes.Count == 0)
            {
                SourceHeader.Visibility = SourceAttrList.Visibility = btnSource.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnSource.Visibility = Visibility.Visible;
            }
            TargetAttrList.Visibility = TargetAttributes.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        #region Connetor IDs

        /// <summary>
        /// Stores nothing itself; it reads and writes the list control's value.
        /// </summary>
        public Guid SourceConnectionId
        {
            get { return SourceAttrList.ConnectionId; }
            set { SourceAttrList.ConnectionId = value; }
        }

        public Guid TargetConnectionId
        {
            get { return TargetAttrList.ConnectionId; }
            set { TargetAttrList.ConnectionId = value; }
        }

        public string SourceConnectorId
        {
            get { return SourceAttrList.ConnectorId; }
            set
            {
                SourceAttrList.ConnectorId = value;
                // The icon is refreshed on every set, so the icon and list always reflect the same
                // connector.
                imgSourceCSIcon.Source = LocalConfiguration.GetIconSourceForConnector(value);
            }
        }

        public string TargetConnectorId
        {
            get { return TargetAttrList.ConnectorId; }
            set
            {
                TargetAttrList.ConnectorId = value;
                imgTargetCSIcon.Source = LocalConfiguration.GetIconSourceForConnector(value);
            }
        }

        #endregion Connetor IDs

        private void ExecutedShowSource(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be a boxed bool; a null or non-bool parameter makes the cast
            // throw. True collapses the source pane; false shows it again.
            bool showSource = (bool)e.Parameter;
            if (showSource)
            {
                SourceAttrList.Visibility = Visibility.Collapsed;
                SourceHeader.Visibility = Visibility.Collapsed;
                // The button text offers the opposite of the current state.
                btnSource.Content = "View Source Object >>>";

                // Show only the target object.
                MainGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                // Column 0 takes all remaining width while column 1 shrinks to its content.
                MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                SourceAttrList.Visibility = Visibility.Visible;
                SourceHeader.Visibility = Visibility.Visible;

                // Show source object and the target object.
                MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                // Both columns at 1 star split the width evenly, for example 400 and 400 of 800
                // pixels.
                MainGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                btnSource.Content = "Hide Source Object <<<";
            }
        }        
    }
}
