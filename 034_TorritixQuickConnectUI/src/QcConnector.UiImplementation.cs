/*
 * Declares the callback type for sorting, which receives a map of column strings, the name of the
 * column to sort by and the sort direction.
 */
using System.Collections.Generic;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon.CommonControls;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.ServiceModel;
using System.Windows;

namespace Torritix.QuickConnect.UI
{
    public delegate void ExecuteSortDelegate(Dictionary<string, string> columns, string ColumnToSort, Enums.SortType sortOrder);
}
