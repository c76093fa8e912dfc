/*
 * Works out the mapping operations for one linked pair of object types in four ordered stages
 * through mappingOperations, and raises ExecutionProgress after each stage with its counts. Only
 * the first stage is handed a storage; the later Calc calls take no arguments, so they work on
 * state kept inside mappingOperations. One status object for the pair is reused by the first two
 * stages, and one per connection by the last two. Each event therefore carries the counts and
 * completion flags gathered so far for that pair or connection.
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
	internal class MappingJob : Torritix.QuickConnect.Server.Execution.ExecutionBase.ExecutionBaseImpl, IJobExecutionProgress, IExecutionProgress<JobExecutionProgressEventArgs>
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		private readonly IMappingOperations mappingOperations;
		private readonly IMappingSubStorage mappingSubStorage;
		private readonly LinkedObjectTypesPair linkedTypesPair;
		/// <summary>
		/// Either the array or any of its entries may be null; Execute skips both cases.
		/// </summary>
		private readonly ISharedMappingSubStorage[] sharedMappingSubStorages;

		public MappingJob(IMappingOperations mappingOperations, IMappingSubStorage mappingSubStorage,
			ISharedMappingSubStorage[] sharedMappingSubStorages, LinkedObjectTypesPair linkedTypesPair)
		{
			this.mappingOperations = mappingOperations;
			this.mappingSubStorage = mappingSubStorage;
			this.linkedTypesPair = linkedTypesPair;
			this.sharedMappingSubStorages = sharedMappingSubStorages;
		}

		/// <summary>
		/// Raised synchronously on the thread running Execute, once or twice per stage. The status
		/// inside the args is mutated in place later, so a handler that keeps it will see later
		/// counts.
		/// </summary>
		public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

		/// <summary>
		/// Calculates the mapping operations of the type pair stage by stage: objects already
		/// mapped, objects mapped through the shared storages and by the rules, then the ambiguous
		/// and the not mapped objects of each connection. A stop request skips the stages not yet
		/// begun.
		/// </summary>
		public override void Execute()
		{
			// Shared by the first two stages, so the rules-stage event also still reports
			// AlreadyMapped.
			var operationsJobStatus = new MappingOperationsJobStatus(this.linkedTypesPair);
			IF_NOT_SHOULD_STOP(() =>
			{
				this.mappingOperations.CalcAlreadyMappedObjects(this.mappingSubStorage);
				CalcAlreadyMappedComplete(operationsJobStatus, this.mappingOperations.GetAlreadyMappedOperationsCount());
			});

			IF_NOT_SHOULD_STOP(() =>
			{
				if (this.sharedMappingSubStorages != null)
				{
					// A shared storage that could not be opened stands as null and is skipped.
					foreach (ISharedMappingSubStorage sharedMappingSubStorage in this.sharedMappingSubStorages)
					{
						if (sharedMappingSubStorage != null)
						{
							this.mappingOperations.CalcSharedMappedObjects(sharedMappingSubStorage);
						}
					}
				}
				// Runs in the same guarded block as the shared storages, so a stop request cannot
				// fall between them.
				this.mappingOperations.CalcObjectsMappedByRules();
				CalcMappedByRulesComplete(operationsJobStatus, this.mappingOperations.GetNewMappingOperationsCount());
			});

			// Each connection status gets its ambiguity count first and its not-mapped count in
			// the last stage. If all stages run, that stage order gives up to six events: one each
			// for the first two stages, then connection 1 before connection 2 twice.
			var connection1Status = new MappingNotMappedAndAmbiguityJobStatus(this.linkedTypesPair.Connection1Id);
			var connection2Status = new MappingNotMappedAndAmbiguityJobStatus(this.linkedTypesPair.Connection2Id);
			IF_NOT_SHOULD_STOP(() =>
			{
				this.mappingOperations.CalcMappingAmbiguities();
				CalcAmbiguitiesComplete(connection1Status, this.mappingOperations.GetAmbiguityObjectsCount(this.linkedTypesPair.Connection1Id));
				CalcAmbiguitiesComplete(connection2Status, this.mappingOperations.GetAmbiguityObjectsCount(this.linkedTypesPair.Connection2Id));
			});

			IF_NOT_SHOULD_STOP(() =>
			{
				this.mappingOperations.CalcNotMappedObjects();
				CalcNotMappedComplete(connection1Status, this.mappingOperations.GetNotMappedObjectsCount(this.linkedTypesPair.Connection1Id));
				CalcNotMappedComplete(connection2Status, this.mappingOperations.GetNotMappedObjectsCount(this.linkedTypesPair.Connection2Id));
			});
		}

		private void OnExecutionProgress(JobStatus status)
		{
			// Copying the delegate first means an unsubscribe from another thread after the null
			// check cannot make the call throw NullReferenceException.
			EventHandler<JobExecutionProgressEventArgs> handler = this.ExecutionProgress;
			if (handler != null)
			{
				// The timestamp is local time taken when the event is raised, not when the stage
				// finished.
				JobExecutionProgressEventArgs eventArgs = new JobExecutionProgressEventArgs(DateTime.Now, status);
				handler(this, eventArgs);
			}
		}

		/// <summary>
		/// The count is set before the flag and before raising, so handlers never see a completed
		/// stage without its number.
		/// </summary>
		private void CalcAlreadyMappedComplete(MappingOperationsJobStatus operationsJobStatus, int alreadyMappedCount)
		{
			operationsJobStatus.AlreadyMapped = alreadyMappedCount;
			operationsJobStatus.CalcAlreadyMappedComplete = true;
			OnExecutionProgress(operationsJobStatus);
		}

		private void CalcMappedByRulesComplete(MappingOperationsJobStatus operationsJobStatus, int newMappedCount)
		{
			operationsJobStatus.NewMapped = newMappedCount;
			operationsJobStatus.CalcMappedByRulesComplete = true;
			OnExecutionProgress(operationsJobStatus);
		}

		private void CalcAmbiguitiesComplete(MappingNotMappedAndAmbiguityJobStatus status, int ambiguityObjectsCount)
		{
			status.AmbiguityObjects = ambiguityObjectsCount;
			status.CalcAmbiguitiesComplete = true;
			OnExecutionProgress(status);
		}

		private void CalcNotMappedComplete(MappingNotMappedAndAmbiguityJobStatus status, int notMappedObjectsCount)
		{
			status.NotMappedObjects = notMappedObjectsCount;
			status.CalcNotMappedComplete = true;
			OnExecutionProgress(status);
		}
	}
}
