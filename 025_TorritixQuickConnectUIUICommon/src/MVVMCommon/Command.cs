/*
 * Base class for ICommand implementations that leaves CanExecute and Execute to subclasses and
 * routes CanExecuteChanged through CommandManager.RequerySuggested. The dispatcher captured at
 * construction lets OnCanExecuteChanged be called from any thread.
 */
namespace Torritix.QuickConnect.UI.UICommon.MVVMCommon
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    public abstract class Command : ICommand
    {
        private readonly Dispatcher _dispatcher;

        protected Command()
        {
            // Uses the application's dispatcher when an Application exists, and otherwise the
            // dispatcher of the thread that constructs the command.
            if (Application.Current != null)
            {
                _dispatcher = Application.Current.Dispatcher;
            }
            else
            {
                _dispatcher = Dispatcher.CurrentDispatcher;
            }
        }        

        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        protected virtual void OnCanExecuteChanged()
        {
            // Off the dispatcher thread, the method re-enters itself synchronously through Invoke,
            // so InvalidateRequerySuggested always runs on the captured dispatcher's thread.
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(new ThreadStart(OnCanExecuteChanged), DispatcherPriority.Normal);
            }
            else
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
