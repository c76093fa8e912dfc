namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages
{
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// Provides utility methods
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Executes the view model action.
        /// </summary>
        /// <typeparam name="ViewModelT">Type of the view model that should be matching the view.</typeparam>
        /// <typeparam name="ActionT">Return type of the execution action.</typeparam>
        /// <param name="page">Page.</param>
        /// <param name="viewModelAction">The view model action.</param>
        /// <returns>Return of the view model action.</returns>
        public static ActionT ExecuteViewModelAction<ViewModelT, ActionT>(this UserControl page, Func<ViewModelT, ActionT> viewModelAction)
            where ViewModelT : class
        {
            // With no DataContext the action is skipped and default(ActionT) is returned, for
            // example false for DataReady and Validate. A DataContext of another type reaches the
            // action as null.
            if (page.DataContext != null)
            {
                var vm = page.DataContext as ViewModelT;
                return viewModelAction.Invoke(vm);
            }

            return default(ActionT);
        }
    }
}
