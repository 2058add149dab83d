// Stand-in for the Pilot-ICE client (a host program): sends its messages to the plug-ins that subscribed.
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// The client publishes its messages (loaded, unloaded, tab closed) here.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> _subscribers = new List<object>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Contains(subscriber))
                {
                    _subscribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.Remove(subscriber);
            }
        }

        /// <summary>
        /// Sends the message to every subscriber that handles its type, in the order they subscribed.
        /// </summary>
        public void Publish<TMessage>(TMessage message)
        {
            List<IHandle<TMessage>> handlers;
            lock (_subscribers)
            {
                handlers = _subscribers.OfType<IHandle<TMessage>>().ToList();
            }

            handlers.ForEach(h => h.Handle(message));
        }
    }
}
