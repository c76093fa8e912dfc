using System;
using System.Windows;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Carries the old and new date of a date-change routed event; the routed event it belongs to
    /// must be given at construction.
    /// </summary>
    public class DateSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public DateTime NewDate { get; set; }

        public DateTime OldDate { get; set; }

        public DateSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }
}
