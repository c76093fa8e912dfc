/*
 * Implements SearchList's abstract steps by delegating to injected collaborators. BeginFillItems
 * asks the item provider for items matching the descriptors and filters, and passes that source to
 * a BackgroundEnumerator. The enumerator hands each batch to ProcessItems, which appends it to
 * Items, and raises WorkFinished, which stops the status bar. Details come from the dialog factory
 * and open as a modal dialog or a navigation page. Sorting uses ItemsSorter. The three subclasses
 * only fix TItem and search on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Enums;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Retrieves list of IItemWithView skipping conversion from the specified TItem.
	/// This conversion is provided according to object MVVM.
	/// </summary>
	/// <typeparam name="TItem"></typeparam>
	abstract class SearchListBase<TItem> : SearchList
	{
		private readonly BackgroundEnumerator<IList<IItemWithView<TItem>>> _backgroundEnumerator;

		private readonly IList<QcPropertyDescriptor> propertyDescriptors;
		private readonly ISearchListItemProvider<TItem> itemProvider;
		private readonly IDetailsDialogFactory<TItem> detailsDialogFactory;

		/// <summary>
		/// Gets selection detailed info type.
		/// </summary>
		public IItemWithView<TItem> SelectedObject { get; set; }

		#region public Methods

		public SearchListBase(IList<QcPropertyDescriptor> propertyDescriptors, ISearchListItemProvider<TItem> itemProvider,
			IDetailsDialogFactory<TItem> detailsDialogFactory)
			: this(propertyDescriptors, itemProvider, detailsDialogFactory, true)
		{
		}

		public SearchListBase(IList<QcPropertyDescriptor> propertyDescriptors, ISearchListItemProvider<TItem> itemProvider,
			IDetailsDialogFactory<TItem> detailsDialogFactory, bool toStartSearchOnLoad)
			: base(propertyDescriptors, new OperationPropertyToGridCellValueConverter<TItem>(), toStartSearchOnLoad)
		{
			_backgroundEnumerator = new BackgroundEnumerator<IList<IItemWithView<TItem>>>();
			_backgroundEnumerator.WorkFinished += BackgroundEnumerator_WorkFinished;

			this.propertyDescriptors = propertyDescriptors;
			this.itemProvider = itemProvider;
			this.detailsDialogFactory = detailsDialogFactory;
			// When the page leaves the visual tree, background enumeration is stopped and the list
			// emptied.
			Unloaded += (s, args) =>
			{
				_backgroundEnumerator.Stop();
				Items.Clear();
			};
		}
		#endregion

		#region private (and protected) Methods
		
		/// <summary>
		/// A DialogPage opens modally, a NavigationPage is navigated to, any other type shows a
		/// message box, and null does nothing.
		/// </summary>
		protected virtual void ShowDetailsDialog(ContentControl content)
		{
			if (content != null)
			{
				if (content is DialogPage)
				{
					CommonDialog.ShowDialog(content as DialogPage, null);
				}
				else if (content is NavigationPage)
				{
					NavigationHost.GotoPage(content as NavigationPage);
				}
				else
				{
					QCMessageBox.Show("Details dialog type couldn't be found.", "Can't show details");
				}
			}
		}

		protected override void ShowDetails()
		{
			// SelectedObject is refreshed from the list selection on every call. Without a
			// factory, null is passed and nothing appears.
			SelectedObject = listObjects.SelectedItem as IItemWithView<TItem>;
			
			if (detailsDialogFactory != null)
			{
				ShowDetailsDialog(detailsDialogFactory.CreateDetailsDialog(SelectedObject));
			}
			else
			{
				ShowDetailsDialog(null);
			}
		}

		protected override void BeginFillItems(PropertyFilter[] filters)
		{
			// Results arrive through ProcessItems, one batch at a time, rather than as a return
			// value.
			_backgroundEnumerator.StartEnumerate(itemProvider.ProvideSearchListItems(propertyDescriptors, filters), ProcessItems);
		}

		protected override IComparer GetItemsSorter(QcPropertyDescriptor propertyDescriptor, SortType direction)
		{
			return new ItemsSorter<TItem>(propertyDescriptor, direction);
		}

		private void BackgroundEnumerator_WorkFinished(object sender, EventArgs e)
		{
			statusBarSearch.Stop();
		}

		/// <summary>
		/// Items are added one by one to the shared collection, and the status bar count is
		/// refreshed after each batch, so it shows the running total.
		/// </summary>
		private void ProcessItems(IList<IItemWithView<TItem>> operations)
		{
			foreach (IItemWithView<TItem> operation in operations)
			{
				Items.Add(operation);
			}
			statusBarSearch.ItemsCount = Items.Count;
		}
		#endregion

	}

	/// <summary>
	/// SearchList for search and show duplicate anchor system entries
	/// </summary>
	class DuplicateAnchorSystemEntriesSearchList : SearchListBase<SystemEntry>
	{
		#region public Methods

		/// <summary>
		/// Keeps the base defaults: the OperationProperty converter and a search when the page
		/// loads.
		/// </summary>
		public DuplicateAnchorSystemEntriesSearchList(IList<QcPropertyDescriptor> propertyDescriptors,
			ISearchListItemProvider<SystemEntry> itemProvider,
			IDetailsDialogFactory<SystemEntry> detailsFactory)
			: base(propertyDescriptors, itemProvider, detailsFactory)
		{
		}
		#endregion
	}

	/// <summary>
	/// SearchList for mapping and workflow history
	/// </summary>
	class WorkflowHistorySearchList : SearchListBase<IWorkflowSyncHistoryRun>
	{
		#region public Methods

        public WorkflowHistorySearchList(IList<QcPropertyDescriptor> propertyDescriptors,
			ISearchListItemProvider<IWorkflowSyncHistoryRun> itemProvider,
			IDetailsDialogFactory<IWorkflowSyncHistoryRun> detailsDialogFactory)
			: base(propertyDescriptors, itemProvider, detailsDialogFactory)
		{
		}
		#endregion
	}

	/// <summary>
	/// SearchList for mapping history
	/// </summary>
	class MappingHistorySearchList : SearchListBase<IMappingSyncHistoryRun>
	{
		#region public Methods

		public MappingHistorySearchList(IList<QcPropertyDescriptor> propertyDescriptors,
			ISearchListItemProvider<IMappingSyncHistoryRun> itemProvider,
			IDetailsDialogFactory<IMappingSyncHistoryRun> detailsDialogFactory)
			: base(propertyDescriptors, itemProvider, detailsDialogFactory)
		{
		}
		#endregion
	}
}
