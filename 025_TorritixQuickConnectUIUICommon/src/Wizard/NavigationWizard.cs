/*
 * Runs a chain of WizardPage objects, linked by NextPage and PreviousPage, either in its own modal
 * window or as embedded content. The constructor picks a template for the mode and pushes the
 * shared data object into each page's DataContext from the start page onward. It then shows the
 * start page and binds the NextPage, PreviousPage and BrowseStop navigation commands to the
 * handlers here. Setting CurrentPage forces the shared page template onto the page and rebuilds
 * the "Step i of n : title" header by walking the chain. Finishing and cancelling both go through
 * QuitPageExecute, which calls the finish callback and, in dialog mode, sets the window's
 * DialogResult.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.UICommon.Wizard
{
    /// <summary>
    /// Hosts a chain of wizard pages and navigates between them
    /// </summary>
    public class NavigationWizard : NavigationPage
    {
        /// <summary>
        /// Command for minimizing wizard to taskbar
        /// </summary>
        private static RoutedCommand _minimizeCommand = new RoutedCommand();
        /// <summary>
        /// Static, so every wizard shares one command instance.
        /// </summary>
        public static RoutedCommand MinimizeCommand
        {
            get { return NavigationWizard._minimizeCommand; }
        }

        private static RoutedCommand _closeCommand = new RoutedCommand();
        /// <summary>
        /// Bound per window in ShowWizardDialog to the same cancel handlers that BrowseStop uses.
        /// </summary>
        public static RoutedCommand CloseCommand
        {
            get { return NavigationWizard._closeCommand; }
        }

        /// <summary>
        /// Looked up once by the static constructor and assigned to each page that becomes current;
        /// it is null if the resource is missing.
        /// </summary>
        private static ControlTemplate _wizardPageTemplate = null;

        public static new DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(WizardPage),
            typeof(NavigationWizard));

        private Action<bool> _finishAction;
        /// <summary>
        /// Set only by ShowWizardDialog and left null for content wizards, which tells
        /// QuitPageExecute whether there is a DialogResult to set.
        /// </summary>
        protected Window _wizardDialog;
        private string _wizardTitle = "";
        private bool _isNewDialogWindow;
        /// <summary>
        /// Application.Current must exist the first time this type is used, because the page
        /// template is read from its resources here.
        /// </summary>
        static NavigationWizard()
        {
            _wizardPageTemplate = Application.Current.TryFindResource("WizardPageTemplate") as ControlTemplate;
        }



        private PropertyObserver<WizardPage> _observer;

        public override bool IsWizard
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// The value must not be null, because the template check reads value.Template before the
        /// page is stored.
        /// </summary>
        public WizardPage CurrentPage
        {
            get
            {
                return GetValue(CurrentPageProperty) as WizardPage;
            }
            set
            {
                if (value.Template != _wizardPageTemplate)
                {
                    value.Template = _wizardPageTemplate;
                }
                SetValue(CurrentPageProperty, value);
                // The header is recomputed on every page change, both forward and back.
                UpdateHeader(value);
            }
        }

        public string WizardTitle
        {
            get
            {
                return _wizardTitle;
            }
        }
        public NavigationWizard(WizardPage startPage, object data, bool isNewDialogWindow, string title, Action<bool> finishAction)
        {
            _isNewDialogWindow = isNewDialogWindow;
            _wizardTitle = title;
            if (_isNewDialogWindow)
            {
                Template = Application.Current.TryFindResource("WizardPageAsDialogTemplate") as ControlTemplate;
            }
            else
            {
                Template = Application.Current.TryFindResource("WizardPageAsContentTemplate") as ControlTemplate;
            }
            // Walks forward from startPage only, so pages before it keep their own DataContext;
            // with null data no page is touched.
            if (data != null)
            {
                for (WizardPage p = startPage; p != null; p = p.NextPage)
                {
                    p.DataContext =data;
                }

            }

            // Watches startPage for the NextPage notification that WizardPage raises when its next
            // link changes, so the step count in the header is rebuilt when the chain is relinked.
            _observer = new PropertyObserver<WizardPage>(startPage).RegisterHandler("NextPage", (WizardPage c) =>
            {
                UpdateHeader(startPage);
            });

            // Also applies the page template and builds the first header.
            CurrentPage = startPage;
            // The can-execute handlers read CurrentPage, which has already been set at this point.
            CommandBindings.Add(new CommandBinding(NavigationCommands.NextPage, NextExecuted, CanExecuteNext));
            CommandBindings.Add(new CommandBinding(NavigationCommands.PreviousPage, BackExecuted, CanExecuteBack));
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseStop, CancelExecuted, CanExecuteCancel));

            _finishAction = finishAction;

        }

        //This is used to move the dlg by clicking the left panel
        private void NavigationWizard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // _wizardDialog is set only in dialog mode, so this handler works only for wizards
            // opened by ShowWizardDialog.
            _wizardDialog.DragMove();
        }

        /// <summary>
        /// Blocks until the modal window closes and returns its DialogResult, which is true after
        /// finishing and false after cancelling through the wizard.
        /// </summary>
        public static bool? ShowWizardDialog(WizardPage startPage, object data, string title, Action<bool> finishAction)
        {
            System.Windows.Window parentWindow = WindowHelper.LastOpenedPage;
            NavigationWizard wizard = new NavigationWizard(startPage, data, true, title, finishAction);

            // The window is owned by, and centred on, the last opened window, and its style comes
            // from application resources.
            Window wnd = new Window() { Owner = parentWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, Title = title, Content = wizard, Style = Application.Current.TryFindResource( "NavigationWindowStyle") as Style };
            wnd.ShowActivated = true;
            wnd.Loaded += new RoutedEventHandler(dlg_Loaded);
            wnd.CommandBindings.Add(new CommandBinding(_closeCommand, wizard.CancelExecuted, wizard.CanExecuteCancel));
            // Shows a taskbar button only when this window became the application's main window,
            // which WPF does for the first window created when no main window exists.
            wnd.ShowInTaskbar = (wnd == Application.Current.MainWindow);
            wizard._wizardDialog = wnd;
            // The owner is dimmed to 0.7 while the modal dialog is open and restored to 1.0 after
            // ShowDialog returns.
            SetWindowOpacity(parentWindow, 0.7);
            bool? result = wnd.ShowDialog();
            SetWindowOpacity(parentWindow, 1.0);
            return result;
        }

        private static void SetWindowOpacity(Window wnd, Double opacity)
        {
            if (wnd != null)
            {
                wnd.Opacity = opacity;
            }
        }
        /// <summary>
        /// Runs after the window handle exists, which HideMinimizeAndMaximizeButtons needs.
        /// ApplyTemplate is forced so that headerGrid from the window style can be found and wired
        /// for dragging.
        /// </summary>
        private static void dlg_Loaded(object sender, EventArgs e)
        {
            Window dlg = sender as Window;

            WindowHelper.HideMinimizeAndMaximizeButtons(new WindowInteropHelper(dlg).Handle);
            dlg.ApplyTemplate();
            //Move the window by clicking the header
            Grid headerGrid = WindowHelper.GetObjectInVisualTree<Grid>(dlg, "headerGrid");
            if (headerGrid != null)
            {
                headerGrid.MouseLeftButtonDown += (s, args) =>
                {
                    dlg.DragMove();
                };
            }

        }

        /// <summary>
        /// Passes no finish callback, so the caller relies on the returned DialogResult.
        /// </summary>
        public static bool? ShowWizardDialog(WizardPage startPage, object data, string title)
        {
            return ShowWizardDialog(startPage, data, title, null);
        }

        public static bool? ShowWizardDialog(WizardPage startPage, object data)
        {
            return ShowWizardDialog(startPage, data, string.Empty);
        }

        /// <summary>
        /// Embedded variant: no window is created, so only the finish callback reports the outcome.
        /// </summary>
        public static NavigationWizard CreateContentWizard(WizardPage startPage, object data, string title, Action<bool> finishAction)
        {
            return new NavigationWizard(startPage, data, false, title, finishAction);
        }
        /// <summary>
        /// Rewinds to the first page, then counts forward. Example: from B in A→B→C it rewinds to A
        /// (count 1), then B and C bring it to 3. A null page gives 0.
        /// </summary>
        private int GetPageCount(WizardPage currentPage)
        {
            int count = 0;
            if (currentPage != null)
            {
                while (currentPage.PreviousPage != null)
                {
                    currentPage = currentPage.PreviousPage;

                }
                count++;

                while (currentPage.NextPage != null)
                {
                    currentPage = currentPage.NextPage;
                    count++;
                }

            }
            return count;

        }

        /// <summary>
        /// Gives a 1-based position by counting back links. Example: C in A→B→C gives 3, and a null
        /// page gives 1.
        /// </summary>
        private int GetPageIndex(WizardPage currentPage)
        {
            int count = 1;
            if (currentPage != null)
            {
                while (currentPage.PreviousPage != null)
                {
                    currentPage = currentPage.PreviousPage;
                    count++;
                }

            }
            return count;

        }

        private void UpdateHeader(WizardPage page)
        {
            // Example: the second of three pages titled X gives "Step 2 of 3 : X"; both walks
            // follow the whole chain on each call.
            Header = string.Format("Step {0} of {1} : {2}", GetPageIndex(page), GetPageCount(page), page.PageTitle);
        }
        private void CanExecuteBack(object sender, CanExecuteRoutedEventArgs e)
        {
            // Back is allowed only when the page permits it and a previous page exists.
            e.CanExecute = CurrentPage.IsBackButtonEnabled && CurrentPage.PreviousPage != null;
        }

        private void CanExecuteCancel(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentPage.IsCancelButtonEnabled;
        }

        private void BackExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CurrentPage = CurrentPage.PreviousPage;
        }

        private void CanExecuteNext(object sender, CanExecuteRoutedEventArgs e)
        {
            // On pages built by WizardPageFactory, DataReady is bound to the wrapped page, so
            // readiness comes from the inner page.
            e.CanExecute = CurrentPage.DataReady;
        }

        private void NextExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A failed Validate keeps the current page; the last page, or a page flagged
            // IsSinglePage, finishes with true instead of advancing.
            if (CurrentPage.Validate())
            {
                if (CurrentPage.IsSinglePage || CurrentPage.NextPage == null)
                {
                    QuitPageExecute(true);
                    return;
                }
                CurrentPage = CurrentPage.NextPage;
            }
        }

        private void MinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _wizardDialog.WindowState = WindowState.Minimized;
        }

        private void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            QuitPageExecute(false);
        }

        private void QuitPageExecute(bool finishButtonPressed)
        {
            // The finish callback runs before DialogResult is set, while the window is still open.
            ExecuteFinishAction(finishButtonPressed);
            if (_wizardDialog != null)
            {

                // Setting DialogResult closes a window shown with ShowDialog and becomes
                // ShowDialog's return value.
                _wizardDialog.DialogResult = finishButtonPressed;

            }
        }

        private void ExecuteFinishAction(bool arg)
        {
            if (_finishAction != null)
            {
                _finishAction(arg);
            }
        }

    }
}
