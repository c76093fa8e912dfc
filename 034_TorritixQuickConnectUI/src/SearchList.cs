/*
 * Shows a WPF list page that builds grid columns from property descriptors, turns the text typed
 * into each column's filter into PropertyFilter objects, and hands them to a subclass that fills
 * Items. The constructor first loads the result limit "ReadCount" from the exe's app settings into
 * ObjectCount, then builds the columns, and can defer the first search until the page is loaded.
 * The StartFiltering command and applying the "show first" value both rerun StartSearch; the
 * latter first writes ObjectCount back to the config file. Clicking a header cycles that column's
 * sort, clears the other columns' sort, and gets the comparer from the subclass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Enums;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.CommonControls;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Interaction logic for SearchList.xaml
	/// </summary>
	public abstract partial class SearchList : DialogPage
	{
		public const string CONFIGPARAM_OBJREADCOUNT = "ReadCount";

		// hardcoded minimum width of a column
		public const int MIN_COLUMN_WIDTH = 60;

		public ObservableCollection<object> _items = new ObservableCollection<object>();
		/// <summary>
		/// Static, so every SearchList in the process shares one opened configuration, opened when
		/// the type is first used.
		/// </summary>
		private static Configuration _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
		/// <summary>
		/// The default of 1000 is what LoadConfig writes into the config when the ReadCount entry
		/// is missing.
		/// </summary>
		private int _objectCount = 1000;
		private ObservableCollection<CustomGridColumnHeaderBase> _columns;
		private ICommand _showDetailsCommand;

		#region Public Properties
		/// <summary>
		/// Gets Show Details command.
		/// </summary>
		public ICommand ShowDetailsCommand
		{
			get
			{
				if (_showDetailsCommand == null)
				{
					// Created once on first access. The parameter only drives can-execute, so the
					// command is disabled when null is passed; ShowDetails ignores it.
					_showDetailsCommand = new DelegateCommand<object>(o => ShowDetails(), o => o != null);
				}
				return _showDetailsCommand;
			}
		}

		public ObservableCollection<object> Items
		{
			get
			{
				return _items;
			}
			set
			{
				// Replacing the whole collection needs the notification so bindings pick up the
				// new instance; StartSearch only clears the existing one in place.
				_items = value;
				Notify("Items");
			}
		}

		public int ObjectCount
		{
			get
			{
				return _objectCount;
			}
			set
			{
				_objectCount = value;
				Notify("ObjectCount");
			}
		}
		#endregion

		#region public Methods

		public SearchList(IList<QcPropertyDescriptor> propertyDescriptors, IValueConverter converter, bool toStartSearchOnLoad)
		{
			InitializeComponent();

			// Runs before the columns are built, so ObjectCount already holds the configured limit
			// before any search can start.
			LoadConfig();

			// add ctrl+enter processor for filtering command
			CommandBindings.Add(new CommandBinding(SearchListCommands.StartFiltering, ExecutedStartFilteringCommand));

			FillColumns(propertyDescriptors, converter);

			// The true argument also delivers drag deltas that the header has already handled, so
			// Thumb_DragDelta still sees every column resize.
			listObjects.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);

			if (toStartSearchOnLoad)
			{
				// When requested, the first search runs on Loaded rather than inside the
				// constructor.
				Loaded += (sender, e) => StartSearch();
			}
		}

		public SearchList(IList<QcPropertyDescriptor> propertyDescriptors, IValueConverter converter)
			: this(propertyDescriptors, converter, true)
		{
		}
		#endregion

		#region private Methods
		/// <summary>
		/// Adds one data column per descriptor plus spacer columns. With descriptors [Image, Name,
		/// Date] the grid ends up as [spacer 10, Image, spacer 0, Name, spacer 30, Date, spacer
		/// 40]. With an empty list no columns are added. _columns holds only the data columns'
		/// header objects, which sorting and filtering walk.
		/// </summary>
		private void FillColumns(IList<QcPropertyDescriptor> propertyDescriptors, IValueConverter converter)
		{
			_columns = new ObservableCollection<CustomGridColumnHeaderBase>();
			for (int iDescr = 0; iDescr < propertyDescriptors.Count; iDescr++)
			{
				var descriptor = propertyDescriptors[iDescr];
				CustomGridColumnHeaderBase newColumn = null;
				if (descriptor is MultiplePropertyDescriptor)
				{
					newColumn = new CustomMultipleGridColumnHeader(descriptor as MultiplePropertyDescriptor);
				}
				else
				{
					newColumn = new CustomGridColumnHeader();
				}
				// Image columns get no header text. TrimStart with an empty char array strips
				// leading whitespace from the display name.
				newColumn.Header = descriptor.PropertySource != QcPropertySource.Image
					                   ? descriptor.PropertyDisplayName.TrimStart(new char[] { })
					                   : string.Empty;

				// The descriptor stored in Tag is cast back when sorting and when building
				// filters.
				newColumn.Tag = descriptor;

				newColumn.IsSearchable = descriptor.IsSearchable;

				_columns.Add(newColumn);

				// ----- Setup TextBlock or Image for each Data Cell

				var bind = new Binding
						{
							Converter = converter,
							Mode = BindingMode.OneTime,
							ConverterParameter = descriptor
						};

				// firstColumn is one empty Grid factory, shared as the cell template of every
				// spacer column added below.
				FrameworkElementFactory imageOrTextBlock = null;
				var firstColumn = new FrameworkElementFactory(typeof(Grid));
				if (descriptor.PropertySource == QcPropertySource.Image)
				{
					imageOrTextBlock = new FrameworkElementFactory(typeof(Image));
					imageOrTextBlock.SetBinding(Image.SourceProperty, bind);
					imageOrTextBlock.SetValue(Image.HorizontalAlignmentProperty, HorizontalAlignment.Center);
				}
				else
				{
					// default Text
					imageOrTextBlock = new FrameworkElementFactory(typeof(TextBlockForAutotests));
					imageOrTextBlock.SetBinding(TextBlock.TextProperty, bind);
				}

				// The binding is OneTime and passes the descriptor as ConverterParameter, so one
				// converter can produce every column's cell value.
				ExtendedGridViewColumn column = new ExtendedGridViewColumn
				                                {
				                                    Header = newColumn,
				                                    HasSplitter = descriptor.PropertySource != QcPropertySource.Image,
				                                    CellTemplate = new DataTemplate { VisualTree = imageOrTextBlock }
				                                };

				InnerGrid.Columns.Add(column);

				// ------- splitters
				// splitter between button and first column
				if (iDescr == 0)
				{
					// Inserted at index 0 on the first pass, so this 10-wide spacer always stays
					// leftmost.
					InnerGrid.Columns.Insert(0, new ExtendedGridViewColumn
					{
						HasSplitter = false,
						Width = 10,
						CellTemplate = new DataTemplate { VisualTree = firstColumn }
					});
				}

				// spliter between columns (first column is image, image is always first => hidden)
				if (iDescr < propertyDescriptors.Count - 1)
				{
					// An image column is followed by a zero-width spacer, and any other column by
					// a 30-wide one.
					InnerGrid.Columns.Add(new ExtendedGridViewColumn
					{
						HasSplitter = false,
						Width = descriptor.PropertySource == QcPropertySource.Image ? 0 : 30,
						CellTemplate = new DataTemplate { VisualTree = firstColumn }
					});
				}

				if (iDescr == propertyDescriptors.Count - 1)
				{
					// The trailing spacer after the last data column is 30 wide after an image and
					// 40 after anything else.
					InnerGrid.Columns.Add(new ExtendedGridViewColumn
										  {
											  HasSplitter = false,
										      Width = descriptor.PropertySource == QcPropertySource.Image ? 30 : 40,
											  CellTemplate = new DataTemplate { VisualTree = firstColumn }
										  });
				}

			}
		}

		/// <summary>
		/// Reacts only to thumbs templated by a GridViewColumnHeader. A column dragged below 60 is
		/// snapped back to MIN_COLUMN_WIDTH.
		/// </summary>
		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			Thumb originalThumb = e.OriginalSource as Thumb;
			GridViewColumnHeader header = originalThumb.TemplatedParent as GridViewColumnHeader;
			// validate such kind of thumbs
			if (header != null && (header.Column.ActualWidth < MIN_COLUMN_WIDTH))
			{
				header.Column.Width = MIN_COLUMN_WIDTH;
			}
		}

		// handles column header was clicked (to sort the column)
		private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			var headerClicked = e.OriginalSource as GridViewColumnHeader;
			// Spacer columns never get a Header, so clicks on them stop here.
			if (headerClicked == null || !headerClicked.HasContent)
			{
				return;
			}

			CustomGridColumnHeaderBase clickedControlColumn = headerClicked.Column.Header as CustomGridColumnHeaderBase;
			if (clickedControlColumn == null)
			{
				return;
			}

			// Clicks cycle None→Ascending→Descending→Ascending, so a column cannot return to None
			// by clicking. Only the clicked column keeps a sort type.
			SortType oldSortType = clickedControlColumn.SortType;

			//  Clear all sort types -- only 1 column could be sorted
			foreach (CustomGridColumnHeaderBase columnHeader in _columns)
			{
				if (columnHeader != clickedControlColumn)
				{
					columnHeader.SortType = SortType.None;
				}
			}

			// determine new sort type
			switch (oldSortType)
			{
				case SortType.None:
					clickedControlColumn.SortType = SortType.Ascending;
					break;
				case SortType.Ascending:
					clickedControlColumn.SortType = SortType.Descending;
					break;
				case SortType.Descending:
					clickedControlColumn.SortType = SortType.Ascending;
					break;
				default:
					// Any SortType value besides the three handled ones throws.
					throw new ArgumentOutOfRangeException();
			}

			// Get the default ListCollectionView
			ListCollectionView defaultCollectionView = 
				CollectionViewSource.GetDefaultView(listObjects.ItemsSource) as ListCollectionView;

			//Attach the Custom Sorter to the Default ListCollectionView
			defaultCollectionView.CustomSort =
				GetItemsSorter((QcPropertyDescriptor)clickedControlColumn.Tag, clickedControlColumn.SortType);
		}

		private void ExecutedStartFilteringCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Pushes the current ObjectCount to the history limit without saving it to the config
			// file.
			LocalConfiguration.SyncHistory.SetResultsLimit(ObjectCount);
			StartSearch();
		}

		/// <summary>
		/// Multi-property headers add one filter per inner descriptor, paired by index with their
		/// Filters entries. Single headers add their SearchFilter. The old results are then
		/// cleared, the status bar started and the subclass asked to fill Items.
		/// </summary>
		public void StartSearch()
		{
			// set focus on the list for autotests
			listObjects.Focus();

			// filling list
			List<PropertyFilter> filters = new List<PropertyFilter>();

			foreach (CustomGridColumnHeaderBase columnHeader in _columns)
			{
				if (columnHeader is CustomMultipleGridColumnHeader)
				{
					CustomMultipleGridColumnHeader multiColHeader = columnHeader as CustomMultipleGridColumnHeader;
					for (int iFilter = 0; iFilter < multiColHeader.Descriptor.InnerDescriptors.Count; iFilter++)
					{
						AddPropertyFilter(filters, multiColHeader.Descriptor.InnerDescriptors[iFilter], multiColHeader.Filters[iFilter].Value);
					}
				}
				else
				{
					AddPropertyFilter(filters, columnHeader.Tag as QcPropertyDescriptor, columnHeader.SearchFilter);
				}
			}

			Items.Clear();
			statusBarSearch.Start();
			BeginFillItems(filters.ToArray());

		}

		private void AddPropertyFilter(List<PropertyFilter> res, QcPropertyDescriptor descr, string filterValue)
		{
			// Columns without a descriptor and empty filter text add no filter, so with all boxes
			// empty the filter array is empty.
			if (descr == null || string.IsNullOrEmpty(filterValue))
			{
				return;
			}
			// A trailing "%" is appended unless already present: "abc" becomes "abc%", while "ab%"
			// stays unchanged.
			if (!filterValue.EndsWith(@"%"))
			{
				filterValue += @"%";
			}
			res.Add(new PropertyFilter(descr, filterValue));
		}

		/// <summary>
		/// Compares the ReadCount config value with ObjectCount. For example, with config "500" and
		/// ObjectCount 1000, passing false sets ObjectCount to 500, while passing true writes
		/// "1000" and saves. In every case the sync-history limit is then set to ObjectCount.
		/// </summary>
		private void SynchronizeObjectCountAndConfig(bool isSynchToConfig)
		{
			// Relies on the entry existing; LoadConfig adds it before the first call.
			KeyValueConfigurationElement objCountSetting = _config.AppSettings.Settings[CONFIGPARAM_OBJREADCOUNT];
			int objectCount = Convert.ToInt32(objCountSetting.Value);

			if (objectCount != ObjectCount)
			{
				if (isSynchToConfig)
				{
					// model to config
					objCountSetting.Value = ObjectCount.ToString();
					SaveConfig();
				}
				else
				{
					// config to model
					ObjectCount = objectCount;
				}
			}

			LocalConfiguration.SyncHistory.SetResultsLimit(ObjectCount);
		}

		private void LoadConfig()
		{
			// if record isn't present -- create new and set default value
			KeyValueConfigurationElement element = _config.AppSettings.Settings[CONFIGPARAM_OBJREADCOUNT];
			if (element == null)
			{
				// The entry is only added in memory with the current ObjectCount, so the following
				// sync finds equal values and nothing is saved.
				_config.AppSettings.Settings.Add(new KeyValueConfigurationElement(CONFIGPARAM_OBJREADCOUNT, ObjectCount.ToString()));
			}

			// default or config value -- copy to model object
			SynchronizeObjectCountAndConfig(false);
		}

		/// <summary>
		/// Saves with ConfigurationSaveMode.Modified, which writes only the modified settings.
		/// </summary>
		private void SaveConfig()
		{
			// Force a save.
			_config.Save(ConfigurationSaveMode.Modified);
		}
		#endregion

		#region Abstract Methods

		protected abstract void ShowDetails();
		/// <summary>
		/// Called by StartSearch after Items has been cleared, with the filters collected from the
		/// columns.
		/// </summary>
		protected abstract void BeginFillItems(PropertyFilter[] filters);
		#endregion

		/// <summary>
		/// Called on each header click with the clicked column's descriptor and its new sort type.
		/// </summary>
		protected abstract IComparer GetItemsSorter(QcPropertyDescriptor propertyDescriptor, SortType direction);

		private void numShowFirst_ValueApplied(object sender, EventArgs e)
		{
			// Writes the new value to config before searching, so the next page opened reads it.
			SynchronizeObjectCountAndConfig(true);
			StartSearch();
		}
	}
}
