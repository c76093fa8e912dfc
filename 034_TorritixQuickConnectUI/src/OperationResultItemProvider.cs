/*
 * Supplies operation result rows to a search list by reading pages of results from the sync
 * history, while the shared base provider opens the channel and loops over the pages.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	internal class OperationResultItemProvider : SearchListItemProvider<IOperationResult>
	{
		/// <summary>
		/// Runs once per provider. A true flag makes every row a source-side view of its result and
		/// a false flag makes it a target-side view, and the side cannot change afterwards.
		/// </summary>
		private static Func<IList<QcPropertyDescriptor>, IOperationResult, IItemWithView<IOperationResult>> GetViewCreator(bool sourceSideView)
		{
			if (sourceSideView)
			{
				return (descriptors, opResult) => ItemWithViewFactory.CreateOperationResultSourceSideView(descriptors, opResult);
			}
			else
			{
				return (descriptors, opResult) => ItemWithViewFactory.CreateOperationResultTargetSideView(descriptors, opResult);
			}
		}
		
		public OperationResultItemProvider(ISearchListChannelCreator channelCreator, bool sourceSideView)
			: base(GetViewCreator(sourceSideView), channelCreator)
		{
		}

		#region SearchListItemProvider<IOperationResult> Members

		protected override IList<IOperationResult> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetOperationResults(cookie, pageSize);
		}

		#endregion
	}
}
