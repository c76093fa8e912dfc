/*
 * Picks the plan builder for a run from its execution mode. Workflow steps get a test, apply or
 * full builder, and mapping runs get one of six builders chosen by mode and by whether the run is
 * an unmapping run. Any mode outside the three handled values throws InvalidOperationException, so
 * a new ExecutionMode value needs a case in both switches.
 */
using System.Collections.Generic;

using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.MappingExecution;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;

using ExecutionMode = Torritix.QuickConnect.ServiceModel.Internal.ExecutionMode;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class ExecutionPlanBuilderFactory
    {
        #region public

        public static IExecutionPlanBuilder CreateWorkflowStepExecutionPlanBuilder(
            IWorkflowRunContext workflowRunContext, 
            IWorkflowStepRunContext stepRunContext,
            IImportOptimizer importOptimizer, 
            IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages,
            bool isQuickRun)
        {
            // Only test mode receives isQuickRun; apply mode takes just the two contexts, and full
            // mode builds its test half through the constructor that passes false for it.
            switch (stepRunContext.Mode)
            {
                case ExecutionMode.TestMode:
                    return new TestModeWorkflowStepExecutionPlanBuilder(
                        workflowRunContext, 
                        stepRunContext, 
                        importOptimizer, 
                        previouslyExecutedStepsStorages,
                        isQuickRun);
                    
                case ExecutionMode.ApplyChanges:
                    return new ApplyModeWorkflowStepExecutionPlanBuilder(workflowRunContext, stepRunContext);

                case ExecutionMode.Full:
                    return new FullModeWorkflowStepExecutionPlanBuilder(workflowRunContext, stepRunContext, importOptimizer, previouslyExecutedStepsStorages);

                // Reached for any mode value other than the three above.
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Example: mode ApplyChanges with IsUnmappingRun true yields
        /// ApplyModeUnmappingExecutionPlanBuilder, and the same mode with false yields
        /// ApplyModeMappingExecutionPlanBuilder.
        /// </summary>
        public static IExecutionPlanBuilder CreateMappingExecutionPlanBuilder(IMappingRunContext runContext)
        {
            switch (runContext.Mode)
            {
                case ExecutionMode.TestMode:
                    return runContext.IsUnmappingRun ? new TestModeUnmappingExecutionPlanBuilder(runContext) :
                                                       new TestModeMappingExecutionPlanBuilder(runContext);

                case ExecutionMode.ApplyChanges:
                    return runContext.IsUnmappingRun ? new ApplyModeUnmappingExecutionPlanBuilder(runContext) :
                                                       new ApplyModeMappingExecutionPlanBuilder(runContext);

                case ExecutionMode.Full:
                    return runContext.IsUnmappingRun ? new FullModeUnmappingExecutionPlanBuilder(runContext) :
                                                       new FullModeMappingExecutionPlanBuilder(runContext);

                default:
                    throw new System.InvalidOperationException();
            }
        }

        #endregion
    }
}
