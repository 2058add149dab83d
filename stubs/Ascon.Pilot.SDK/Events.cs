// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Sends the client's messages to the subscribers that handle their type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Subscribes <paramref name="subscriber"/> to every message type T for which it implements IHandle&lt;T&gt;.
        /// </summary>
        void Subscribe(object subscriber);
    }

    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    /// <summary>
    /// Sent when a tab page is closed.
    /// </summary>
    public class CloseTabEventArgs : EventArgs
    {
        public CloseTabEventArgs(string tabTitle)
        {
            TabTitle = tabTitle;
        }

        public string TabTitle { get; }
    }

    /// <summary>
    /// Sent when the client has loaded the plug-ins.
    /// </summary>
    public class LoadedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Sent when the client unloads the plug-ins.
    /// </summary>
    public class UnloadedEventArgs : EventArgs
    {
    }
}
