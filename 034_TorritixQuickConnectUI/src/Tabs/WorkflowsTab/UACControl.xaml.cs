namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    /// <summary>
    /// Interaction logic for UACControl.xaml
    /// </summary>
    public partial class UACControl : AdvancedUserControl
    {
        /// <summary>
        /// The AccountOptions dependency property.
        /// </summary>
        public static readonly DependencyProperty AccountOptionsProperty =
            DependencyProperty.Register(
                "AccountOptions",
                typeof(AccountControlOptions),
                typeof(UACControl));

        /// <summary>
        /// The AccountControlConfigProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty AccountControlConfigProperty =
            DependencyProperty.Register(
                "AccountControlConfig",
                typeof(AccountControlConfigurationEntry),
                typeof(UACControl));

        /// <summary>
        /// Gets or sets the account options.
        /// </summary>
        /// <value>The account options.</value>
        public AccountControlOptions AccountOptions
        {
            // The default comes from registration without metadata, so for this reference type it
            // is null until set or bound. The public field lets XAML and other code refer to the
            // property directly.
            get { return (AccountControlOptions)GetValue(AccountOptionsProperty); }
            set { SetValue(AccountOptionsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the UAC config.
        /// </summary>
        /// <value>The UAC config.</value>
        public AccountControlConfigurationEntry AccountControlConfig
        {
            // This reads through the dependency property store, so bindings, styles and inherited
            // values apply rather than a backing field.
            get { return (AccountControlConfigurationEntry)GetValue(AccountControlConfigProperty); }
            set { SetValue(AccountControlConfigProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UACControl"/> class.
        /// </summary>
        public UACControl()
        {
            // InitializeComponent must run first, because it builds the element tree declared in
            // the XAML under the name "root".
            InitializeComponent();
        }
    }
}
