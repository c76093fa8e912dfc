using System.Collections.Generic;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// A tab of the main window's list: its own page and the pages navigated to over it.
    /// </summary>
    public class MainListItemPagesPresenter : Notifier
    {
        private readonly MainListItemPage _listItemPage;
        private readonly Stack<NavigationPage> _pages = new Stack<NavigationPage>();

        public MainListItemPagesPresenter(string title, NavigationPage page, object viewModel)
        {
            page.DataContext = viewModel;
            _listItemPage = new MainListItemPage(title, page);
        }

        public MainListItemPage ListItemPage
        {
            get { return _listItemPage; }
        }

        /// <summary>
        /// The page shown for this tab: the last one navigated to, else the tab's own page.
        /// </summary>
        public NavigationPage CurrentPage
        {
            get { return _pages.Count > 0 ? _pages.Peek() : _listItemPage.Page; }
        }

        public void Push(NavigationPage page)
        {
            _pages.Push(page);
            Notify("CurrentPage");
        }

        public void Pop()
        {
            if (_pages.Count > 0)
            {
                _pages.Pop();
                Notify("CurrentPage");
            }
        }

        public override string ToString()
        {
            return _listItemPage.Title;
        }
    }

    /// <summary>
    /// Title and page of one main window tab.
    /// </summary>
    public class MainListItemPage
    {
        public MainListItemPage(string title, NavigationPage page)
        {
            Title = title;
            Page = page;
        }

        public string Title { get; private set; }

        public NavigationPage Page { get; private set; }
    }
}
