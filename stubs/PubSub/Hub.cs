// Stand-in for the PubSub package that NuGet doesn't serve here: an in-process message hub.
// Only the members the project calls (Hub.Default, Subscribe, Publish, Unsubscribe).
using System;
using System.Collections.Generic;
using System.Linq;

namespace PubSub
{
    public class Hub
    {
        private class Handler
        {
            public object Subscriber;
            public Type MessageType;
            public Action<object> Action;
        }

        private readonly List<Handler> handlers = new List<Handler>();

        public static Hub Default { get; } = new Hub();

        /// <summary>Subscribes with no owner; Unsubscribe&lt;T&gt;() removes these.</summary>
        public void Subscribe<T>(Action<T> handler)
        {
            Subscribe(this, handler);
        }

        public void Subscribe<T>(object subscriber, Action<T> handler)
        {
            lock (handlers)
            {
                handlers.Add(new Handler { Subscriber = subscriber, MessageType = typeof(T), Action = o => handler((T)o) });
            }
        }

        /// <summary>Delivers data to every handler subscribed to T or to a type T derives from.</summary>
        public void Publish<T>(T data)
        {
            List<Handler> targets;
            lock (handlers)
            {
                targets = handlers.Where(h => h.MessageType.IsAssignableFrom(typeof(T))).ToList();
            }
            foreach (var h in targets)
            {
                h.Action(data);
            }
        }

        /// <summary>Removes the handlers for T that were subscribed with no owner.</summary>
        public void Unsubscribe<T>()
        {
            lock (handlers)
            {
                handlers.RemoveAll(h => h.Subscriber == this && h.MessageType == typeof(T));
            }
        }
    }
}
