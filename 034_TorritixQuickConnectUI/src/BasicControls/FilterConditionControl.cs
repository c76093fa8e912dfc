using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.BasicControls
{
    /// <summary>
    /// Shows the condition groups of one object type's filter (groups are OR-ed, the conditions
    /// of a group AND-ed), adds a condition through the filter condition dialog and removes a
    /// group. Removing raises FilterDeleted, so the owner can drop a filter left empty.
    /// </summary>
    public class FilterConditionControl : UserControl
    {
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(Filter), typeof(FilterConditionControl), new PropertyMetadata(null, (d, e) => ((FilterConditionControl)d).Refresh()));
        public static readonly DependencyProperty ObjectTypeProperty = DependencyProperty.Register("ObjectType", typeof(string), typeof(FilterConditionControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ConnectionDataProperty = DependencyProperty.Register("ConnectionData", typeof(ConnectionData), typeof(FilterConditionControl), new PropertyMetadata(null));
        public static readonly RoutedEvent FilterDeletedEvent = EventManager.RegisterRoutedEvent("FilterDeleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FilterConditionControl));

        private readonly ListBox _groups = new ListBox();

        public FilterConditionControl()
        {
            var add = new Button { Content = "Add condition" };
            add.Click += (s, e) => AddCondition();
            var remove = new Button { Content = "Remove" };
            remove.Click += (s, e) => RemoveSelectedGroup();

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_groups);
            Content = panel;
        }

        public event RoutedEventHandler FilterDeleted
        {
            add { AddHandler(FilterDeletedEvent, value); }
            remove { RemoveHandler(FilterDeletedEvent, value); }
        }

        public Filter Filter
        {
            get { return (Filter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public string ObjectType
        {
            get { return (string)GetValue(ObjectTypeProperty); }
            set { SetValue(ObjectTypeProperty, value); }
        }

        public ConnectionData ConnectionData
        {
            get { return (ConnectionData)GetValue(ConnectionDataProperty); }
            set { SetValue(ConnectionDataProperty, value); }
        }

        private void AddCondition()
        {
            if (Filter == null)
            {
                Filter = new Filter();
            }

            var model = new FilterConfigurationViewModel
            {
                CanUseOR = Filter.Count > 0,
                CanSelectObject = false,
                SelectedObject = ObjectType,
                ConnectionData = ConnectionData
            };

            if (CommonDialog.ShowDialog(new FilterConfiguration(), model) == true)
            {
                if (!model.CanUseOR || model.ApplyOR)
                {
                    var group = new SubFilter();
                    group.Add(model.ConfiguredCondition);
                    Filter.Add(group);
                }
                else
                {
                    Filter[Filter.Count - 1].Add(model.ConfiguredCondition);
                }

                Refresh();
            }
        }

        private void RemoveSelectedGroup()
        {
            int index = _groups.SelectedIndex;
            if (Filter != null && index >= 0)
            {
                Filter.RemoveAt(index);
                Refresh();
                RaiseEvent(new RoutedEventArgs(FilterDeletedEvent, this));
            }
        }

        private void Refresh()
        {
            _groups.ItemsSource = Filter == null ? null
                : Filter.Select((group, i) => string.Format("{0}{1} condition(s)", i == 0 ? string.Empty : "OR: ", group.Count)).ToList();
        }
    }
}
