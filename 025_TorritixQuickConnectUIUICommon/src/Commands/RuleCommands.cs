using System.Windows.Input;

namespace Torritix.QuickConnect.UI.UICommon.Commands
{
    /// <summary>
    /// Commands on the attribute rules of a rule configuration dialog; handled through CommandBindings of the element that shows them.
    /// </summary>
    public static class RuleCommands
    {
        public static readonly RoutedUICommand Add = new RoutedUICommand("Add", "Add", typeof(RuleCommands));
        public static readonly RoutedUICommand Edit = new RoutedUICommand("Edit", "Edit", typeof(RuleCommands));
        public static readonly RoutedUICommand Remove = new RoutedUICommand("Remove", "Remove", typeof(RuleCommands));
        public static readonly RoutedUICommand Move = new RoutedUICommand("Move", "Move", typeof(RuleCommands));
    }
}
