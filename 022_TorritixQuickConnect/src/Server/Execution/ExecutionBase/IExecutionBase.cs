/*
 * Minimal contract for a unit of execution that can be run and stopped.
 */
namespace Torritix.QuickConnect.Server.Execution.ExecutionBase
{
    interface IExecutionBase
    {
        void Execute();
        void Stop();
    }
}
