// Stand-in for Prism.Events (Prism library): events with and without payload. As in Prism's
// default subscription, a subscriber is held by a weak reference to its target (static methods
// strongly), so subscribing does not keep it alive; it is called synchronously on the publishing
// thread, and dropped once its target has been collected.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        protected void Add(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_subscriptions) _subscriptions.Add(new Subscription(action));
        }

        protected void Remove(Delegate action)
        {
            // Drops every matching subscription, while Prism's Unsubscribe removes only the first
            // match, so a delegate subscribed twice goes away in one call here.
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Matches(action));
        }

        protected List<Delegate> Current()
        {
            var live = new List<Delegate>();
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s =>
                {
                    var action = s.Get();
                    if (action != null) live.Add(action);
                    return action == null;
                });
            }
            return live;
        }

        private sealed class Subscription
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;
            private readonly Delegate _static;

            public Subscription(Delegate action)
            {
                _method = action.Method;
                _delegateType = action.GetType();
                if (action.Target == null) _static = action;
                else _target = new WeakReference(action.Target);
            }

            public Delegate Get()
            {
                if (_static != null) return _static;
                var target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }

            public bool Matches(Delegate action) =>
                action.Method == _method && (_static != null ? action.Target == null : ReferenceEquals(action.Target, _target.Target));
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Prism's Subscribe returns a SubscriptionToken, but this one returns nothing.
        /// </summary>
        public void Subscribe(Action action) => Add(action);

        public void Unsubscribe(Action action) => Remove(action);

        public void Publish()
        {
            foreach (var action in Current()) ((Action)action)();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        public void Unsubscribe(Action<TPayload> action) => Remove(action);

        public void Publish(TPayload payload)
        {
            foreach (var action in Current()) ((Action<TPayload>)action)(payload);
        }
    }
}
