/*
 * Shows a modal message dialog with a caption, detail text, a per-type icon and one or two
 * buttons, and returns the result of ShowDialog to the caller. Every static Show overload ends in
 * the four-argument Show, which builds a window, fills it through InitializeDialogContent,
 * attaches it to the active application window and blocks until it closes. Icons are looked up
 * once, in the static constructor, and shared by every dialog. The button handlers set
 * DialogResult, which closes the window and becomes the value that Show returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using Torritix.QuickConnect.UnifiedConnectorModel.Properties;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// Interaction logic for QCMessageBox.xaml
    /// </summary>
    public partial class QCMessageBox : Window
    {


        #region private fields, constructors

        /// <summary>
        /// Icons keyed by window type, shared by all instances; an entry is null when
        /// TryFindResource finds no matching ImageSource.
        /// </summary>
        private static Dictionary<InformationWindowType, ImageSource> _icons;

        /// <summary>
        /// Runs once before the first use of the class, so Application.Current must already exist
        /// and hold these resources before any Show call.
        /// </summary>
        static QCMessageBox()
        {
            _icons = new Dictionary<InformationWindowType, ImageSource>();
            _icons.Add(InformationWindowType.Error, Application.Current.TryFindResource("ic_status_error_24") as ImageSource);
            _icons.Add(InformationWindowType.Information, Application.Current.TryFindResource("ic_status_info_blu_24") as ImageSource);
            _icons.Add(InformationWindowType.Question, Application.Current.TryFindResource("ic_status_help_blu_24") as ImageSource);
            _icons.Add(InformationWindowType.Warning, Application.Current.TryFindResource("ic_status_warning_24") as ImageSource);
        }

        public QCMessageBox()
        {
            InitializeComponent();
        }

        #endregion

        #region public methods

        public static bool? Show(string textDetails, string messageBoxText, InformationWindowType windowType)
        {
            return Show(textDetails, messageBoxText, windowType, null);
        }

        public static bool? Show(string textDetails, string messageBoxText, InformationWindowType windowType, Exception possibleException)
        {
            QCMessageBox wind = new QCMessageBox();
            wind.InitializeDialogContent(textDetails,
                                         messageBoxText,
                                         windowType,
                                         possibleException);
            // Takes the first window that currently has focus as owner, so the dialog opens over
            // it; with no active window the owner stays null.
            wind.Owner = (from w in Application.Current.Windows.Cast<Window>() where w.IsActive select w).FirstOrDefault();
            // An ownerless dialog needs its own taskbar entry, a screen-centred position and an
            // icon, because there is no owner to inherit them from.
            if (wind.Owner == null)
            {
                wind.ShowInTaskbar = true;
                wind.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Converts the GDI icon handle from the project resources into a WPF BitmapSource;
                // Int32Rect.Empty takes the whole image.
                wind.Icon = Imaging.CreateBitmapSourceFromHIcon(Torritix.QuickConnect.UnifiedConnectorModel.Properties.Resources.QC.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            return wind.ShowDialog();
        }


        public static bool? Show(string textDetails, string messageBoxText)
        {
            // With no type given, the dialog is an Error dialog.
            return QCMessageBox.Show(textDetails, messageBoxText, InformationWindowType.Error, null);
        }

        public static bool? Show(Exception exc)
        {
            return Show(exc, "Error");
        }

        public static bool? Show(Exception exc, string messageBoxText)
        {
            // For an exception whose message is "Timeout", the detail text becomes "Details:"
            // followed by a line break and "Timeout", and the dialog type is Error.
            return QCMessageBox.Show(String.Format("Details:\r\n{0}", exc.Message), messageBoxText, InformationWindowType.Error, exc);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Initialize content with provided values.
        /// </summary>
        protected void InitializeDialogContent(string textDetails, string messageboxText, InformationWindowType windowType, Exception possibleException)
        {
            // Sets the button labels for each type; only Question keeps the Cancel button visible,
            // so only it can return false through a button. Any other value keeps the labels
            // defined in the XAML.
            switch (windowType)
            {
                case InformationWindowType.Error:
                    this.btnOk.Content = "Close";
                    // IsCancel makes the Escape key activate the single Close button.
                    this.btnOk.IsCancel = true;
                    this.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case InformationWindowType.Question:
                    this.btnOk.Content = "Yes";
                    this.btnCancel.Content = "No";
                    break;
                case InformationWindowType.Information:
                    this.btnOk.Content = "OK";
                    this.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case InformationWindowType.Warning:
                    this.btnOk.Content = "Close";
                    this.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    break;
            }
            // The dictionary has keys only for the four handled types, so any other value fails
            // here.
            this.imgIcon.Source = _icons[windowType];
            this.lblCaption.Text = messageboxText;
            this.txtDescription.Text = textDetails;
        }




        #endregion

        #region event handlers

        /// <summary>
        /// Ok button handler.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and this value
            // becomes what Show returns.
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel button handler.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Header drag enable handler.
        /// </summary>
        private void headerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left mouse button is held down, which is why it is
            // called from this event.
            this.DragMove();
        }

        #endregion


    }
}
