// Stand-in for the Pilot-ICE client (a host program): a menu that plug-ins build.
using System;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK.Menu;

namespace PilotHost
{
    /// <summary>
    /// A menu, or the sub-menu of an item.
    /// </summary>
    public class MenuBuilder : IMenuBuilder
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public IReadOnlyList<MenuItem> Items => _items;

        public IEnumerable<string> ItemNames => _items.Select(i => i.Name).ToList();

        public int Count => _items.Count;

        public IMenuItemBuilder AddItem(string name, int index)
        {
            var item = new MenuItem(name);
            _items.Insert(Math.Max(0, Math.Min(index, _items.Count)), item);
            return item;
        }

        /// <summary>
        /// The sub-menu of the item, or null when there is no item of that name.
        /// </summary>
        public IMenuBuilder GetItem(string name)
        {
            return _items.FirstOrDefault(i => i.Name == name)?.SubMenu;
        }
    }

    public class MenuItem : IMenuItemBuilder
    {
        internal MenuItem(string name)
        {
            Name = name;
            SubMenu = new MenuBuilder();
        }

        /// <summary>
        /// What the plug-in's OnMenuItemClick receives.
        /// </summary>
        public string Name { get; }

        public string Header { get; private set; }

        public MenuBuilder SubMenu { get; }

        public IMenuItemBuilder WithHeader(string header)
        {
            Header = header;
            return this;
        }
    }
}
