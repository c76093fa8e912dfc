/*
 * Converts service-level sync-history query filters into the internal filter types by copying
 * their fields into new objects. It also wraps a workflow run record in a summary object. Each
 * conversion returns null when given null instead of throwing.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	public class ConverterForSyncHistoryFilters : IConverter<WorkflowSyncHistoryQueryFilter, QcWorkflowSyncHistoryQueryFilter>, 
		IConverter<MappingSyncHistoryQueryFilter, QcMappingSyncHistoryQueryFilter>
	{
		public QcWorkflowRunSummary Convert(IWorkflowSyncHistoryRun syncHistoryRun)
		{
			if (syncHistoryRun == null)
			{
				return null;
			}

			var result = new QcWorkflowSyncHistoryRunSummary(syncHistoryRun);
			return result;
		}

		public MappingSyncHistoryQueryFilter Convert(QcMappingSyncHistoryQueryFilter inputObject)
		{
			if (inputObject == null)
			{
				return null;
			}
			// ConnectionName1 and ConnectionName2 land in Connection1 and Connection2; the dates,
			// service name filter and both object types copy under the same names.
			return new MappingSyncHistoryQueryFilter
			       	{
			       		FromDate = inputObject.FromDate,
			       		ServiceNameFilter = inputObject.ServiceNameFilter,
			       		ToDate = inputObject.ToDate,
			       		Connection1 = inputObject.ConnectionName1,
			       		Connection2 = inputObject.ConnectionName2,
			       		ObjectType1 = inputObject.ObjectType1,
			       		ObjectType2 = inputObject.ObjectType2
			       	};
		}

		public WorkflowSyncHistoryQueryFilter Convert(QcWorkflowSyncHistoryQueryFilter inputObject)
		{
			if (inputObject == null)
			{
				return null;
			}
			// Only the dates, the service name filter and the workflow name filter are carried
			// over.
			return new WorkflowSyncHistoryQueryFilter
			       	{
			       		FromDate = inputObject.FromDate,
			       		ServiceNameFilter = inputObject.ServiceNameFilter,
			       		ToDate = inputObject.ToDate,
			       		WorkflowNameFilter = inputObject.WorkflowNameFilter
			       	};
		}
	}
}
