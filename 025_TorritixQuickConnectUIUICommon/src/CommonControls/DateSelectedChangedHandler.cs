/*
 * Declares the handler signature for date-selection change events, taking the sender and the
 * routed event arguments.
 */
namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public delegate void DateSelectedChangedEventHandler(object sender, DateSelectedChangedRoutedEventArgs e);
}
