/*
 * Supplies reference attribute operation value rows by reading pages of them from the sync history
 * channel and building one value view per entry.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	internal class RefAttrOperationValueItemProvider : SearchListItemProvider<IRefAttributeOperationValue>
	{
		public RefAttrOperationValueItemProvider(ISearchListChannelCreator channelCreator)
			: base((descriptors, refAttrValue) => ItemWithViewFactory.CreateRefAttrOperationValueView(descriptors, refAttrValue), channelCreator)
		{
		}

		#region SearchListItemProvider<IRefAttributeOperationValue> Members

		/// <summary>
		/// A page shorter than pageSize tells the base loop that the channel has no more entries.
		/// </summary>
		protected override IList<IRefAttributeOperationValue> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetReferenceOperationValues(cookie, pageSize);
		}

		#endregion
	}
}
