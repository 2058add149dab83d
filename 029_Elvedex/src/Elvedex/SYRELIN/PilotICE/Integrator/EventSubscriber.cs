/*
 * Adapter that turns Pilot event-aggregator messages into plain .NET events. Close-tab messages
 * for one named tab raise TabClose, and unloaded messages raise Unloaded. Subscribe must be called
 * before any message reaches it.
 */
using System;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    internal class EventSubscriber : IHandle<CloseTabEventArgs>, IHandle<UnloadedEventArgs>
    {
        private readonly IEventAggregator _eventAggregator;

        public event EventHandler<EventArgs> TabClose;
        public event EventHandler<EventArgs> Unloaded;

        public EventSubscriber(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Subscribe()
        {
            _eventAggregator.Subscribe(this);
        }

        public void Handle(CloseTabEventArgs args)
        {
            // The comparison ignores case, so "ELVEDEX project manager" also matches. Closing any
            // other tab is ignored.
            if (args.TabTitle.Equals("Elvedex Project Manager", StringComparison.OrdinalIgnoreCase))
            {
                if (TabClose != null)
                    TabClose(this, EventArgs.Empty);
            }
        }

        public void Handle(UnloadedEventArgs args)
        {
            if (Unloaded != null)
                Unloaded(this, EventArgs.Empty);
        }
    }
}
