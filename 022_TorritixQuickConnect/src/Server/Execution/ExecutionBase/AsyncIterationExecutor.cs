/*
 * Base for jobs that apply one action to every element of a collection while honouring the
 * inherited shouldStop flag; the collection is walked through an InternalAsyncIterator wrapper and
 * the action runs on the calling thread for each element.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Common;

namespace Torritix.QuickConnect.Server.Execution.ExecutionBase
{
    internal abstract class AsyncIterationExecutor<T> : ExecutionBaseImpl where T : class
    {
        protected void ExecuteWith(IEnumerable<T> collection, Action<T> action)
        {
            if (!shouldStop)
                foreach (var t in new InternalAsyncIterator<T>(collection))
                {
                    // Checked before each element, so a stop request ends the loop between
                    // elements; an element already inside the action still finishes.
                    if (shouldStop)
                    {
                        break;
                    }

                    action(t);
                }
        }

        protected void ExecuteWith<T2>(IEnumerable<T> collection, Action<T, T2> action, T2 t2)
        {
            if (!shouldStop)
                foreach (var t in new InternalAsyncIterator<T>(collection))
                {
                    if (shouldStop)
                    {
                        break;
                    }

                    action(t, t2);
                }
        }
    }
}
