/*
 * Attached properties that let a list run an ICommand on a mouse double-click. Setting
 * ItemDoubleClick or ListDoubleClick on a control hooks its MouseDoubleClick event, and clearing
 * it back to null unhooks it; the handlers then read the command back from the same property on
 * the sender. ItemDoubleClick passes the clicked data item to the command, while ListDoubleClick
 * passes the list itself. In both cases a click counts only when it lands inside an item
 * container, and the handlers treat the sender as a ListBox.
 */
namespace Torritix.QuickConnect.UI.UICommon.Helpers
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public static class ListHelper
    {
        /// <summary>
        /// Registered under the name "ItemDoubleClick", which is the name the SetItemDoubleClick
        /// and GetItemDoubleClick accessors match for use from XAML.
        /// </summary>
        public static DependencyProperty ItemDoubleClickCommandProperty = DependencyProperty.RegisterAttached(
            "ItemDoubleClick",
            typeof(ICommand),
            typeof(ListHelper),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ItemDoubleClickChanged)));

        public static DependencyProperty ListDoubleClickCommandProperty = DependencyProperty.RegisterAttached(
            "ListDoubleClick",
            typeof(ICommand),
            typeof(ListHelper),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ListDoubleClickChanged)));

        public static void SetItemDoubleClick(DependencyObject target, ICommand value)
        {
            target.SetValue(ItemDoubleClickCommandProperty, value);
        }

        public static ICommand GetItemDoubleClick(DependencyObject target)
        {
            return (ICommand)target.GetValue(ItemDoubleClickCommandProperty);
        }

        public static void SetListDoubleClick(DependencyObject target, ICommand value)
        {
            target.SetValue(ListDoubleClickCommandProperty, value);
        }

        public static ICommand GetListDoubleClick(DependencyObject target)
        {
            return (ICommand)target.GetValue(ListDoubleClickCommandProperty);
        }

        private static void ListDoubleClickChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Control c = target as Control;
            if (c != null)
            {
                // Only the null-to-command and command-to-null changes touch the event, so
                // swapping one command for another keeps the single handler already attached
                // instead of adding a second one.
                if ((e.NewValue != null) && (e.OldValue == null))
                {
                    c.MouseDoubleClick += MouseListDoubleClickHandler;
                }
                else if ((e.NewValue == null) && (e.OldValue != null))
                {
                    c.MouseDoubleClick -= MouseListDoubleClickHandler;
                }
            }
        }

        private static void MouseListDoubleClickHandler(object sender, MouseButtonEventArgs e)
        {
            ListBox list = sender as ListBox;
            DependencyObject d = e.OriginalSource as DependencyObject;
            // ContainerFromElement walks up from the clicked element to the item container that
            // holds it and gives null for a click outside any item, which is then ignored.
            DependencyObject container = list.ContainerFromElement(d);

            if ((sender != null) && (d != null) && (container != null))
            {
                ICommand command = list.GetValue(ListDoubleClickCommandProperty) as ICommand;
                if (command != null)
                {
                    // The command receives the ListBox itself, not the clicked item.
                    command.Execute(sender);
                }
            }
        }

        private static void ItemDoubleClickChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Control c = target as Control;
            if (c != null)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    c.MouseDoubleClick += MouseItemDoubleClickHandler;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    c.MouseDoubleClick -= MouseItemDoubleClickHandler;
                }
            }
        }

        private static void MouseItemDoubleClickHandler(object sender, MouseButtonEventArgs e)
        {
            ListBox list = sender as ListBox;
            DependencyObject d = e.OriginalSource as DependencyObject;

            if (d != null)
            {
                // Finding the container first means double-clicks on the list's empty area never
                // reach the command.
                DependencyObject container = list.ContainerFromElement(d);

                if ((sender != null) && (container != null))
                {
                    object item = list.ItemContainerGenerator.ItemFromContainer(container);

                    ICommand command = list.GetValue(ItemDoubleClickCommandProperty) as ICommand;
                    if (command != null)
                    {
                        // Passes the data item behind the container when there is one, and
                        // otherwise falls back to the list itself.
                        command.Execute(item ?? list);
                    }
                }
            }
        }
    }
}
