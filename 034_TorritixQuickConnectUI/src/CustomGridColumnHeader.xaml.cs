/*
 * Code-behind for a grid column header whose filter text box runs the start-filtering command on
 * Return.
 */
using System.Windows;
using System.Windows.Input;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Interaction logic for CustomGridColumnHeader.xaml
    /// </summary>
    public partial class CustomGridColumnHeader : CustomGridColumnHeaderBase
    {
        public CustomGridColumnHeader()
        {
            this.InitializeComponent();
            // Pressing Return in the filter box raises SearchListCommands.StartFiltering, so
            // filtering can start from the keyboard without a button.
            this.txtFilter.InputBindings.Add(new InputBinding(SearchListCommands.StartFiltering, new KeyGesture(Key.Return)));
        }
    }
}
