/*
 * Exposes the WPF routed commands Sort and StartFiltering. Each is created once in a static field,
 * and its read-only property always returns that same instance, so every binding and handler
 * shares it.
 */
using System.Windows.Input;

namespace Torritix.QuickConnect.UI
{
    public static class SearchListCommands
    {
        private static RoutedCommand _sort = new RoutedCommand();
        private static RoutedCommand _startFiltering = new RoutedCommand();
        private static RoutedCommand _cancelFiltering = new RoutedCommand();

        public static RoutedCommand Sort
        {
            get
            {
                return _sort;
            }
        }

        public static RoutedCommand StartFiltering
        {
            get
            {
                return _startFiltering;
            }
        }
    }
}
