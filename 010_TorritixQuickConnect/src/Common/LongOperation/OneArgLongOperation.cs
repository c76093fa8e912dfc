/*
 * Binds one argument to a stop-aware delegate so the pair can run as a LongOperation.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;

    public class OneArgLongOperation<T> : LongOperation {
        private Action<LongOperation, T> func;
        private T arg;

        public OneArgLongOperation(Action<LongOperation, T> func, T arg) {
            this.func = func;
            this.arg = arg;
        }

        public override void Execute() {
            func(this, arg);
        }

        public override bool Equals(LongOperation other) {
            // Equal only when both delegate and argument match; Equals is called on this
            // instance's argument, so a null argument here throws.
            return other is OneArgLongOperation<T> && this.func == ((OneArgLongOperation<T>)other).func
                && this.arg.Equals(((OneArgLongOperation<T>)other).arg);
        }
    }
}
