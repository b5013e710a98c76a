// Stand-in for Prism (not served here): EventBase and SubscriptionToken of Prism.Events.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Identifies one subscription to an event.
    /// </summary>
    public sealed class SubscriptionToken
    {
    }

    /// <summary>
    /// Base of the events handed out by <see cref="IEventAggregator"/>: keeps the subscribers
    /// (strong references) and calls them synchronously on the publisher's thread. Thread-safe.
    /// </summary>
    public abstract class EventBase
    {
        private readonly object _gate = new object();
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>Adds a subscriber and returns its token.</summary>
        protected SubscriptionToken InternalSubscribe(Delegate subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }

            var subscription = new Subscription(subscriber);
            lock (_gate)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        /// <summary>Removes the first subscription whose delegate equals <paramref name="subscriber"/>.</summary>
        protected void InternalUnsubscribe(Delegate subscriber)
        {
            Remove(s => Equals(s.Subscriber, subscriber));
        }

        /// <summary>Removes the subscription with the given token.</summary>
        public virtual void Unsubscribe(SubscriptionToken token)
        {
            Remove(s => ReferenceEquals(s.Token, token));
        }

        /// <summary>
        /// Calls <paramref name="invoke"/> for each subscriber, over a snapshot taken now; a subscriber
        /// removed meanwhile is skipped, one added meanwhile waits for the next publish.
        /// </summary>
        protected void InternalPublish(Action<Delegate> invoke)
        {
            Subscription[] snapshot;
            lock (_gate)
            {
                snapshot = _subscriptions.ToArray();
            }

            foreach (var subscription in snapshot)
            {
                if (subscription.IsActive)
                {
                    invoke(subscription.Subscriber);
                }
            }
        }

        private void Remove(Predicate<Subscription> match)
        {
            lock (_gate)
            {
                int index = _subscriptions.FindIndex(match);
                if (index >= 0)
                {
                    _subscriptions[index].IsActive = false;
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        private sealed class Subscription
        {
            public Subscription(Delegate subscriber)
            {
                Subscriber = subscriber;
            }

            public Delegate Subscriber { get; }

            public SubscriptionToken Token { get; } = new SubscriptionToken();

            public volatile bool IsActive = true;
        }
    }
}
