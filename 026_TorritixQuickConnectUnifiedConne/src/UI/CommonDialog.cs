using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// The buttons a CommonDialog shows under its page.
    /// </summary>
    public enum CommonDialogTypes
    {
        OkCancel,
        CommitCancel,
    }

    /// <summary>
    /// How a CommonDialog was closed.
    /// </summary>
    public enum CommonDialogResult
    {
        Ok,
        Cancel,
        Yes,
        No,
        Run,
        QuickRun,
    }

    /// <summary>
    /// A modal window that hosts one SimpleDialogPage as its content, with the page's title and
    /// a row of buttons under it. The confirm button is enabled while the page's DataReady holds
    /// and closes the dialog only when the page's Validate returns true.
    /// </summary>
    public class CommonDialog : Window
    {
        private readonly SimpleDialogPage page;
        private CommonDialogResult? result;

        private CommonDialog(SimpleDialogPage page, string title, CommonDialogTypes type)
        {
            this.page = page;
            Title = title ?? page.PageTitle;
            Owner = WindowHelper.LastOpenedPage;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = Owner == null;
            Template = CreateTemplate(type == CommonDialogTypes.CommitCancel ? "Commit" : "OK");
            Content = page;
        }

        /// <summary>
        /// How the dialog was closed. Setting it closes the dialog with that answer, so a page
        /// that offers its own choices (Yes, No, Run...) ends the dialog through it.
        /// </summary>
        public CommonDialogResult Result
        {
            get
            {
                return result ?? (DialogResult == true ? CommonDialogResult.Ok : CommonDialogResult.Cancel);
            }

            set
            {
                result = value;
                DialogResult = value != CommonDialogResult.Cancel;
            }
        }

        public static bool? ShowDialog(SimpleDialogPage page)
        {
            return ShowDialog(page, null);
        }

        /// <summary>
        /// A non-null dataContext becomes the page's DataContext.
        /// </summary>
        public static bool? ShowDialog(SimpleDialogPage page, object dataContext)
        {
            return ShowDialog(page, dataContext, null, CommonDialogTypes.OkCancel);
        }

        public static bool? ShowDialog(SimpleDialogPage page, object dataContext, string title, CommonDialogTypes type)
        {
            return Open(page, dataContext, title, type).DialogResult;
        }

        public static CommonDialogResult GetShowDialogResult(SimpleDialogPage page, object dataContext)
        {
            return GetShowDialogResult(page, dataContext, CommonDialogTypes.OkCancel);
        }

        public static CommonDialogResult GetShowDialogResult(SimpleDialogPage page, object dataContext, CommonDialogTypes type)
        {
            return Open(page, dataContext, null, type).Result;
        }

        private static CommonDialog Open(SimpleDialogPage page, object dataContext, string title, CommonDialogTypes type)
        {
            if (dataContext != null)
            {
                page.DataContext = dataContext;
            }

            page.LoadData();
            var dialog = new CommonDialog(page, title, type);
            dialog.ShowDialog();
            // The page is handed back free, so the caller may show it again.
            dialog.Content = null;
            return dialog;
        }

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            if (page.Validate())
            {
                DialogResult = true;
            }
        }

        private ControlTemplate CreateTemplate(string confirmText)
        {
            var confirm = new FrameworkElementFactory(typeof(Button));
            confirm.SetValue(ContentControl.ContentProperty, confirmText);
            confirm.SetValue(Button.IsDefaultProperty, true);
            confirm.SetValue(MinWidthProperty, 80.0);
            confirm.SetBinding(IsEnabledProperty, new Binding("Content.DataReady") { RelativeSource = RelativeSource.TemplatedParent });
            confirm.AddHandler(Button.ClickEvent, new RoutedEventHandler(OnConfirm));

            var cancel = new FrameworkElementFactory(typeof(Button));
            cancel.SetValue(ContentControl.ContentProperty, "Cancel");
            cancel.SetValue(Button.IsCancelProperty, true);
            cancel.SetValue(MinWidthProperty, 80.0);
            cancel.SetValue(MarginProperty, new Thickness(10, 0, 0, 0));

            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            buttons.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            buttons.SetValue(MarginProperty, new Thickness(10));
            buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
            buttons.AppendChild(confirm);
            buttons.AppendChild(cancel);

            var decorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            decorator.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(buttons);
            panel.AppendChild(decorator);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            border.AppendChild(panel);

            return new ControlTemplate(typeof(CommonDialog)) { VisualTree = border };
        }
    }
}
