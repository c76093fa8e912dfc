/*
 * Maps a one-argument Action to a registered stop-aware variant and builds a OneArgLongOperation
 * that binds a given argument to it.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;
    using System.Collections.Generic;

    public class OneArgLongOperationContainer<T> : IOneArgLongOperationSupport<T> {

        Dictionary<Action<T>, Action<T, LongOperation>> oneArgLongOperations = new Dictionary<Action<T>, Action<T, LongOperation>>();

        public void AddOneArgOperation(Action<T> action, Action<T, LongOperation> loAction) {
            // A later registration for the same action replaces the earlier one.
            oneArgLongOperations[action] = loAction;
        }

        public LongOperation AsLongOperation(Action<T> action, T t) {
            Action<T, LongOperation> loAction;
            if (oneArgLongOperations.TryGetValue(action, out loAction)) {
                // The lambda swaps parameter order, because the variant takes the argument first
                // while OneArgLongOperation passes itself first.
                return new OneArgLongOperation<T>((lo, tt) => loAction(tt, lo), t);
            }
            throw new ArgumentException("not registered", "action");
        }
    }
}
