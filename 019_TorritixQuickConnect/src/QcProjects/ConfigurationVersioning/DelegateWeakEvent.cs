using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    /// <summary> Represents an event, in which only a weak references are kept to attached delegates. 
    /// Only intened for local event usage in cases where event objects are long lived and shared by many.
    /// 
    /// One is especiall cautious about adding an instance method as delegate to such an event - the instance
    /// is only referenced weakly, so the delegate is no longer called once the instance is collected. However,
    /// adding static methods are ok.
    /// 
    /// When the event is raised, it is executed completely on the calling thread and with no guarantee in regards to 
    /// order.
    /// </summary>
    public sealed class DelegateWeakEvent<T> where T : EventArgs
    {
        private readonly List<EventEntry> eventEntries = new List<EventEntry>();

        /// <summary> Add a delegate to the event </summary>
        public void Add(EventHandler<T> eh)
        {
            if (eh != null)
            {
                var del = (Delegate)eh;
                // When the list is about to grow, dead entries are purged first so collected
                // targets do not keep the list growing.
                if (eventEntries.Count == eventEntries.Capacity) RemoveDeadEntries();
                var method = del.Method;
                var target = del.Target;
                // Static methods have no target and get a null reference; such entries are never
                // treated as dead.
                var targetReference = target != null ? new WeakReference(target) : null;
                eventEntries.Add(new EventEntry(GetForwarderUsingReflection(method), method, targetReference));
            }
        }

        /// <summary> Remove a delegate from the event </summary>
        public void Remove(EventHandler<T> eh)
        {
            if (eh != null)
            {
                var targetObject = eh.Target;
                var targetMethod = eh.Method;
                // Goes backward so RemoveAt does not shift entries not yet visited; dead entries
                // met on the way are dropped too.
                for (var i = eventEntries.Count - 1; i >= 0; i--)
                {
                    var eventEntry = eventEntries[i];
                    var targetReference = eventEntry.TargetReference;
                    if (targetReference != null)
                    {
                        var entryTarget = targetReference.Target;
                        if (entryTarget == null)
                        {
                            eventEntries.RemoveAt(i);
                        }
                        else if (entryTarget == targetObject && eventEntry.TargetMethod == targetMethod)
                        {
                            eventEntries.RemoveAt(i);
                            // Removes only one matching entry, so a handler added twice must be
                            // removed twice.
                            break;
                        }
                    }
                    else
                    {
                        if (targetObject == null && eventEntry.TargetMethod == targetMethod)
                        {
                            eventEntries.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary> Raise the event for all live delegates </summary>
        public void Raise(object sender, T e)
        {
            var oneOrMoreEntriesAreStale = false;
            // Iterates over a copy, so handlers may add or remove entries while the event is
            // raised.
            var eventEntriesArray = eventEntries.ToArray();
            for (var i = 0; i < eventEntriesArray.Length; i++)
            {
                var eventEntry = eventEntriesArray[i];
                var targetReference = eventEntry.TargetReference;
                if (targetReference != null)
                {
                    var target = targetReference.Target;
                    if (target != null)
                    {
                        eventEntry.Forwarder(target, sender, e);
                        continue;
                    }
                    // A target collected since it was added is skipped and marked for cleanup
                    // after the loop.
                    oneOrMoreEntriesAreStale = true;
                }
                else
                {
                    eventEntry.Forwarder(null, sender, e);
                }
            }
            if (oneOrMoreEntriesAreStale) RemoveDeadEntries();
        }

        private void RemoveDeadEntries()
        {
            eventEntries.RemoveAll(ee => ee.TargetReference != null && !ee.TargetReference.IsAlive);
        }

        private static ForwarderDelegate GetForwarderUsingReflection(MethodInfo method)
        {
            // A compiler-generated closure class would only be held weakly and could be collected
            // at once, so such handlers are rejected.
            if (method.DeclaringType.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length != 0)
                throw new ArgumentException("Cannot create weak event to anonymous method with closure.");

            if (method.IsStatic) // Open static delegate
            {
                var action = (Action<object, T>)Delegate.CreateDelegate(typeof(Action<object, T>), method);
                return (target, sender, args) => action(sender, args);
            }
            // Closed instance delegate
            var reflectionHelperMethodInfo = typeof(DelegateWeakEvent<T>).GetMethod("ReflectionMethodHelper",
                                                                 BindingFlags.NonPublic | BindingFlags.Static);
            var reflectionHelperMethod = reflectionHelperMethodInfo.MakeGenericMethod(method.DeclaringType);
            var result = reflectionHelperMethod.Invoke(null, new object[] { method });
            return (ForwarderDelegate)result;
        }

        private static ForwarderDelegate ReflectionMethodHelper<TTarget>(MethodInfo method)
        {
            var action = (Action<TTarget, object, T>)Delegate.CreateDelegate(typeof(Action<TTarget, object, T>), method);
            var result = new ForwarderDelegate(
                (target, sender, args) => action((TTarget)target, sender, args));
            return result;
        }

        //This method performs the same task as GetForwarderUsingReflection, but it will use the Reflection.Emit namespace to precompile.
        private static ForwarderDelegate GetForwarderUsingEmit(MethodInfo method)
        {
            if (method.DeclaringType.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length != 0)
                throw new ArgumentException("Cannot create weak event to anonymous method with closure.");
            var methodParameters = method.GetParameters();
            var forwarder = new DynamicMethod("ForwarderProvider", null, forwarderParameters, method.DeclaringType);
            var il = forwarder.GetILGenerator();
            if (!method.IsStatic)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Castclass, method.DeclaringType);
            }
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Castclass, methodParameters[1].ParameterType);
            il.EmitCall(OpCodes.Call, method, null);
            il.Emit(OpCodes.Ret);
            var result = (ForwarderDelegate)forwarder.CreateDelegate(typeof(ForwarderDelegate));
            return result;
        }

        /// <summary>
        /// Matches ForwarderDelegate: target, sender, event arguments.
        /// </summary>
        private static readonly Type[] forwarderParameters = new[] { typeof(object), typeof(object), typeof(T) };

        private struct EventEntry
        {
            public readonly ForwarderDelegate Forwarder;
            public readonly MethodInfo TargetMethod;
            public readonly WeakReference TargetReference;

            public EventEntry(ForwarderDelegate forwarder, MethodInfo targetMethod, WeakReference targetReference)
            {
                Forwarder = forwarder;
                TargetMethod = targetMethod;
                TargetReference = targetReference;
            }
        }

        private delegate void ForwarderDelegate(Object target, Object sender, T e);
    }
}
