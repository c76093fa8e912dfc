/*
 * Connects MappingExecutor to the generic ExecutionControllerBase. It creates one executor per run
 * context and identifies a run by its linked object type pair id and run id. It also supplies the
 * already-executing message and relays the executor's progress and new-operation events through
 * its own public events. Handlers are attached before execution and detached after it. Each
 * relayed event is delivered one subscriber at a time, so a throwing handler is logged and the
 * rest still receive it.
 */
using System;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.MappingExecution;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;
using IMappingRunContext=Torritix.QuickConnect.Server.Execution.MappingExecution.IMappingRunContext;
using MappingExecutionProgressEventArgs=Torritix.QuickConnect.Server.Execution.MappingExecution.MappingExecutionProgressEventArgs;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.ServerCommon.Properties;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class MappingExecutionController : ExecutionControllerBase<MappingExecutor, IMappingRunContext>
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public event EventHandler<MappingExecutionProgressEventArgs> MappingsExecutionProgress;
        public event EventHandler<MappingMappingOperationEventArgs> MappingsMappingOperations;

        protected override MappingExecutor CreateExecutor(IMappingRunContext runContext)
        {
            return new MappingExecutor(runContext);
        }

        /// <summary>
        /// The executed item is the linked object type pair, not the linked connection pair.
        /// </summary>
        protected override Guid GetExecutedItemId(MappingExecutor executor)
        {
            return executor.LinkedObjectTypesPairId;
        }

        protected override Int64 GetRunId(MappingExecutor executor)
        {
            return executor.RunId;
        }

        protected override string GetAlreadyRunningStringError(MappingExecutor executor)
        {
            return ErrorStrings.MappingAlreadyExecuting;
        }

        /// <summary>
        /// Handlers are attached before the base class runs the executor, so the Started event is
        /// already relayed.
        /// </summary>
        protected override void OnPreExecute(MappingExecutor executor)
        {
            executor.ExecutionProgress += new EventHandler<MappingExecutionProgressEventArgs>(Mapping_ExecutionProgress);
            executor.NewMappingOperation += new EventHandler<MappingMappingOperationEventArgs>(Mapping_NewMappingOperation);
            base.OnPreExecute(executor);
        }

        /// <summary>
        /// Detaching lets a finished executor no longer raise events through this controller.
        /// </summary>
        protected override void OnPostExecute(MappingExecutor executor)
        {
            executor.ExecutionProgress -= Mapping_ExecutionProgress;
            executor.NewMappingOperation -= Mapping_NewMappingOperation;
            base.OnPostExecute(executor);
        }

        /// <summary>
        /// Calls each delegate from a snapshot of the invocation list in its own try block, passing
        /// this controller as sender. If the second of three subscribers throws, the exception is
        /// logged as a warning and the first and third still get the event. The exception also
        /// never reaches MappingExecutor.Execute, whose catch would otherwise turn it into a Failed
        /// run.
        /// </summary>
        private void SendEvent<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs args) where TEventArgs : EventArgs
        {
            if (handler != null)
            {
                var subscribers = handler.GetInvocationList();
                foreach (var _subscriber in subscribers)
                {
                    try
                    {
                        var _func = (EventHandler<TEventArgs>)_subscriber;
                        _func(this, args);
                    }
                    catch (Exception _ex)
                    {
                        log.WarnException("Call of the event handler failed!", _ex);
                    }
                }
            }
        }

        /// <summary>
        /// Relays the executor's progress event to the controller's subscribers.
        /// </summary>
        private void Mapping_ExecutionProgress(object sender, MappingExecutionProgressEventArgs eventArgs)
        {
            SendEvent(MappingsExecutionProgress, eventArgs);
        }

        /// <summary>
        /// Relays each new mapping operation to the controller's subscribers.
        /// </summary>
        private void Mapping_NewMappingOperation(object sender, MappingMappingOperationEventArgs eventArgs)
        {
            SendEvent(MappingsMappingOperations, eventArgs);
        }
    }
}
