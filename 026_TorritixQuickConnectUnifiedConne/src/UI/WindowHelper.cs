using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// Window lookups shared by the dialogs: the window a new dialog belongs to, and the parts of a
    /// window's chrome and visual tree they adjust.
    /// </summary>
    public static class WindowHelper
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        /// <summary>
        /// The most recently opened window that is still shown, or the main window; null when the
        /// application has no window.
        /// </summary>
        public static Window LastOpenedPage
        {
            get
            {
                if (Application.Current == null)
                {
                    return null;
                }

                return Application.Current.Windows.Cast<Window>().LastOrDefault(w => w.IsVisible) ?? Application.Current.MainWindow;
            }
        }

        public static void HideMinimizeAndMaximizeButtons(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
            {
                return;
            }

            int style = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, style & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Depth-first search of the visual tree under root for an element of type T with the given
        /// name; null when there is none.
        /// </summary>
        public static T GetObjectInVisualTree<T>(DependencyObject root, string name) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                var element = child as T;
                if (element != null && element.Name == name)
                {
                    return element;
                }

                T found = GetObjectInVisualTree<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
    }
}
