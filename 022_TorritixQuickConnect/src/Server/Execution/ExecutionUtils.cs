using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    static class ExecutionUtils
    {
        /// <summary>
        /// A finished test-mode run is not over, as it waits for its commit; failed and stopped runs
        /// always are, and any other stage is not.
        /// </summary>
        public static bool IsRunFinished(ExecutionStage executionStage, ExecutionMode mode)
        {
            switch (executionStage)
            {
                case ExecutionStage.Finished:
                    return mode != ExecutionMode.TestMode;
                case ExecutionStage.Failed:
                case ExecutionStage.Stopped:
                    return true;
            }

            return false;
        }
    }
}
