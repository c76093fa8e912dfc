/*
 * Full-mode plans chain the test-mode plan and then the apply-mode plan, one builder for mapping
 * runs and one for unmapping runs. Both inner builders share the same run context. Because
 * enumeration is lazy, apply steps are only created after every test-mode step has been handed
 * out.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    internal class FullModeMappingExecutionPlanBuilder : IExecutionPlanBuilder
    {
        private readonly IExecutionPlanBuilder testModeBuilder;
        private readonly IExecutionPlanBuilder applyModeBuilder;


        /// <summary>
        /// The run context is not kept here; each inner builder reads it itself when its plan is
        /// enumerated.
        /// </summary>
        public FullModeMappingExecutionPlanBuilder(IMappingRunContext runContext)
        {
            testModeBuilder = new TestModeMappingExecutionPlanBuilder(runContext);
            applyModeBuilder = new ApplyModeMappingExecutionPlanBuilder(runContext);
        }


        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            foreach (var testModeJob in testModeBuilder.BuildExecutionPlan())
            {
                yield return testModeJob;
            }

            // Apply steps follow the test steps in one sequence; the apply jobs read the mapping
            // operations that the test-mode jobs leave in the execution storage.
            foreach (var applyJob in applyModeBuilder.BuildExecutionPlan())
            {
                yield return applyJob;
            }
        }
    }

    internal class FullModeUnmappingExecutionPlanBuilder : IExecutionPlanBuilder
    {
        private readonly IExecutionPlanBuilder testModeBuilder;
        private readonly IExecutionPlanBuilder applyModeBuilder;


        /// <summary>
        /// Pairs the unmapping variants of the test and apply builders, mirroring the mapping
        /// builder above.
        /// </summary>
        public FullModeUnmappingExecutionPlanBuilder(IMappingRunContext runContext)
        {
            testModeBuilder = new TestModeUnmappingExecutionPlanBuilder(runContext);
            applyModeBuilder = new ApplyModeUnmappingExecutionPlanBuilder(runContext);
        }


        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            foreach (var testModeJob in testModeBuilder.BuildExecutionPlan())
            {
                yield return testModeJob;
            }

            foreach (var applyJob in applyModeBuilder.BuildExecutionPlan())
            {
                yield return applyJob;
            }
        }
    }
}
