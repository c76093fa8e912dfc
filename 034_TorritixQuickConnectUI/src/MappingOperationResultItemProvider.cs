using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Pages mapping operation results. It declares no constructor to pass on a view creator and
	/// channel creator.
	/// </summary>
	internal class MappingOperationResultItemProvider : SearchListItemProvider<IMappingOperationResult>
	{
		protected override IList<IMappingOperationResult> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetMappingOperationResults(cookie, pageSize);
		}
	}
}
