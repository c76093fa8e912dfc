using System.Windows.Input;

namespace Torritix.QuickConnect.UI.UICommon.Commands
{
    /// <summary>
    /// Commands on an object's attributes and their new or old values; handled through CommandBindings of the element that shows them.
    /// </summary>
    public static class ObjectAttributesCommands
    {
        public static readonly RoutedUICommand ViewDetailsCommand = new RoutedUICommand("ViewDetailsCommand", "ViewDetailsCommand", typeof(ObjectAttributesCommands));
        public static readonly RoutedUICommand ViewOldDetailsCommand = new RoutedUICommand("ViewOldDetailsCommand", "ViewOldDetailsCommand", typeof(ObjectAttributesCommands));
        public static readonly RoutedUICommand MoreNewValuesCommand = new RoutedUICommand("MoreNewValuesCommand", "MoreNewValuesCommand", typeof(ObjectAttributesCommands));
        public static readonly RoutedUICommand MoreOldValuesCommand = new RoutedUICommand("MoreOldValuesCommand", "MoreOldValuesCommand", typeof(ObjectAttributesCommands));
    }
}
