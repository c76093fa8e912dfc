using System.ComponentModel;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.Enums;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Header of one search list column: the column's title, its filter text and its sort
    /// direction. The search list reads the filter and sets the sort direction.
    /// </summary>
    public class CustomGridColumnHeaderBase : UserControl, INotifyPropertyChanged
    {
        private string _header;
        private string _searchFilter;
        private bool _isSearchable = true;
        private SortType _sortType = SortType.None;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Header
        {
            get { return _header; }
            set { _header = value; Notify("Header"); }
        }

        public string SearchFilter
        {
            get { return _searchFilter; }
            set { _searchFilter = value; Notify("SearchFilter"); }
        }

        public bool IsSearchable
        {
            get { return _isSearchable; }
            set { _isSearchable = value; Notify("IsSearchable"); }
        }

        public SortType SortType
        {
            get { return _sortType; }
            set { _sortType = value; Notify("SortType"); }
        }

        protected void Notify(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
