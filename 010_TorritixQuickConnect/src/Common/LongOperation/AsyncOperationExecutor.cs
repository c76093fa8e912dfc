/*
 * Starts a LongOperation's Execute on a thread-pool thread through delegate BeginInvoke. On
 * completion a callback calls EndInvoke and logs any exception instead of rethrowing it. The
 * two-argument overload passes the other operation in, and it is stored as parent before the work
 * runs.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;
    using System.Runtime.Remoting.Messaging;

    public static class AsyncOperationExecutor {

        #region logger
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger(); 
        #endregion

        public static IAsyncResult Execute(LongOperation operation) {
            Action action = operation.Execute;
            return action.BeginInvoke(AfterExecute, null);
        }

        public static IAsyncResult Execute(LongOperation operation, LongOperation parentOperation) {
            Action<LongOperation> action = operation.Execute;
            return action.BeginInvoke(parentOperation, AfterExecute<LongOperation>, null);
        }

        private static void AfterExecute(IAsyncResult result) {
            try {
                // The callback gets the delegate back from the AsyncResult; EndInvoke rethrows an
                // exception from Execute here so it can be logged.
                Action action = (Action)((AsyncResult)result).AsyncDelegate;
                action.EndInvoke(result);
            } catch (Exception ex) {
                log.ErrorException(string.Empty,ex);
            }
        }

        private static void AfterExecute<T>(IAsyncResult result) {
            try {
                // A separate generic callback is needed because this delegate is Action<T>, which
                // cannot be cast to Action.
                Action<T> action = (Action<T>)((AsyncResult)result).AsyncDelegate;
                action.EndInvoke(result);
            } catch (Exception ex) {
                log.ErrorException(string.Empty,ex);
            }
        }
    }
}
