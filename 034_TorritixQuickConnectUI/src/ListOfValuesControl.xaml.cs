/*
 * WPF user control that keeps a string collection in a dependency property, so the list can be set
 * from XAML; the CLR property only reads and writes that store.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Interaction logic for ListOfValuesControl.xaml
    /// </summary>
    public partial class ListOfValuesControl : UserControl
    {
        public ListOfValuesControl()
        {
            InitializeComponent();
        }

        public ObservableCollection<string> ValueList
        {
            get { return (ObservableCollection<string>)GetValue(ValueListProperty); }
            set { SetValue(ValueListProperty, value); }
        }

        /// <summary>
        /// Registered with null metadata, so the default is null and the getter returns null until
        /// a list is assigned.
        /// </summary>
        private static readonly DependencyProperty ValueListProperty = DependencyProperty.Register("ValueList", typeof(ObservableCollection<string>), typeof(ListOfValuesControl), null);
    }
}
