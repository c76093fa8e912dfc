/*
 * Builds an execution plan as a sequence of units that can each be executed and stopped.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;

namespace Torritix.QuickConnect.Server.Execution
{
    interface IExecutionPlanBuilder
    {
        IEnumerable<IExecutionBase> BuildExecutionPlan();
    }
}
