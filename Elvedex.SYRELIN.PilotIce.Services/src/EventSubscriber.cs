/*
 * Turns Pilot SDK aggregator messages into plain .NET events. After Subscribe registers the
 * instance with the event aggregator, tab-close, unload and load messages are raised again as
 * TabClose, Unloaded and PluginLoaded.
 */
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Common;
using System;
using System.Linq;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class EventSubscriber : IHandle<CloseTabEventArgs>, IHandle<UnloadedEventArgs>, IHandle<LoadedEventArgs>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Func<string[]> _getPluginName;

        public event EventHandler<EventArg<string>> TabClose;
        public event EventHandler<EventArgs> Unloaded;
        public event EventHandler<EventArgs> PluginLoaded;

        public EventSubscriber(Func<string[]> getPluginName, IEventAggregator eventAggregator)
        {
            // Adding to the still-null field just stores the given delegate. It is called on every
            // tab-close message, so the plugin names can change over time.
            _getPluginName += getPluginName;
            _eventAggregator = eventAggregator;
        }
        public void Subscribe()
        {
            _eventAggregator.Subscribe(this);
        }

        public void Handle(CloseTabEventArgs args)
        {
            var pluginNames = _getPluginName?.Invoke() ?? new string[0];
            // Only a tab whose title equals one of the plugin names, ignoring case, is forwarded.
            // A null callback gives no names, so nothing is raised.
            if (!pluginNames.Any(pluginName=> args.TabTitle.Equals(pluginName, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }

            TabClose?.Invoke(this, new EventArg<string>(args.TabTitle));
        }

        public void Handle(UnloadedEventArgs args)
        {
            Unloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Handle(LoadedEventArgs message)
        {
            PluginLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
