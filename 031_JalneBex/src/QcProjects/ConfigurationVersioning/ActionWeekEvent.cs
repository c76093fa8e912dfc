/*
 * Keeps a list of handler registrations that hold their target object only through a weak
 * reference, so registering a handler does not keep the target alive. Add wraps each static
 * handler with a weak reference to its target. Raise calls every handler whose target still exists
 * and passes that target in, and Remove deletes one matching registration. Entries whose target
 * has been collected are pruned lazily: when the list is full before an add, after a raise that
 * found one, and while Remove scans.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Implements a weak event invoking technique for event handlers which take one argument.
    /// </summary>
    internal class ActionWeekEvent
    {

        #region interface IEventEntry ------------------------------
        /// <summary>
        /// Lets entries of different type arguments share one list; Raise reports whether the
        /// entry's target has been collected.
        /// </summary>
        private interface IEventEntry
        {
            bool Raise();
            WeakReference TargetReference { get; }
        }
        #endregion

        #region class EventEntry<T> ------------------------------
        private class EventEntry<T> : IEventEntry
            where T : class
        {

            public Action<T> TargetMethod { get; private set; }
            public WeakReference TargetReference { get; private set; }

            public EventEntry(Action<T> targetMethod, WeakReference targetReference)
            {
                this.TargetMethod = targetMethod;
                this.TargetReference = targetReference;
            }


            /// <summary>
            /// Raises the event
            /// </summary>
            /// <returns>True if underlying object has been destroyed</returns>
            public bool Raise()
            {
                bool needsCleanup = false;
                if (TargetReference != null)
                {
                    // The strong local keeps the target alive for the duration of the handler
                    // call; a null here means the target was collected.
                    var Target = (T)TargetReference.Target;
                    if (Target == null)
                    {
                        needsCleanup = true;
                    }
                    else
                    {
                        this.TargetMethod(Target);
                    }
                }
                else
                {
                    // An entry registered with a null target has no weak reference and is always
                    // invoked, with null as its argument.
                    this.TargetMethod(null);
                }
                return needsCleanup;
            }
        }
        #endregion

        #region Add/Remove -------------------------------
        public void Add<T>(T tagetObject, Action<T> eh)
            where T : class
        {
            if (eh != null)
            {
                // Throws for a null or non-static handler, so the handler itself holds no strong
                // reference to any instance.
                VerifyDelegate(eh, "eh"); // check for lambda functions
                Delegate d = eh;
                // Also rejects handlers declared in a compiler-generated type.
                if (d.Method.DeclaringType.GetCustomAttributes(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false).Length > 0)
                {
                    throw new ArgumentException("Cannot create weak event to anonymous method with closure.");
                }
                // Pruning only when the list is full lets dead entries be reclaimed before the
                // list would grow; for example, at capacity 4 with one collected target, the dead
                // entry is removed and the new one fits without growing.
                if (eventEntries.Count == eventEntries.Capacity)
                {
                    RemoveDeadEntries();
                }
                WeakReference weakRef = tagetObject != null ? new WeakReference(tagetObject) : null;
                eventEntries.Add(new EventEntry<T>(eh, weakRef));
            }
        }

        public void Remove<T>(Action<T> eh)
           where T : class
        {
            if (eh != null)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited; dead entries
                // met on the way are dropped too.
                for (int i = eventEntries.Count - 1; i >= 0; i--)
                {
                    IEventEntry currentEntry = eventEntries[i];
                    if (currentEntry.TargetReference != null)
                    {
                        var target = currentEntry.TargetReference.Target;
                        if (target == null)
                        {
                            eventEntries.RemoveAt(i);
                        }
                        else
                        {
                            var w = currentEntry as EventEntry<T>;
                            // Delegate equality compares method and target, and only entries of
                            // the same type argument pass the cast; the break removes just one
                            // registration, the last added matching one among duplicates.
                            if (w != null && w.TargetMethod == eh)
                            {
                                eventEntries.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    else
                    {
                        var w = currentEntry as EventEntry<T>;
                        if (eh.Target == null && w != null && w.TargetMethod == eh)
                        {
                            eventEntries.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Raise -------------------------------
        public void Raise()
        {
            // Handlers run on a snapshot, so a handler that adds or removes entries does not
            // disturb this loop.
            IEventEntry[] currentEvents = eventEntries.ToArray();
            bool needsCleanup = false;
            foreach (var entry in currentEvents)
            {
                if (entry.Raise())
                {
                    needsCleanup = true;
                }
            }
            if (needsCleanup)
            {
                RemoveDeadEntries();
            }
        }
        #endregion

        /// <summary>
        /// Entries with a null weak reference are never treated as dead.
        /// </summary>
        private static Predicate<IEventEntry> isDead = ee => ee.TargetReference != null && !ee.TargetReference.IsAlive; // cache oject as its accessed often

        private void RemoveDeadEntries()
        {
            eventEntries.RemoveAll(isDead);
        }

        private static void VerifyDelegate(Delegate d, string parameterName)
        {
            if (d == null)
            {
                throw new ArgumentNullException(parameterName);
            }
            if (d.Method.IsStatic == false)
            {
                throw new ArgumentException("Delegates used for ActionWeakEvent must not capture any variables (must point to static methods)", parameterName);
            }
        }


        private readonly List<IEventEntry> eventEntries = new List<IEventEntry>();
    }
}
