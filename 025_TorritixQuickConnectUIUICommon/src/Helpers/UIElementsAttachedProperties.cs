/*
 * Attached properties for templates. ListViewColumnsSpaceAdd is a plain bool flag with no
 * callback, while ContentPresenterForeground pushes a brush into the TextBlocks found under the
 * element it is set on. A brush change runs OnContentPresenterForegroundChanged, which hands a
 * non-null brush to a recursive walk of the visual tree. The walk only reaches what is already in
 * that tree when the value changes, so elements created later do not get the brush from this
 * change.
 */
namespace Torritix.QuickConnect.UI.UICommon.Helpers
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Simulate the templatebindings in the controllertemplate of the CombineValuePropertiesControl
    /// </summary>
    public static class UIElementsAttachedProperties
    {
        /// <summary>
        /// Defaults to an opaque dark grey brush with ARGB 255, 40, 40, 40; the callback runs only
        /// on a change, so an element left at this default gets nothing pushed into it.
        /// </summary>
        public static DependencyProperty ContentPresenterForegroundProperty = DependencyProperty.RegisterAttached(
            "ContentPresenterForeground",
            typeof(System.Windows.Media.Brush),
            typeof(UIElementsAttachedProperties),
            new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 40, 40, 40)),
            FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnContentPresenterForegroundChanged)));

        public static DependencyProperty ListViewColumnsSpaceAddProperty = DependencyProperty.RegisterAttached(
            "ListViewColumnsSpaceAdd",
            typeof(bool),
            typeof(UIElementsAttachedProperties),
            new FrameworkPropertyMetadata(false));

        public static void SetListViewColumnsSpaceAdd(FrameworkElement fe, bool space)
        {
            fe.SetValue(ListViewColumnsSpaceAddProperty, space);
        }

        public static bool GetListViewColumnsSpaceAdd(DependencyObject target)
        {
            return (bool)target.GetValue(ListViewColumnsSpaceAddProperty);
        }

        public static void SetContentPresenterForeground(FrameworkElement fe, System.Windows.Media.Brush brush)
        {
            fe.SetValue(ContentPresenterForegroundProperty, brush);
        }

        public static Brush GetContentPresenterForeground(DependencyObject target)
        {
            return (Brush)target.GetValue(ContentPresenterForegroundProperty);
        }

        private static void OnContentPresenterForegroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A null brush is ignored, so clearing the property leaves the last pushed brush in
            // place on the TextBlocks.
            if (e.NewValue is Brush)
            {
                Brush b = e.NewValue as Brush;
                if (b != null)
                {
                    SetControlForegroundColor(o as FrameworkElement, b);
                }
            }
        }

        private static bool SetControlForegroundColor(FrameworkElement control, Brush brush)
        {
            if (control == null)
            {
                return false;
            }

            // A TextBlock is treated as a leaf: its Foreground is set and its own visual children
            // are not visited.
            if (control is TextBlock)
            {
                (control as TextBlock).Foreground = brush;
                return false;
            }

            int amount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(control);
            if (amount > 0)
            {
                for (int i = 0; i < amount; i++)
                {
                    FrameworkElement child = System.Windows.Media.VisualTreeHelper.GetChild(control, i) as FrameworkElement;

                    if (child != null)
                    {
                        if (!SetControlForegroundColor(child, brush))
                        {
                            return false;
                        }
                    }
                }
            }
            else if (control is ContentPresenter)
            {
                SetControlForegroundColor((control as ContentPresenter).Content as FrameworkElement, brush);
            }

            return true;
        }
    }
}
