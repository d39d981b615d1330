// Stand-in for Prism 7.2's event aggregator (Prism.Events), written from the project's calls:
// GetEvent<T>(), Subscribe(method group), Publish and Unsubscribe(the same method group).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>One event instance per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                    _events[typeof(TEventType)] = existing = new TEventType();
                return (TEventType)existing;
            }
        }
    }

    public sealed class SubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        internal SubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }
    }

    /// <summary>
    /// Subscribers are held weakly (a subscriber that is collected stops receiving) and run on the
    /// publishing thread, inside Publish, in subscription order.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        private protected SubscriptionToken AddSubscription(Delegate action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var subscription = new Subscription(action);
            lock (_subscriptions)
                _subscriptions.Add(subscription);
            return new SubscriptionToken(() => { lock (_subscriptions) _subscriptions.Remove(subscription); });
        }

        private protected void RemoveSubscription(Delegate action)
        {
            lock (_subscriptions)
            {
                var subscription = _subscriptions.FirstOrDefault(s => s.Matches(action));
                if (subscription != null)
                    _subscriptions.Remove(subscription);
            }
        }

        private protected List<Delegate> GetHandlers()
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.IsAlive);
                return _subscriptions.Select(s => s.GetHandler()).Where(h => h != null).ToList();
            }
        }

        private sealed class Subscription
        {
            private readonly WeakReference _target;
            private readonly Delegate _staticHandler;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;

            public Subscription(Delegate action)
            {
                _method = action.Method;
                _delegateType = action.GetType();
                if (action.Target == null)
                    _staticHandler = action;
                else
                    _target = new WeakReference(action.Target);
            }

            public bool IsAlive => _staticHandler != null || _target.IsAlive;

            public bool Matches(Delegate action)
                => action != null && action.Method == _method && ReferenceEquals(action.Target, _target?.Target);

            public Delegate GetHandler()
            {
                if (_staticHandler != null)
                    return _staticHandler;
                var target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => AddSubscription(action);

        public void Unsubscribe(Action subscriber) => RemoveSubscription(subscriber);

        public void Publish()
        {
            foreach (Action handler in GetHandlers())
                handler();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// Prism also has Subscribe overloads taking a ThreadOption, keepSubscriberReferenceAlive
        /// and a filter. This stub has only this one, which, like Prism's default, holds the
        /// subscriber weakly and runs it on the publisher's thread.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action) => AddSubscription(action);

        /// <summary>
        /// Prism's EventBase also offers Unsubscribe(SubscriptionToken) and Contains; here the only
        /// ways to unsubscribe are the same delegate or disposing the token.
        /// </summary>
        public void Unsubscribe(Action<TPayload> subscriber) => RemoveSubscription(subscriber);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> handler in GetHandlers())
                handler(payload);
        }
    }
}
