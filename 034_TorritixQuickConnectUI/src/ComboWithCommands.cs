/*
 * Turns a combo box into a command menu: picking an item runs Command with the chosen index, then
 * clears the selection so the same entry can be picked again. Opening the drop-down raises
 * CommandsCanExecute, giving listeners a chance to refresh item state before the list shows.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Torritix.QuickConnect.UI
{
    public class ComboWithCommands : ComboBox
    {

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ComboWithCommands), new PropertyMetadata(null));
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(ComboWithCommands), new PropertyMetadata(null));

        #region public interface

        public ICommand Command
        {
            get { return GetValue(CommandProperty) as ICommand; }
            set { SetValue(CommandProperty, value); }
        }

        public string Caption
        {
            get { return GetValue(CaptionProperty) as string; }
            set { SetValue(CaptionProperty, value); }
        }

        public event EventHandler CommandsCanExecute;
        private void RaiseCommandsCanExecute()
        {
            if (CommandsCanExecute != null)
            {
                // Listeners receive null as the sender, not this control.
                CommandsCanExecute(null, EventArgs.Empty);
            }
        }


        #endregion

        #region private part

        public ComboWithCommands()
        {
            Loaded += ComboWithCommands_Loaded;
        }

        void ComboWithCommands_Loaded(object sender, RoutedEventArgs e)
        {
            SelectionChanged += (s1, e1) =>
            {
                // Setting SelectedIndex to -1 below raises SelectionChanged again; this check
                // stops that second pass from executing the command.
                if (SelectedIndex != -1)
                {
                    if (Command != null)
                    {
                        Command.Execute(SelectedIndex);
                        SelectedIndex = -1;
                    }
                }
            };
        }

        static ComboWithCommands()
        {
            // Overriding metadata adds a change callback to the inherited IsDropDownOpen property
            // for this type only.
            IsDropDownOpenProperty.OverrideMetadata(typeof(ComboWithCommands), new FrameworkPropertyMetadata(IsDropDownOpenedChanged));
        }

        static void IsDropDownOpenedChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            var value = (bool)args.NewValue;
            var combo = depObject as ComboWithCommands;
            // Only opening raises the event; closing is ignored.
            if (value)
            {
                combo.RaiseCommandsCanExecute();
            }
        }

        #endregion
    }
}
