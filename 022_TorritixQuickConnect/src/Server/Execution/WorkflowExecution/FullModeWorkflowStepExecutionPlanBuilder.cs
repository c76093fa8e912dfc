/*
 * Builds the full-mode plan by handing out every test-mode job and then every apply-mode job for
 * the same step contexts.
 */
using System.Collections.Generic;

using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    internal class FullModeWorkflowStepExecutionPlanBuilder : IExecutionPlanBuilder
    {
        #region Construction

        public FullModeWorkflowStepExecutionPlanBuilder(
            IWorkflowRunContext workflowRunContext,
            IWorkflowStepRunContext stepRunContext,
            IImportOptimizer importOptimizer,
            IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
        {
            // The test half uses the four-argument constructor, so it runs with isQuickRun false;
            // both halves get the same step run context.
            this.testModeBuilder = new TestModeWorkflowStepExecutionPlanBuilder(workflowRunContext, stepRunContext, importOptimizer, previouslyExecutedStepsStorages);
            this.applyModeBuilder = new ApplyModeWorkflowStepExecutionPlanBuilder(workflowRunContext, stepRunContext);
        }

        #endregion

        #region Methods

        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            foreach (var testModeJob in this.testModeBuilder.BuildExecutionPlan())
            {
                yield return testModeJob;
            }

            // The apply builder is enumerated only after the test plan is exhausted, so its
            // configuration lookups happen after all test jobs have been handed out.
            foreach (var applyJob in this.applyModeBuilder.BuildExecutionPlan())
            {
                yield return applyJob;
            }
        }

        #endregion

        #region Variables

        private readonly IExecutionPlanBuilder testModeBuilder;
        private readonly IExecutionPlanBuilder applyModeBuilder;

        #endregion
    }
}
