using System;

namespace JalneBex.Common.LongOperation
{
    /// <summary>
    /// Cooperative stop flag: work polls ShouldStop at checkpoints, nothing is aborted.
    /// </summary>
    public class LongOperation : IEquatable<LongOperation>
    {
        /// <summary>
        /// Volatile because Stop is called from other threads than the one polling the flag.
        /// </summary>
        private volatile bool shouldStop;
        private LongOperation parentOperation;

        public virtual void Stop()
        {
            ShouldStop = true;
        }

        public virtual void Execute()
        {
        }

        /// <summary>
        /// The parent link lets a stop on the parent reach this operation.
        /// </summary>
        public void Execute(LongOperation parentOperation)
        {
            this.parentOperation = parentOperation;
            Execute();
        }

        /// <summary>
        /// True if this or any ancestor was stopped; setting false clears only the own flag.
        /// </summary>
        public bool ShouldStop
        {
            get { return shouldStop || (parentOperation != null && parentOperation.ShouldStop); }
            set { shouldStop = value; }
        }

        /// <summary>
        /// Reference equality by default; subclasses override it so queued duplicates can be
        /// recognised.
        /// </summary>
        public virtual bool Equals(LongOperation other)
        {
            return ReferenceEquals(this, other);
        }
    }
}
