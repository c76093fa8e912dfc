/*
 * Declares the handler signature for time-selection change events, taking the sender and the
 * routed event arguments.
 */
namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
