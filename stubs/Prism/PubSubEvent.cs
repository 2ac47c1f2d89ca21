// Stand-in for Prism.Events (Prism library): events with and without payload. Subscribers are held
// strongly (Prism's default) and called synchronously on the publishing thread.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public abstract class EventBase
    {
        protected readonly List<Delegate> Subscriptions = new List<Delegate>();

        protected void Add(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (Subscriptions) Subscriptions.Add(action);
        }

        protected void Remove(Delegate action)
        {
            lock (Subscriptions) Subscriptions.Remove(action);
        }

        protected Delegate[] Current()
        {
            lock (Subscriptions) return Subscriptions.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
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
