/*
 * Adapts a delegate that receives the running operation, so it can poll ShouldStop, into a
 * LongOperation.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;

    public class NoArgLongOperation : LongOperation {
        private Action<LongOperation> func;

        public NoArgLongOperation(Action<LongOperation> func) {
            this.func = func;
        }

        public override void Execute() {
            func(this);
        }

        public override bool Equals(LongOperation other) {
            // Delegate equality compares both target and method.
            return other is NoArgLongOperation && this.func == ((NoArgLongOperation)other).func;
        }
    }
}
