/*
 * Maps a plain Action to a registered stop-aware variant and builds a NoArgLongOperation from that
 * variant on request.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;
    using System.Collections.Generic;

    public class NoArgLongOperationContainer : INoArgLongOperationSupport {

        Dictionary<Action, Action<LongOperation>> noArgLongOperations = new Dictionary<Action, Action<LongOperation>>();

        public void AddNoArgOperation(Action action, Action<LongOperation> loAction) {
            // Registering the same action again replaces the earlier variant.
            noArgLongOperations[action] = loAction;
        }

        public LongOperation AsLongOperation(Action action) {
            Action<LongOperation> loAction;
            if (noArgLongOperations.TryGetValue(action, out loAction)) {
                // Each call wraps the variant in a new delegate; an action that was never
                // registered throws ArgumentException.
                return new NoArgLongOperation(lo => loAction(lo));
            }
            throw new ArgumentException("not registered", "action");
        }
    }
}
