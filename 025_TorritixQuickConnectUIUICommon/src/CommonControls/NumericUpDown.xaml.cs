/*
 * Implements an integer spin box: a text box plus commands that step or commit an integer Value
 * kept within MinimumValue and MaximumValue. Typed text updates Value only when it parses and lies
 * in range. Losing focus replaces bad text, and Return runs ApplyValueCommand, which rewrites the
 * text from Value and raises ValueApplied. Clamping lives in the Value and MinimumValue property
 * setters, so it runs only when code goes through those properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        
        private const int DEFAULT_VALUE = 0;


        #region events

        /// <summary>
        /// Raised by ApplyValue on every commit, and also by the Value setter on each actual change
        /// when RaiseEventOnEveryChange is true.
        /// </summary>
        public event EventHandler ValueApplied;

        private void RaiseValueApplied()
        {
            if (ValueApplied != null)
                ValueApplied(this, System.EventArgs.Empty);
        }

        #endregion

        #region Constructor


        public NumericUpDown()
        {
            InitializeComponent();
            // Return inside the text box runs ApplyValueCommand with no parameter, which the
            // command ignores anyway.
            txtValue.InputBindings.Add(new InputBinding(ApplyValueCommand, new KeyGesture(Key.Return)));
            Loaded += new RoutedEventHandler(NumericUpDown_Loaded);
        }

        /// <summary>
        /// Pulls up a Value that is still below MinimumValue once the control loads, such as one
        /// set through the dependency property rather than the setter; a Value above MaximumValue
        /// is not corrected here.
        /// </summary>
        void NumericUpDown_Loaded(object sender, RoutedEventArgs e)
        {
            if (Value < MinimumValue)
                Value = MinimumValue;
        }

        #endregion

        #region props


        #region RaiseEventOnEveryChange

        /// <summary>
        /// When true, each actual change to Value raises ValueApplied, not only explicit commits.
        /// </summary>
        public static readonly DependencyProperty RaiseEventOnEveryChangeProperty =
            DependencyProperty.Register("RaiseEventOnEveryChange", typeof(bool), typeof(NumericUpDown),
                                        new FrameworkPropertyMetadata(false));

        public bool RaiseEventOnEveryChange
        {
            get { return (bool)GetValue(RaiseEventOnEveryChangeProperty); }
            set { SetValue(RaiseEventOnEveryChangeProperty, value); }
        }

        #endregion

        #region ApplyValueCommand

        private ICommand _applyValueCommand;

        /// <summary>
        /// Задает значение <see cref="Value"/> (если нужно, то оно корректируется на min или max)
        /// после применения введенного значения (нажатием на Return, или потерей фокуса контрола) в свойство <see cref="Value"/> 
        /// </summary>
        public ICommand ApplyValueCommand
        {
            get
            {
                if (_applyValueCommand == null)
                {
                    // Created once on first access and then reused; the string parameter is
                    // unused.
                    _applyValueCommand = new DelegateCommand<string>((o) =>
                        {
                            ApplyValue();
                        });
                }
                return _applyValueCommand;
            }
        }

        #endregion

        #region ChangeValueCommand

        private ICommand _changeValueCommand;


        /// <summary>
        /// Изменяет значение Value, в зависимости от параметра команды. <see cref="Value"/>.
        /// </summary>
        public ICommand ChangeValueCommand
        {
            get
            {
                if (_changeValueCommand == null)
                {
                    _changeValueCommand = new DelegateCommand<string>((o) =>
                    {
                        // The parameter must be an integer string such as "1" or "-1"; int.Parse
                        // throws on anything else, including null.
                        ChangeValue(int.Parse(o)); 
                    });
                }
                return _changeValueCommand;
            }
        }

        #endregion

        #region Value

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                // Clamps first: with range 0..10, setting 15 stores 10 and setting -3 stores 0. A
                // result equal to the current Value stores nothing and raises nothing.
                int tmp = value;
                if (value < MinimumValue)
                    tmp = MinimumValue;
                else if (value > MaximumValue)
                    tmp = MaximumValue;
                if (tmp != Value)
                {
                    SetValue(ValueProperty, tmp);
                    if (RaiseEventOnEveryChange)
                        RaiseValueApplied();
                }
            }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown),
                new PropertyMetadata(DEFAULT_VALUE));

        #endregion

        #region MaxValue

        public int MaximumValue
        {
            get { return (int)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.Register("MaximumValue", typeof(int), typeof(NumericUpDown),
            new FrameworkPropertyMetadata((int.MaxValue)));

        #endregion

        #region MinValue

        public int MinimumValue
        {
            get { return (int)GetValue(MinimumValueProperty); }
            set
            {
                // Stores the new minimum before pushing Value up, so the Value setter clamps
                // against the new bound; lowering the minimum leaves Value alone.
                SetValue(MinimumValueProperty, value);
                if (Value < value)
                    Value = value;
            }
        }

        public static readonly DependencyProperty MinimumValueProperty =
            DependencyProperty.Register("MinimumValue", typeof(int), typeof(NumericUpDown),
                new PropertyMetadata(DEFAULT_VALUE));

        #endregion

        #endregion

        #region private methods

        private void ChangeValue(int shift)
        {
            // Adds through the setter, so stepping past a bound stops at it: with Value 10 and
            // maximum 10, a shift of 1 leaves 10 and raises no event.
            Value += shift; ;
        }

        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            int buf =0;
            // Out-of-range or non-numeric text stays in the box without touching Value; with range
            // 0..10, typing "12" keeps the old Value until focus is lost.
            if (int.TryParse(txtValue.Text, out buf) &&
                buf >= MinimumValue && buf <= MaximumValue)
                if (buf != Value) 
                    Value = buf;
        }

        private void ApplyValue()
        {
            // Rewrites the text from Value, dropping any text that TextChanged rejected, then
            // raises ValueApplied even when nothing changed.
            if (txtValue.Text != Value.ToString())
            {
                txtValue.Text = Value.ToString();
            }
            RaiseValueApplied();
        }
        private void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            int buf =0 ;
            // TryParse leaves buf at 0 on failure. Text above the maximum becomes MaximumValue;
            // any other bad text becomes 0, which the setter then clamps (with minimum 5, "abc"
            // gives 5). The box is then rewritten to match.
            if (!int.TryParse(txtValue.Text, out buf) ||
                buf < MinimumValue || buf > MaximumValue)
            {
                Value = buf > MaximumValue ? MaximumValue : 0;
                txtValue.Text = Value.ToString();
            }


        }

        #endregion
    }
}
