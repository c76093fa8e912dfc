using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    static class ExecutionUtils
    {
        /// <summary>
        /// A completed run is not finished in UntilCommit mode; errors and aborts always finish it,
        /// and any other stage does not.
        /// </summary>
        public static bool IsRunFinished(ExecutionStage executionStage, ExecutionMode mode)
        {
            switch (executionStage)
            {
                case ExecutionStage.ExecutionCompleted:
                    return mode != ExecutionMode.UntilCommit;
                case ExecutionStage.SystemError:
                case ExecutionStage.Aborted:
                    return true;
            }

            return false;
        }
    }
}
