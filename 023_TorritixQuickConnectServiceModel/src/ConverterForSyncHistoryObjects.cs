/*
 * Wraps internal sync-history run records for workflows, workflow steps and mappings in the
 * matching Qc summary objects, each built from its source record. Single-item conversions return
 * null for null. List conversions return null for a null list and otherwise build a new list
 * through the single-item overloads.
 */
using System.Collections.Generic;
using System.Security;
using Torritix.QuickConnect.ServiceModel.Internal;
using SystemEntry=Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry;

namespace Torritix.QuickConnect.ServiceModel
{
	public class ConverterForSyncHistoryObjects : IConverterEx<QcWorkflowRunSummary, IWorkflowSyncHistoryRun>,
		IConverter<QcWorkflowRunSummary, IWorkflowSyncHistoryRun>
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

		public QcMappingRunSummary Convert(IMappingSyncHistoryRun syncHistoryRun)
		{
			if (syncHistoryRun == null)
			{
				return null;
			}
			var result = new QcMappingSyncHistoryRunSummary(syncHistoryRun);
			return result;
		}

		public IList<QcWorkflowRunSummary> Convert(IList<IWorkflowSyncHistoryRun> inputList)
		{
		    if (inputList == null)
		    {
		        return null;
		    }

			var result = new List<QcWorkflowRunSummary>();
		    foreach (var item in inputList)
		    {
		        // Resolves to the single-run overload, so a null element becomes a null entry
		        // rather than being skipped, keeping the output the same length and order as the
		        // input.
		        var outputItem = Convert(item);
				result.Add(outputItem);
		    }
		    return result;
		}

		public IList<QcWorkflowStepRunSummary> Convert(IList<IWorkflowStepSyncHistoryRun> inputList)
		{
			if (inputList == null)
			{
				return null;
			}

			var result = new List<QcWorkflowStepRunSummary>();
			foreach (var item in inputList)
			{
				// Same per-item rule for steps: nulls are kept in place.
				var outputItem = Convert(item);
				result.Add(outputItem);
			}
			return result;
		}

		public QcWorkflowStepRunSummary Convert(IWorkflowStepSyncHistoryRun inputObject)
		{
			if (inputObject == null)
			{
				return null;
			}
			var result = new QcWorkflowSyncHistoryStepRunSummary(inputObject);
			return result;
		}
	}
}
