namespace Torritix.QuickConnect.UI.UICommon.MVVMCommon
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Command that runs the given delegates; the parameter is handed on as T (a parameter of
    /// another type, such as a string from XAML for DelegateCommand&lt;int&gt;, is converted first).
    /// </summary>
    public class DelegateCommand<T> : Command
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(ToParameter(parameter));
        }

        public override void Execute(object parameter)
        {
            _execute(ToParameter(parameter));
        }

        private static T ToParameter(object parameter)
        {
            if (parameter == null || parameter is T)
            {
                return parameter == null ? default(T) : (T)parameter;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (parameter is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return (T)System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
            }
            return (T)parameter;
        }
    }
}
