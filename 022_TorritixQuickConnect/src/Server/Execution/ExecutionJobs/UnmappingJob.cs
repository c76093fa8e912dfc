/*
 * Works out the clear-mapping operations for one linked type pair's already mapped objects in a
 * single stop-guarded stage. It then reports the resulting count through ExecutionProgress. The
 * work and the count both go through mappingOperations, and the count is read only after
 * UnmapAlreadyMappedObjects returns.
 */
using System;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using NLog;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
	internal class UnmappingJob : ExecutionBaseImpl, IJobExecutionProgress, IExecutionProgress<JobExecutionProgressEventArgs>
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		private readonly IMappingOperations mappingOperations;
		private readonly IMappingSubStorage mappingSubStorage;
		private readonly LinkedObjectTypesPair linkedTypesPair;

		public UnmappingJob(IMappingOperations mappingOperations, IMappingSubStorage mappingSubStorage, LinkedObjectTypesPair linkedTypesPair)
		{
			this.mappingOperations = mappingOperations;
			this.mappingSubStorage = mappingSubStorage;
			this.linkedTypesPair = linkedTypesPair;
		}

		/// <summary>
		/// Raised synchronously at most once per Execute, only when the unmapping stage runs.
		/// </summary>
		public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

		/// <summary>
		/// Calculates the unmapping operations for the objects of the type pair that are mapped now.
		/// </summary>
		public override void Execute()
		{
			// Created even when a stop was already requested. In that case it is never filled or
			// reported.
			var operationsJobStatus = new UnmappingOperationsJobStatus(this.linkedTypesPair);
			IF_NOT_SHOULD_STOP(() =>
			{
				this.mappingOperations.UnmapAlreadyMappedObjects(this.mappingSubStorage);
				// GetClearMappingOperationsCount is read after the unmapping, so it reflects that
				// call's operations.
				CalcUnmappingComplete(operationsJobStatus, this.mappingOperations.GetClearMappingOperationsCount());
			});
		}

		private void OnExecutionProgress(JobStatus status)
		{
			// The local copy keeps a concurrent unsubscribe between the null check and the call
			// from causing a NullReferenceException.
			EventHandler<JobExecutionProgressEventArgs> handler = this.ExecutionProgress;
			if (handler != null)
			{
				JobExecutionProgressEventArgs eventArgs = new JobExecutionProgressEventArgs(DateTime.Now, status);
				handler(this, eventArgs);
			}
		}

		/// <summary>
		/// The count is set before the completion flag and the event, so a handler sees both
		/// together.
		/// </summary>
		private void CalcUnmappingComplete(UnmappingOperationsJobStatus operationsJobStatus, int unmappedCount)
		{
			operationsJobStatus.NewUnmapped = unmappedCount;
			operationsJobStatus.CalcUnmappedComplete = true;
			OnExecutionProgress(operationsJobStatus);
		}
	}
}
