/*
 * Supplies operation rows to a search list by reading pages of operations from the sync history;
 * the shared base provider handles the channel and the paging loop.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	internal class OperationItemProvider : SearchListItemProvider<IOperation>
	{
		/// <summary>
		/// The flag is read once, in the constructor. The base keeps the returned lambda and calls
		/// it for each entry, so every row uses the same side, either source or target.
		/// </summary>
		private static Func<IList<QcPropertyDescriptor>, IOperation, IItemWithView<IOperation>> GetViewCreator(bool sourceSideView)
		{
			if (sourceSideView)
			{
				return (descriptors, opResult) => ItemWithViewFactory.CreateOperationSourceSideView(descriptors, opResult);
			}
			else
			{
				return (descriptors, opResult) => ItemWithViewFactory.CreateOperationTargetSideView(descriptors, opResult);
			}
		}

		public OperationItemProvider(ISearchListChannelCreator channelCreator, bool sourceSideView)
			: base(GetViewCreator(sourceSideView), channelCreator)
		{
		}

		#region SearchListItemProvider<IOperation> Members

		protected override IList<IOperation> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetOperations(cookie, pageSize);
		}

		#endregion
	}
}
