using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.BasicControls
{
    /// <summary>
    /// Lets the user pick an object class of the chosen connection's schema.
    /// </summary>
    public class ClassPreSelectionControl : UserControl
    {
        public static readonly DependencyProperty ConnectionDataProperty = DependencyProperty.Register("ConnectionData",
            typeof(ConnectionData), typeof(ClassPreSelectionControl), new PropertyMetadata(null, OnConnectionDataChanged));

        public static readonly DependencyProperty SelectedClassProperty = DependencyProperty.Register("SelectedClass",
            typeof(ClassSchemaDefinition), typeof(ClassPreSelectionControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly ComboBox _classes = new ComboBox { DisplayMemberPath = "Name" };

        public ClassPreSelectionControl()
        {
            _classes.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedClass") { Source = this, Mode = BindingMode.TwoWay });
            Content = _classes;
        }

        public ConnectionData ConnectionData
        {
            get { return (ConnectionData)GetValue(ConnectionDataProperty); }
            set { SetValue(ConnectionDataProperty, value); }
        }

        public ClassSchemaDefinition SelectedClass
        {
            get { return (ClassSchemaDefinition)GetValue(SelectedClassProperty); }
            set { SetValue(SelectedClassProperty, value); }
        }

        private static void OnConnectionDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ClassPreSelectionControl)d;
            var data = e.NewValue as ConnectionData;
            control._classes.ItemsSource = data == null ? null : data.ConnectorSchemaClasses;
        }
    }
}
