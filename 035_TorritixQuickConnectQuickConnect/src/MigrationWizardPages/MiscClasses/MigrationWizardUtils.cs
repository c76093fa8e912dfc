using System;
using System.Windows;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses
{
    /// <summary>
    /// Helpers of the wizard's pages. Code files are read and written by
    /// ServiceModel.Internal.DbWizardUtils.
    /// </summary>
    internal static class MigrationWizardUtils
    {
        /// <summary>
        /// Runs the action on the view's view model. With no DataContext the action is skipped and
        /// default(TResult) is returned; a DataContext of another type reaches the action as null.
        /// </summary>
        public static TResult ExecuteViewModelAction<TViewModel, TResult>(FrameworkElement view, Func<TViewModel, TResult> viewModelAction)
            where TViewModel : class
        {
            if (view.DataContext != null)
            {
                return viewModelAction(view.DataContext as TViewModel);
            }
            return default(TResult);
        }
    }
}
