/*
 * Multicast event storage that keeps each handler as a method plus a target. Ordinary targets are
 * held through WeakReference, so subscribing does not keep the subscriber alive. Add splits a
 * delegate into its single handlers, and Remove takes out one matching entry per handler. Call
 * copies the live handlers under the lock, then invokes them by reflection outside it, so handlers
 * may subscribe or unsubscribe while being called. Dead entries are pruned on Remove and Call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace alroVel
{
    /// <summary>
    /// Event whose handlers are held weakly: a subscriber that is no longer referenced elsewhere is
    /// dropped instead of being kept alive. Static handlers and closures are held strongly.
    /// </summary>
    public class dravivioWeakEvent<T> where T : class
    {
        /// <summary>
        /// Target and StrongTarget both null mark a static method; such entries, like strongly held
        /// ones, always count as alive.
        /// </summary>
        private class Handler
        {
            public WeakReference Target;
            public object StrongTarget;
            public MethodInfo Method;

            public object LiveTarget { get { return StrongTarget ?? Target?.Target; } }
            public bool IsAlive { get { return Target == null || Target.IsAlive; } }
        }

        private readonly List<Handler> handlers = new List<Handler>();

        /// <summary>
        /// Accepts a null event, so a field can be written ev += h before it is created.
        /// </summary>
        public static dravivioWeakEvent<T> operator +(dravivioWeakEvent<T> ev, T handler)
        {
            if (ev == null) ev = new dravivioWeakEvent<T>();
            ev.Add(handler);
            return ev;
        }

        public static dravivioWeakEvent<T> operator -(dravivioWeakEvent<T> ev, T handler)
        {
            if (ev != null) ev.Remove(handler);
            return ev;
        }

        public void Add(T handler)
        {
            Delegate d = handler as Delegate;
            if (d == null) return;
            lock (handlers)
            {
                foreach (Delegate single in d.GetInvocationList())
                {
                    object target = single.Target;
                    var h = new Handler { Method = single.Method };
                    if (target != null)
                    {
                        // A compiler-generated target (a closure) is referenced only by the
                        // delegate, so a weak reference would let it be collected at once and the
                        // handler would silently vanish.
                        if (target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                            h.StrongTarget = target;
                        else
                            h.Target = new WeakReference(target);
                    }
                    // Duplicates are kept: adding the same handler twice calls it twice and takes
                    // two removes.
                    handlers.Add(h);
                }
            }
        }

        public void Remove(T handler)
        {
            Delegate d = handler as Delegate;
            if (d == null) return;
            lock (handlers)
            {
                foreach (Delegate single in d.GetInvocationList())
                {
                    // Matches by method and by the same live target object; for a closure that
                    // object is the closure instance, so only the same delegate value removes it.
                    int i = handlers.FindIndex(h => h.Method == single.Method && h.IsAlive && ReferenceEquals(h.LiveTarget, single.Target));
                    if (i >= 0) handlers.RemoveAt(i);
                }
                handlers.RemoveAll(h => !h.IsAlive);
            }
        }

        public bool HasHandlers
        {
            get { lock (handlers) return handlers.Exists(h => h.IsAlive); }
        }

        /// <summary>
        /// Calls every live handler with the given arguments; handlers whose subscriber was
        /// collected are dropped.
        /// </summary>
        public void Call(object[] args)
        {
            List<KeyValuePair<object, MethodInfo>> calls = new List<KeyValuePair<object, MethodInfo>>();
            lock (handlers)
            {
                handlers.RemoveAll(h => !h.IsAlive);
                foreach (Handler h in handlers)
                {
                    object target = h.LiveTarget;
                    // The target can be collected between the prune above and this read; such an
                    // instance handler is skipped.
                    if (target == null && !h.Method.IsStatic) continue;
                    calls.Add(new KeyValuePair<object, MethodInfo>(target, h.Method));
                }
            }
            foreach (var c in calls)
            {
                try
                {
                    // Handlers run in subscription order; one that throws stops the rest for this
                    // call.
                    c.Value.Invoke(c.Key, args);
                }
                catch (TargetInvocationException ex)
                {
                    // Rethrows the handler's own exception with its original stack instead of the
                    // reflection wrapper.
                    ExceptionDispatchInfoThrow(ex.InnerException ?? ex);
                }
            }
        }

        private static void ExceptionDispatchInfoThrow(Exception ex)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }
}
