// Stand-in for Prism (not served here): PubSubEvent and PubSubEvent<TPayload> of Prism.Events.
using System;

namespace Prism.Events
{
    /// <summary>
    /// An event without payload.
    /// </summary>
    public class PubSubEvent : EventBase
    {
        /// <summary>Subscribes <paramref name="action"/>.</summary>
        public SubscriptionToken Subscribe(Action action)
        {
            return InternalSubscribe(action);
        }

        /// <summary>Removes the subscription of <paramref name="subscriber"/>.</summary>
        public virtual void Unsubscribe(Action subscriber)
        {
            InternalUnsubscribe(subscriber);
        }

        /// <summary>Answers whether <paramref name="subscriber"/> is subscribed.</summary>
        public virtual bool Contains(Action subscriber)
        {
            return InternalContains(subscriber);
        }

        /// <summary>Calls every subscriber on this thread.</summary>
        public virtual void Publish()
        {
            InternalPublish(subscriber => ((Action)subscriber)());
        }
    }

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

        /// <summary>Answers whether <paramref name="subscriber"/> is subscribed.</summary>
        public virtual bool Contains(Action<TPayload> subscriber)
        {
            return InternalContains(subscriber);
        }

        /// <summary>Calls every subscriber with <paramref name="payload"/> on this thread.</summary>
        public virtual void Publish(TPayload payload)
        {
            InternalPublish(subscriber => ((Action<TPayload>)subscriber)(payload));
        }
    }
}
