using System;
using System.Windows;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Carries the old and new time of a time-change routed event; the routed event it belongs to
    /// must be given at construction.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        #region Properties

        // Gets or sets the new time. 
        public TimeSpan NewTime { get; set; }

        // Gets or sets the old time. 
        public TimeSpan OldTime { get; set; }

        #endregion Properties

        #region Ctors

        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        #endregion Ctors
    }
}
