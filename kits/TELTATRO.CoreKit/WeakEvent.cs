/*
 * Add splits a multicast handler into one subscription per delegate, keeping either the method
 * with a weak reference to its target or, for a static method, the delegate itself. Remove drops
 * one matching subscription for each delegate it is given. Raise first builds delegates for the
 * live targets and prunes dead ones, then invokes them. Every access to the subscription list
 * happens under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// An event whose subscriptions do not keep the subscribers alive: a handler of an instance is held
    /// through a weak reference to that instance and dropped once the instance is collected.
    /// Handlers of static methods are held normally.
    /// </summary>
    public class WeakEvent<T> where T : Delegate
    {
        private sealed class Subscription
        {
            /// <summary>
            /// Set only for instance handlers; static ones use StaticHandler instead.
            /// </summary>
            public WeakReference Target;
            public MethodInfo Method;
            public Delegate StaticHandler;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private readonly object _lock = new object();

        public void Add(T handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (_lock)
            {
                foreach (Delegate single in handler.GetInvocationList())
                {
                    Subscription subscription = new Subscription { Method = single.Method };
                    // A null target marks a static method; holding that delegate strongly keeps no
                    // subscriber alive.
                    if (single.Target == null)
                    {
                        subscription.StaticHandler = single;
                    }
                    else
                    {
                        subscription.Target = new WeakReference(single.Target);
                    }
                    _subscriptions.Add(subscription);
                }
            }
        }

        public void Remove(T handler)
        {
            if (handler == null)
            {
                return;
            }
            lock (_lock)
            {
                foreach (Delegate single in handler.GetInvocationList())
                {
                    // like a multicast delegate: the last matching subscription goes
                    for (int i = _subscriptions.Count - 1; i >= 0; i--)
                    {
                        Subscription subscription = _subscriptions[i];
                        // Static subscriptions have no weak reference, so target is null here and
                        // matches a static handler's null Target.
                        object target = subscription.Target?.Target;
                        if (subscription.Method == single.Method && ReferenceEquals(target, single.Target))
                        {
                            _subscriptions.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls every live handler with (sender, e) in the order they were added; drops handlers whose
        /// subscriber has been collected.
        /// </summary>
        public void Raise(object sender, EventArgs e)
        {
            List<Delegate> handlers = new List<Delegate>();
            lock (_lock)
            {
                for (int i = 0; i < _subscriptions.Count; i++)
                {
                    Subscription subscription = _subscriptions[i];
                    if (subscription.StaticHandler != null)
                    {
                        handlers.Add(subscription.StaticHandler);
                        continue;
                    }
                    // Not null: a subscription without StaticHandler always got a weak reference
                    // in Add.
                    object target = subscription.Target.Target;
                    if (target == null)
                    {
                        _subscriptions.RemoveAt(i);
                        // RemoveAt shifts the later items left, so stepping back keeps the next
                        // subscription from being skipped.
                        i--;
                        continue;
                    }
                    // The rebuilt delegate holds the target strongly until the local list is
                    // dropped, so it cannot be collected mid-raise.
                    handlers.Add(Delegate.CreateDelegate(typeof(T), target, subscription.Method));
                }
            }
            // Handlers run outside the lock on the copied list, so subscribing or unsubscribing
            // during a raise takes effect from the next raise.
            foreach (Delegate handler in handlers)
            {
                try
                {
                    // DynamicInvoke passes exactly these two arguments, so T must take a parameter
                    // list that accepts (object, EventArgs).
                    handler.DynamicInvoke(sender, e);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    // Rethrows the handler's own exception with its stack trace instead of the
                    // reflection wrapper; the handlers after it are not called.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
