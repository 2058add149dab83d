// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System.Collections.Generic;

namespace Ascon.Pilot.SDK.Menu
{
    /// <summary>
    /// A plug-in that adds items to a menu of the client, shown for the context <typeparamref name="TContext"/>.
    /// </summary>
    public interface IMenu<TContext>
    {
        void Build(IMenuBuilder builder, TContext context);

        void OnMenuItemClick(string name, TContext context);
    }

    /// <summary>
    /// A menu, or the sub-menu of one item, while plug-ins build it.
    /// </summary>
    public interface IMenuBuilder
    {
        /// <summary>
        /// The names of the items in the menu, in order.
        /// </summary>
        IEnumerable<string> ItemNames { get; }

        int Count { get; }

        /// <summary>
        /// Inserts an item at <paramref name="index"/> (or at the end when it is past the end).
        /// </summary>
        IMenuItemBuilder AddItem(string name, int index);

        /// <summary>
        /// The sub-menu of the item named <paramref name="name"/>.
        /// </summary>
        IMenuBuilder GetItem(string name);
    }

    public interface IMenuItemBuilder
    {
        IMenuItemBuilder WithHeader(string header);
    }
}
