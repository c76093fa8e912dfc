/*
 * Supplies workflow run history rows. The base opens the filtered channel and loops over pages,
 * this class reads each page of workflow runs, and every run is shown through the history run
 * view.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	internal class WorkflowHistoryItemProvider : SearchListItemProvider<IWorkflowSyncHistoryRun>
	{
		public WorkflowHistoryItemProvider(ISearchListChannelCreator channelCreator)
			: base((descriptors, historyRun) => ItemWithViewFactory.CreateHistoryRunView(descriptors, historyRun), channelCreator)
		{
		}

		#region SearchListItemProvider<IWorkflowSyncHistoryRun> Members

		protected override IList<IWorkflowSyncHistoryRun> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
		{
			return syncHistoryReader.GetWorkflowRuns(cookie, pageSize);
		}

		#endregion
	}
}
