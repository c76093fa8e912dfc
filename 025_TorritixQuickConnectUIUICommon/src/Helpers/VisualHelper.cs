using System.Windows;
using System.Windows.Media;

namespace Torritix.QuickConnect.UI.UICommon.Helpers
{
    /// <summary>
    /// It is used to find a element by its name/type in a specified subvisual tree 
    /// </summary>
    public class VisualHelper
    {
        /// <summary>
        /// Get Control by its name or type at visual tree.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="rootObject">Root DependencyObject.</param>
        /// <param name="name">Object Name.</param>
        public static T GetObjectInVisualTree<T>(DependencyObject rootObject, string name = null) where T : FrameworkElement
        {
            // Depth-first, pre-order search in which the root itself is never tested. A null or
            // empty name matches the first T found, names compare case-sensitively, and the result
            // is null when nothing matches.
            int count = VisualTreeHelper.GetChildrenCount(rootObject);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(rootObject, i);
                T result = child as T;
                if (result != null)
                {
                    if (string.IsNullOrEmpty(name) || result.Name.Equals(name))
                    {
                        return result;
                    }
                }

                // A T with the wrong name is still searched below.
                result = GetObjectInVisualTree<T>(child, name);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
