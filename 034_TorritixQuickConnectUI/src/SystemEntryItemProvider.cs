/*
 * Supplies system entry rows by reading pages of system entries from the sync history channel and
 * building one system entry view per entry through the shared base loop.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
	internal class SystemEntryItemProvider : SearchListItemProvider<SystemEntry>
	{
		public SystemEntryItemProvider(ISearchListChannelCreator channelCreator)
			: base((descriptors, entry) => ItemWithViewFactory.CreateSystemEntryView(descriptors, entry), channelCreator)
		{
		}
		#region SearchListItemProvider<SystemEntry> Members

		protected override IList<SystemEntry> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetSystemEntries(cookie, pageSize);
		}

		#endregion

	}
}
