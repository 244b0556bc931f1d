// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism); not the real one.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Holds one instance of each event type, made on first request.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }

                return (TEventType)existing;
            }
        }
    }

    public sealed class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        private readonly List<KeyValuePair<SubscriptionToken, Delegate>> _subscriptions = new List<KeyValuePair<SubscriptionToken, Delegate>>();

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            var token = new SubscriptionToken();
            lock (_subscriptions)
            {
                _subscriptions.Add(new KeyValuePair<SubscriptionToken, Delegate>(token, action));
            }

            return token;
        }

        /// <summary>
        /// A copy of the subscribers, in subscription order.
        /// </summary>
        protected Delegate[] GetSubscribers()
        {
            lock (_subscriptions)
            {
                return _subscriptions.ConvertAll(s => s.Value).ToArray();
            }
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Key == token);
            }
        }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        /// <summary>
        /// This stub keeps a strong reference to the delegate until Unsubscribe is called, so the
        /// subscriber stays alive. Prism's Subscribe(action) holds the delegate weakly by default
        /// and drops the subscription once its target is garbage collected.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            return InternalSubscribe(action);
        }

        /// <summary>
        /// Calls every subscriber on the publishing thread.
        /// </summary>
        public void Publish(TPayload payload)
        {
            foreach (var subscriber in GetSubscribers())
            {
                ((Action<TPayload>)subscriber)(payload);
            }
        }
    }
}
