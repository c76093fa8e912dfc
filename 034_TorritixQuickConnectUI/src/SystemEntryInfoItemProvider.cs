/*
 * Supplies system entry rows to a search list. Each page comes from the channel's system entries
 * and each entry becomes a system entry view, while filtering, paging and channel cleanup are left
 * to the base provider.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
	internal class SystemEntryInfoItemProvider : SearchListItemProvider<SystemEntry>
	{
		public SystemEntryInfoItemProvider(Guid connectionId, ISearchListChannelCreator channelCreator)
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
