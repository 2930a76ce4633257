// Stand-in for Ninject.Extensions.MessageBroker (not served here): the attribute that marks a method as
// the handler of a named broker topic. The installer only marks its handlers; nothing in it publishes.
using System;

namespace Ninject.Extensions.MessageBroker
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SubscribeAttribute : Attribute
    {
        public SubscribeAttribute(string channel)
        {
            Channel = channel;
        }

        /// <summary>The topic whose messages the marked method receives.</summary>
        public string Channel { get; }
    }
}
