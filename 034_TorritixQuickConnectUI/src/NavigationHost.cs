using System;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Page navigation inside the main window: GotoPage shows a page over the current one in the
    /// selected tab, GoBack returns to the page under it. The main window's view model sets
    /// Current when a tab is selected.
    /// </summary>
    public static class NavigationHost
    {
        public static MainListItemPagesPresenter Current { get; set; }

        public static void GotoPage(NavigationPage page)
        {
            if (Current == null)
            {
                throw new InvalidOperationException("No tab is selected to navigate in.");
            }

            Current.Push(page);
        }

        /// <summary>
        /// The tab's own page is never removed, so going back from it does nothing.
        /// </summary>
        public static void GoBack()
        {
            if (Current != null)
            {
                Current.Pop();
            }
        }
    }
}
