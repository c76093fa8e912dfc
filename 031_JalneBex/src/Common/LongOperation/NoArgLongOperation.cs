using System;

namespace JalneBex.Common.LongOperation
{
    public class NoArgLongOperation : LongOperation
    {
        private readonly Action<LongOperation> func;

        public NoArgLongOperation(Action<LongOperation> func)
        {
            this.func = func;
        }

        /// <summary>
        /// Passes itself so the body can poll ShouldStop.
        /// </summary>
        public override void Execute()
        {
            func(this);
        }

        /// <summary>
        /// Two instances are equal when they wrap the same delegate, so a queue merges repeated
        /// requests.
        /// </summary>
        public override bool Equals(LongOperation other)
        {
            return other is NoArgLongOperation && func == ((NoArgLongOperation)other).func;
        }
    }
}
