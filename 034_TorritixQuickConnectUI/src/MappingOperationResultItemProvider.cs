using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Pages mapping operation results of a mapping run.
	/// </summary>
	internal class MappingOperationResultItemProvider : SearchListItemProvider<IMappingOperationResult>
	{
		/// <summary>
		/// Each row shows the side of the operation that belongs to the given connection.
		/// </summary>
		public MappingOperationResultItemProvider(ISearchListChannelCreator channelCreator, Guid connectionIdViewSide)
			: base((descriptors, item) => ItemWithViewFactory.CreateMappingOperationResultView(descriptors, item, connectionIdViewSide), channelCreator)
		{
		}

		protected override IList<IMappingOperationResult> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetMappingOperationResults(cookie, pageSize);
		}
	}
}
