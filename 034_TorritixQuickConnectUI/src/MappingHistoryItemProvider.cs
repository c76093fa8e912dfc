/*
 * Feeds mapping sync history runs into a search list, pairing a factory that builds each run's
 * view with paged reads from the sync history.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    internal class MappingHistoryItemProvider : SearchListItemProvider<IMappingSyncHistoryRun>
    {
        public MappingHistoryItemProvider(ISearchListChannelCreator channelCreator)
            : base((descriptors, historyRun) => ItemWithViewFactory.CreateHistoryRunView(descriptors, historyRun), channelCreator)
        {

        }

        protected override IList<IMappingSyncHistoryRun> GetEntries(IQcSyncHistory syncHistoryReader, Guid cookie, int pageSize)
        {
            // The cookie and page size pass unchanged to the reader, which returns the runs for
            // that page.
            return syncHistoryReader.GetMappingRuns(cookie, pageSize);
        }
    }
}
