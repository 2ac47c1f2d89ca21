/*
 * Prism pub-sub event that delivers a payload of type T to subscribers.
 */
using BelveTra.BimCore.Models.BimElement;
using Prism.Events;

namespace BelveTra.BimCore.Events
{
    public class SelectionChangedEvent<T> : PubSubEvent<T>
    {
    }
}
