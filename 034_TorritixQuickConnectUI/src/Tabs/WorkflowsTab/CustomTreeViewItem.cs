using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    //Tree view item that wraps a container entry and tracks whether the entry and its children are included.
    public class CustomTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// One routed command shared by every item; ExecutedStateChanged has the handler signature
        /// a command binding expects.
        /// </summary>
        private static RoutedCommand _stateChanged = new RoutedCommand();
        public static RoutedCommand StateChanged
        {
            get { return _stateChanged; }
        }
        
        // IsCheckBoxVisible is a dependency property with a default value of false, it is used to show the check boxes.
        public static readonly DependencyProperty IsCheckBoxVisibleProperty = DependencyProperty.Register("IsCheckBoxVisible", typeof(bool), typeof(CustomTreeViewItem), new PropertyMetadata(false));
        public bool IsCheckBoxVisible
        {
            get { return (bool)GetValue(IsCheckBoxVisibleProperty); }
            set { SetValue(IsCheckBoxVisibleProperty, value); }
        }
        
        // IsIncluded is a dependency property with a default value of false, it determines whether the item is included.
        public static readonly DependencyProperty IsIncludedProperty = DependencyProperty.Register("IsIncluded", typeof(bool), typeof(CustomTreeViewItem), new PropertyMetadata(false, IsIncludedChangedCallback));
        public bool IsIncluded
        {
            get { return (bool)GetValue(IsIncludedProperty); }
            set { SetValue(IsIncludedProperty, value); }
        }

        // IsExpandedOnce is a dependency property with a default value of false. 
        public static readonly DependencyProperty IsExpandedOnceProperty = DependencyProperty.Register("IsExpandedOnce", typeof(bool), typeof(CustomTreeViewItem), new PropertyMetadata(false));
        public bool IsExpandedOnce
        {
            get { return (bool)GetValue(IsExpandedOnceProperty); }
            set { SetValue(IsExpandedOnceProperty, value); }
        }

        // ItemData is a dependency property with a null default value. 
        public static readonly DependencyProperty ItemDataProperty = DependencyProperty.Register("ItemData", typeof(ContainerEntry), 
            typeof(CustomTreeViewItem), new PropertyMetadata(null, ItemDataChangedCallback));
        public ContainerEntry ItemData
        {
            get { return (ContainerEntry)GetValue(ItemDataProperty); }
            set { SetValue(ItemDataProperty, value); }
        }
        
        // IsChildrenIncluded is a dependency property with a default value of false, it reflects the inclusion state of the item's children.
        public static readonly DependencyProperty IsChildrenIncludedProperty = DependencyProperty.Register("IsChildrenIncluded", typeof(bool), typeof(CustomTreeViewItem), new PropertyMetadata(false, IsChildrenIncludedChangedCallback));
        public bool IsChildrenIncluded
        {
            get { return (bool)GetValue(IsChildrenIncludedProperty); }
            set { SetValue(IsChildrenIncludedProperty, value); }
        }
        
        // This function is triggered when the 'IsIncluded' property changes so that any time the item is included/excluded, the child items also change. 
        private static void IsIncludedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem item = d as CustomTreeViewItem;
            // Every entry in Items must be a CustomTreeViewItem, or this cast throws. With no
            // children, nothing is pushed down.
            foreach (CustomTreeViewItem child in item.Items)
            {
                // The chained assignment sets IsIncluded first, which runs this callback on the
                // child and cascades through the whole subtree. IsChildrenIncluded is set next so
                // the parent summary is recomputed. Both callbacks fire only when a value actually
                // changes, which ends the recursion.
                child.IsChildrenIncluded = child.IsIncluded = (bool)e.NewValue;
            }
        }

        // This function is triggered when the 'IsChildrenIncluded' property changes. The parent item's 'IsChildrenIncluded' property is recomputed
        // from the state of all of its children.
        private static void IsChildrenIncludedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem changedObject = d as CustomTreeViewItem;
            // Parent is the logical parent. For a top-level item it is the TreeView, so the cast
            // yields null and propagation stops at the root.
            CustomTreeViewItem parentObject = changedObject.Parent as CustomTreeViewItem;

            if (parentObject != null)
            {
                // If the object is included, set IsChildrenIncluded to true only if all children are included 
                if (parentObject.IsIncluded)
                {
                    bool tempIsChildIncluded = true;
                    foreach (CustomTreeViewItem child in parentObject.Items)
                    {
                        // An included parent stays fully included only if every child is included
                        // and fully included itself. With no children the result is true.
                        if (!child.IsIncluded || !child.IsChildrenIncluded)
                        {
                            tempIsChildIncluded = false;
                            break;
                        }
                    }
                    // Assigning this runs the same callback on the parent, so the summary bubbles
                    // up one level at a time until a value stays unchanged.
                    parentObject.IsChildrenIncluded = tempIsChildIncluded;
                }
                // If the object is not included, set IsChildrenIncluded to false only if no children are included 
                else
                {
                    bool tempIsChildIncluded = false;
                    foreach (CustomTreeViewItem child in parentObject.Items)
                    {
                        // An excluded parent reports partial inclusion if any child is included or
                        // has included descendants. With no children the result is false.
                        if (child.IsIncluded || child.IsChildrenIncluded)
                        {
                            tempIsChildIncluded = true;
                            break;
                        }
                    }
                    parentObject.IsChildrenIncluded = tempIsChildIncluded;
                }
            }
        }
        
        // Called when 'ItemData' property changes, sets the 'Header' property to the item's display name. 
        private static void ItemDataChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomTreeViewItem item = d as CustomTreeViewItem;
            // Setting ItemData to null throws here, because NewValue is cast and dereferenced
            // without a check.
            item.Header = (e.NewValue as ContainerEntry).DisplayName;
        }
        
        // Creates a new CustomTreeViewItem for the given container entry. 
        public CustomTreeViewItem(ContainerEntry n)
        {
            // Assigning ItemData runs ItemDataChangedCallback, which sets Header. A null entry
            // throws.
            ItemData = n;
        }
        
        // Called when the CheckBox of the CustomTreeViewItem is clicked, both 'IsIncluded' and 'IsChildrenIncluded' values are changed.
        public void ExecutedStateChanged(object sender, ExecutedRoutedEventArgs e)
        {            
            // Toggling IsIncluded first pushes the new state down to all children.
            IsIncluded = !IsIncluded;
            // This makes the item read as either wholly included or wholly excluded. When the
            // value changes, it triggers the parent's recompute.
            IsChildrenIncluded = IsIncluded;
        }                                                                                                                                                        
    }
}
