/*
 * A ComboBox that turns a change of selection into a command call: when the control first loads,
 * it attaches one SelectionChanged handler that executes Command with the new SelectedIndex as its
 * parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#pragma warning disable 1591

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public class SplitButton : ComboBox
    {
        #region Fields

        /// <summary>
        /// Guards Initialize so that a repeated Loaded event, which WPF raises when the control
        /// re-enters the visual tree, does not attach a second handler and run the command twice.
        /// </summary>
        private bool _isInitialized;

        #endregion

        #region Properties

        public static readonly DependencyProperty
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitButton),
                new PropertyMetadata(null));

        public ICommand Command
        {
            get { return GetValue(CommandProperty) as ICommand; }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty
            CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(SplitButton),
                new PropertyMetadata(null));

        public IInputElement CommandTarget
        {
            get { return GetValue(CommandTargetProperty) as IInputElement; }
            set { SetValue(CommandTargetProperty, value); }
        }

        #endregion

        #region Constructor

        public SplitButton()
        {
            Loaded += SplitButton_Loaded;
        }
        #endregion
        #region Methods

        private void SplitButton_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void Initialize()
        {
            if (!_isInitialized)
            {
                SelectionChanged += (s1, e1) =>
                {
                    if (SelectedIndex != -1 && Command != null)
                    {
                        // Only a switch from one item to another runs the command; a first
                        // selection, where nothing is removed, is ignored, and index -1 is
                        // filtered out above.
                        if (e1.AddedItems.Count == 1 && e1.RemovedItems.Count == 1)
                        {
                            Command.Execute(SelectedIndex);
                        }
                    }
                };

                _isInitialized = true;
            }
        }
        #endregion
    }
}
