/*
 * A TextBox that carries a watermark string, "Not specified" by default, and exposes a command
 * that empties its text, enabled only while there is text. It takes on the application's implicit
 * TextBox style at construction.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public class WatermarkedTextBoxAdvanced : TextBox
    {
        #region Fields

        ICommand _clearTextCommand;

        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(WatermarkedTextBoxAdvanced),
                new FrameworkPropertyMetadata("Not specified"));

        #endregion Fields

        #region Properties

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public ICommand ClearTextCommand
        {
            get
            {
                // Created once on first read and reused. The Button parameter is accepted, but
                // ClearText does not use it.
                return _clearTextCommand ?? (_clearTextCommand = new DelegateCommand<Button>(ClearText,
                    o => CanClearText()));
            }
        }

        #endregion Properties

        #region Ctors

        public WatermarkedTextBoxAdvanced()
        {
            // A derived control does not pick up the style keyed by typeof(TextBox) on its own, so
            // it is looked up explicitly. FindResource throws if no such resource exists.
            Style = FindResource(typeof(TextBox)) as Style;
        }

        #endregion Ctors

        #region Methods

        void ClearText(Button root)
        {
            Text = null;
        }

        bool CanClearText()
        {
            return !string.IsNullOrEmpty(Text);
        }

        #endregion Methods
    }
}
