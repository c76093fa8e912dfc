using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Pages mapping operations of a mapping run.
	/// </summary>
	internal class MappingOperationItemProvider : SearchListItemProvider<IMappingOperation>
	{
		/// <summary>
		/// Each row shows the side of the operation that belongs to the given connection.
		/// </summary>
		public MappingOperationItemProvider(ISearchListChannelCreator channelCreator, Guid connectionIdViewSide)
			: base((descriptors, item) => ItemWithViewFactory.CreateMappingOperationView(descriptors, item, connectionIdViewSide), channelCreator)
		{
		}

		protected override IList<IMappingOperation> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetMappingOperations(cookie, pageSize);
		}
	}
}
