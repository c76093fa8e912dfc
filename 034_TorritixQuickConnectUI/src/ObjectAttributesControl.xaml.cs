namespace Torritix.QuickConnect.UI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// ObjectAttributesControl
    /// </summary>
    public partial class ObjectAttributesControl : UserControl
    {
        /// <summary>
        /// The attribute dependency property.
        /// </summary>
        private static readonly DependencyProperty AttributesProperty = DependencyProperty.Register(
            "Attributes",
            typeof(QcPropertyViewCollection),
            typeof(ObjectAttributesControl),
            new PropertyMetadata(null));

        /// <summary>
        /// The automation id dependency property.
        /// </summary>
        private static readonly DependencyProperty AutomationIdProperty = DependencyProperty.Register(
            "AutomationId",
            typeof(String),
            typeof(ObjectAttributesControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        public QcPropertyViewCollection Attributes
        {
            // Attributes is a dependency property registered with a null default, so until a
            // binding or caller sets it this returns null. Its field is private, so bindings and
            // styles reach it only by the registered name "Attributes".
            get { return (QcPropertyViewCollection)GetValue(AttributesProperty); }
            set { this.SetValue(AttributesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the automation id.
        /// </summary>
        /// <value>
        /// The automation id.
        /// </value>
        public String AutomationId
        {
            // AutomationId is likewise read from the dependency property store and defaults to
            // null.
            get { return (String)GetValue(AutomationIdProperty); }
            set { this.SetValue(AutomationIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the connection id.
        /// </summary>
        /// <value>The connection id.</value>
        public System.Guid ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the connector id.
        /// </summary>
        /// <value>
        /// The connector id.
        /// </value>
        public String ConnectorId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectAttributesControl"/> class.
        /// </summary>
        public ObjectAttributesControl()
        {
            // InitializeComponent loads the XAML, which names the root element "root"; it must run
            // before any named element is used.
            InitializeComponent();
        }
    }
}
