// Stand-in for Prism's EventAggregator (Prism is not served here): only the members the plugin calls.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Hands out one event instance per event type, so publishers and subscribers of a type meet.
    /// </summary>
    public class EventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEvent), out EventBase e))
                {
                    e = new TEvent();
                    events.Add(typeof(TEvent), e);
                }
                return (TEvent)e;
            }
        }
    }
}
