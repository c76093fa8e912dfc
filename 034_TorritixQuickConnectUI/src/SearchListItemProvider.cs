/*
 * Base for search list row providers. It opens a filtered channel on the local sync history, reads
 * entries page by page through the subclass's GetEntries, and turns each entry into a row with the
 * view creator given at construction.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
	internal abstract class SearchListItemProvider<TItem> : ISearchListItemProvider<TItem>
	{
		private readonly Func<IList<QcPropertyDescriptor>, TItem, IItemWithView<TItem>> itemViewCreator;
		private readonly ISearchListChannelCreator channelCreator;

		public SearchListItemProvider(Func<IList<QcPropertyDescriptor>, TItem, IItemWithView<TItem>> itemViewCreator,
			ISearchListChannelCreator channelCreator)
		{
			this.itemViewCreator = itemViewCreator;
			this.channelCreator = channelCreator;
		}

		#region ISearchListItemProvider<TItem> Members

		/// <summary>
		/// Runs lazily, one page per step. It stops after the first page with fewer than 10
		/// entries, so 25 matches give pages of 10, 10 and 5, and exactly 20 give 10, 10 and an
		/// empty page. Entries whose view is null are skipped, so a page can hold fewer rows than
		/// entries.
		/// </summary>
		public IEnumerable<IList<IItemWithView<TItem>>> ProvideSearchListItems(
			IList<QcPropertyDescriptor> propertyDescriptors, PropertyFilter[] filters)
		{
			IQcSyncHistory syncHistoryReader = LocalConfiguration.SyncHistory;
			const int pageSize = 10;
			var cookie = channelCreator.CreateChannel(syncHistoryReader, filters);
			try
			{
				IList<TItem> entries;
				do
				{
					entries = GetEntries(syncHistoryReader, cookie, pageSize);
					var items = new List<IItemWithView<TItem>>(entries.Count);

					foreach (TItem entry in entries)
					{
						var item = itemViewCreator(propertyDescriptors, entry);
						if (item != null)
						{
							items.Add(item);
						}
					}

					yield return items;
				} while (entries.Count >= pageSize);
			}
			finally
			{
				// Runs when enumeration ends or the enumerator is disposed early, so the channel
				// is released even if the caller stops partway.
				syncHistoryReader.DisposeChannel(cookie);
			}
		}

		#endregion

		protected abstract IList<TItem> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize);
	}
}
