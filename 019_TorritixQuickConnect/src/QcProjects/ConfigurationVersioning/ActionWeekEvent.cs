/*
 * Weak event with no arguments: it holds handlers without keeping their target objects alive. Each
 * handler must be a static method that receives its target as a parameter. The target is held only
 * through a WeakReference, so subscribers that have been garbage-collected are skipped and later
 * pruned. Entries registered without a target stay until they are explicitly removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    internal class ActionWeekEvent
    {
        private readonly List<IEventEntry> eventEntries = new List<IEventEntry>();

        /// <summary>
        /// Hides the generic type so entries for different target types can share one list.
        /// </summary>
        private interface IEventEntry
        {
            bool Raise();
            WeakReference TargetReference { get; }
        }

        private class EventEntry<T> : IEventEntry where T : class
        {
            public Action<T> TargetMethod { get; private set; }
            public WeakReference TargetReference { get; private set; }

            public EventEntry(Action<T> targetMethod, WeakReference targetReference)
            {
                TargetMethod = targetMethod;
                TargetReference = targetReference;
            }

            /// <summary>
            /// Returns true when the target has been collected, which tells the caller to prune.
            /// </summary>
            public bool Raise()
            {
                var wasDead = false;
                if (TargetReference != null)
                {
                    // Reading Target once and keeping a strong local holds the object alive for
                    // the duration of the call.
                    var target = (T)TargetReference.Target;
                    if (target != null)
                    {
                        TargetMethod(target);
                    }
                    else
                    {
                        wasDead = true;
                    }
                }
                else
                {
                    // staic method
                    TargetMethod(default(T));
                }
                return wasDead;
            }
        }

        public void Add<T>(T tagetObject, Action<T> eh) where T : class
        {
            if (eh != null)
            {
                VerifyDelegate(eh, "eh");

                var del = (Delegate) eh;
                // Rejects methods declared in compiler-generated types, such as lambdas compiled
                // into closure classes, because they would capture state.
                if (del.Method.DeclaringType.GetCustomAttributes(typeof (System.Runtime.CompilerServices.CompilerGeneratedAttribute), false).Length > 0)
                {
                    var exc = new ArgumentException("Cannot create weak event to anonymous method with closure.");
                    throw exc;
                }
                // Dead entries are pruned only when the list is full, so they are cleared before
                // the list would grow.
                if (eventEntries.Count == eventEntries.Capacity)
                {
                    RemoveDeadEntries();
                }

                // With a null target the entry has no weak reference; it is never considered dead
                // and is invoked with null.
                var tr = tagetObject == null ? null : new WeakReference(tagetObject);
                eventEntries.Add(new EventEntry<T>(eh, tr));
            }
        }

        public void Remove<T>(Action<T> eh) where T : class
        {
            if (eh != null)
            {
                // Iterating backwards keeps RemoveAt from shifting entries that have not been
                // visited yet.
                for (var i = eventEntries.Count - 1; i >= 0; --i)
                {
                    var eventEntry = eventEntries[i];
                    if (eventEntry.TargetReference != null)
                    {
                        var target = eventEntry.TargetReference.Target;
                        if (target == null)
                        {
                            // Dead entries found along the way are dropped as well.
                            eventEntries.RemoveAt(i);
                            continue;
                        }

                        var eventEntry2 = eventEntry as EventEntry<T>;
                        if (eventEntry2 != null && eventEntry2.TargetMethod == eh)
                        {
                            eventEntries.RemoveAt(i);
                            // Only the last matching entry is removed; duplicates added earlier
                            // remain.
                            break;
                        }
                        continue;
                    }

                    var eventEntry3 = eventEntry as EventEntry<T>;
                    // Entries without a target match only a delegate with no target and the same
                    // method.
                    if (eh.Target == null && eventEntry3 != null && eventEntry3.TargetMethod == eh)
                    {
                        eventEntries.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void Raise()
        {
            var shouldClearDeadEntries = false;
            // Iterating a snapshot lets handlers call Add or Remove while the event is raised.
            foreach (var eventEntry in eventEntries.ToArray())
            {
                if (eventEntry.Raise())
                {
                    shouldClearDeadEntries = true;
                }
            }
            if (shouldClearDeadEntries)
            {
                RemoveDeadEntries();
            }
        }
        
        private void RemoveDeadEntries()
        {
            // Entries with no weak reference are kept, because they have no target that could die.
            eventEntries.RemoveAll(ee => ee.TargetReference != null && !ee.TargetReference.IsAlive);
        }

        private static void VerifyDelegate(Delegate d, string parameterName)
        {
            if (d == null) throw new ArgumentNullException(parameterName);
            if (!d.Method.IsStatic)
            {
                throw new ArgumentException("Delegates used for ActionWeakEvent must not capture any variables (must point to static methods)",
                    parameterName);
            }
        }
    }
}
