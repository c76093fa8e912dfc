/*
 * Base type for cooperative, cancellable work: Stop sets a flag that the work polls through
 * ShouldStop, and a parent passed to Execute makes a stop of the parent visible to the child. The
 * IF_ helpers run a delegate only when the stop state matches. Equals compares references here,
 * and subclasses override it so the queued worker can detect duplicates.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;

    public class LongOperation : IEquatable<LongOperation> {

        /// <summary>
        /// volatile so that a Stop from one thread is seen by another thread polling ShouldStop.
        /// </summary>
        private volatile bool shouldStop;
        private LongOperation parentOperation;

        public LongOperation() {
            ShouldStop = false;
        }

        public virtual void Stop() {
            ShouldStop = true;
        }

        public virtual void Execute() {
        }

        public void Execute(LongOperation parentOperation) {
            // The parent stays stored after Execute returns, so ShouldStop keeps following it.
            this.parentOperation = parentOperation;
            Execute();
        }

        /// <summary>
        /// Stop clause. If desired flag is set parent flag will be ignored
        /// </summary>
        public bool ShouldStop {
            get {
                return shouldStop || ParentShouldStop;
            }
            set {
                // Only this operation's own flag is written; setting false does not clear a stop
                // that comes from the parent.
                shouldStop = value;
            }
        }

        public bool ParentShouldStop {
            get {
                // This recurses up the parent chain, so a stop at any ancestor stops this
                // operation.
                if (parentOperation != null) {
                    return parentOperation.ShouldStop;
                }
                else {
                    return false;
                }
            }
        }

        #region IF_NOT_SHOULD_STOP
        public void IF_NOT_SHOULD_STOP(Action del) {
            if (del != null && !ShouldStop) {
                del();
            }
        }

        public void IF_NOT_SHOULD_STOP<T>(Action<T> del, T param) {
            if (del != null && !ShouldStop) {
                del(param);
            }
        }

        public void IF_NOT_SHOULD_STOP<T1, T2>(Action<T1, T2> del, T1 param1, T2 param2) {
            if (del != null && !ShouldStop) {
                del(param1, param2);
            }
        } 
        #endregion

        #region IF_SHOULD_STOP
        public void IF_SHOULD_STOP(Action del) {
            if (del != null && ShouldStop) {
                del();
            }
        }

        public void IF_SHOULD_STOP<T>(Action<T> del, T param) {
            if (del != null && ShouldStop) {
                del(param);
            }
        }

        public void IF_SHOULD_STOP<T1, T2>(Action<T1, T2> del, T1 param1, T2 param2) {
            if (del != null && ShouldStop) {
                del(param1, param2);
            }
        } 
        #endregion

        public virtual bool Equals(LongOperation other) {
            return ReferenceEquals(this, other);
        }
    }
}
