/*
 * Runs work that can be cancelled from outside. Stop sets a volatile flag, and subclasses route
 * each step of Execute through the IF_NOT_SHOULD_STOP or IF_SHOULD_STOP helpers. Each helper runs
 * the given action, with up to three arguments, only when the action is non-null and the flag
 * matches.
 */
using System;

namespace Torritix.QuickConnect.Server.Execution.ExecutionBase
{
    internal abstract class ExecutionBaseImpl : IExecutionBase 
    {
        /// <summary>
        /// Volatile, so a Stop call on another thread is seen by the next helper check without
        /// locking; nothing in this class resets it, so an instance stays stopped once set.
        /// </summary>
        protected volatile bool shouldStop = false;

        public abstract void Execute();

        protected void IF_NOT_SHOULD_STOP(Action action)
        {
            // The flag is read once before the call, so a Stop that arrives after this check does
            // not interrupt an action that has already started.
            if (action != null && !shouldStop)
            {
                action();
            }
        }

        protected void IF_NOT_SHOULD_STOP<T>(Action<T> action, T param)
        {
            if (action != null && !shouldStop)
            {
                action(param);
            }
        }

        protected void IF_NOT_SHOULD_STOP<T1, T2>(Action<T1, T2> action, T1 param1, T2 param2)
        {
            if (action != null && !shouldStop)
            {
                action(param1, param2);
            }
        }

        protected void IF_NOT_SHOULD_STOP<T1, T2, T3>(Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3)
        {
            if (action != null && !shouldStop)
            {
                action(param1, param2, param3);
            }
        }

        protected void IF_SHOULD_STOP(Action action)
        {
            if (action != null && shouldStop)
            {
                action();
            }
        }

        protected void IF_SHOULD_STOP<T>(Action<T> action, T param)
        {
            if (action != null && shouldStop)
            {
                action(param);
            }
        }

        protected void IF_SHOULD_STOP<T1, T2>(Action<T1, T2> action, T1 param1, T2 param2)
        {
            if (action != null && shouldStop)
            {
                action(param1, param2);
            }
        }

        protected void IF_SHOULD_STOP<T1, T2, T3>(Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3)
        {
            if (action != null && shouldStop)
            {
                action(param1, param2, param3);
            }
        }

        /// <summary>
        /// Virtual so subclasses can add their own shutdown steps; an override that does not call
        /// this base leaves the flag unset, and the helpers keep running actions.
        /// </summary>
        public virtual void Stop()
        {
            this.shouldStop = true;
        }
    }
}
