/*
 * Stores each handler as a weak reference to its target plus its method, so registering does not
 * keep the listener object alive. FireEvent rebuilds a delegate for each listener whose target
 * still exists and removes the collected ones. It then invokes the rebuilt delegates after the
 * lock is released, in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// An event that holds its listeners weakly, so a static source does not keep them alive.
    /// Listeners that have been collected are dropped when the event fires.
    /// </summary>
    public class WeakEvent<TEventArgs>
    {
        private class Listener
        {
            public WeakReference Target;
            public MethodInfo Method;
        }

        private readonly List<Listener> _Listeners = new List<Listener>();

        public void AddHandler(WeakEventHandler<TEventArgs> handler)
        {
            lock (_Listeners)
            {
                _Listeners.Add(new Listener
                {
                    Target = handler.Target == null ? null : new WeakReference(handler.Target),
                    Method = handler.Method
                });
            }
        }

        public void FireEvent(object sender, TEventArgs args)
        {
            var handlers = new List<WeakEventHandler<TEventArgs>>();
            lock (_Listeners)
            {
                // Walks backwards so RemoveAt does not shift entries still to be visited, and
                // Insert(0) then restores the order of registration.
                for (int i = _Listeners.Count - 1; i >= 0; i--)
                {
                    Listener listener = _Listeners[i];
                    // A null Target marks a static method, which is never dropped and is bound
                    // with a null target.
                    object target = listener.Target == null ? null : listener.Target.Target;
                    if (listener.Target != null && target == null)
                    {
                        _Listeners.RemoveAt(i);
                        continue;
                    }
                    handlers.Insert(0, (WeakEventHandler<TEventArgs>)Delegate.CreateDelegate(typeof(WeakEventHandler<TEventArgs>), target, listener.Method));
                }
            }
            foreach (var handler in handlers)
                handler(sender, args);
        }
    }
}
