using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	/// <summary>
	/// Pages mapping operations. It declares no constructor that passes on a view creator and
	/// channel creator.
	/// </summary>
	internal class MappingOperationItemProvider : SearchListItemProvider<IMappingOperation>
	{
		protected override IList<IMappingOperation> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetMappingOperations(cookie, pageSize);
		}
	}
}
