/*
 * Wraps a handler in a WeakForwarder that holds it only through WeakDelegate and returns a
 * delegate of the same type bound to the forwarder's Invoke. An event source then keeps the
 * forwarder alive but not the handler's target. The two typed overloads adapt an Action<object>
 * unregister to the generic form.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;

namespace BelveTra.Revit.WPFStyles.EventsHandlers
{
    /// <summary>
    /// Weak event handlers: the returned handler calls the given one while its target lives, and
    /// once the target has been collected it calls unregister with itself, so the source drops it.
    /// </summary>
    public static class EventHandlerUtils
    {
        public static T MakeWeakSpecial<T>(T eventHandler, Action<T> unregister) where T : Delegate
        {
            var forwarder = new WeakForwarder<T>(eventHandler, unregister);
            // CreateDelegate binds Invoke(object, EventArgs) to this forwarder, which fits handler
            // types whose second parameter derives from EventArgs. The delegate is stored in
            // Handler so Invoke can pass that same instance to unregister, which the source needs
            // in order to remove it.
            forwarder.Handler = (T)Delegate.CreateDelegate(typeof(T), forwarder, typeof(WeakForwarder<T>).GetMethod(nameof(WeakForwarder<T>.Invoke)));
            return forwarder.Handler;
        }

        public static PropertyChangedEventHandler MakeWeakSpecial(PropertyChangedEventHandler eventHandler, Action<object> unregister)
        {
            return MakeWeakSpecial<PropertyChangedEventHandler>(eventHandler, h => unregister(h));
        }

        public static NotifyCollectionChangedEventHandler MakeWeakSpecial(NotifyCollectionChangedEventHandler eventHandler, Action<object> unregister)
        {
            return MakeWeakSpecial<NotifyCollectionChangedEventHandler>(eventHandler, h => unregister(h));
        }

        private sealed class WeakForwarder<T> where T : Delegate
        {
            private readonly WeakDelegate _handler;
            private Action<T> _unregister;

            public WeakForwarder(T eventHandler, Action<T> unregister)
            {
                _handler = new WeakDelegate(eventHandler, false);
                _unregister = unregister;
            }

            public T Handler { get; set; }

            public void Invoke(object sender, EventArgs e)
            {
                // TryInvoke returns false only once the target has been collected; unregister then
                // runs once and is cleared, so later raises skip it. An exception from the handler
                // still reaches the caller.
                if (!_handler.TryInvoke(new[] { sender, e }, out _))
                {
                    _unregister?.Invoke(Handler);
                    _unregister = null;
                }
            }
        }
    }
}
