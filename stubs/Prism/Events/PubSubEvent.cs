// Stand-in for Prism (not served here): PubSubEvent<TPayload> of Prism.Events.
using System;

namespace Prism.Events
{
    /// <summary>
    /// An event carrying a payload of type <typeparamref name="TPayload"/>.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>Subscribes <paramref name="action"/>.</summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return InternalSubscribe(action);
        }

        /// <summary>Removes the subscription whose delegate equals <paramref name="subscriber"/>.</summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        /// <summary>Calls every subscriber with <paramref name="payload"/> on this thread.</summary>
        public virtual void Publish(TPayload payload)
        {
            InternalPublish(subscriber => ((Action<TPayload>)subscriber)(payload));
        }
    }
}
