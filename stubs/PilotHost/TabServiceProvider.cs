// Stand-in for the Pilot-ICE client (a host program): its tab pages, kept as a list of titles and views.
using System;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// The client's tab pages. Closing a page sends <see cref="CloseTabEventArgs"/> through the event aggregator.
    /// </summary>
    public class TabServiceProvider : ITabServiceProvider
    {
        private readonly EventAggregator _eventAggregator;
        private readonly List<KeyValuePair<string, object>> _pages = new List<KeyValuePair<string, object>>();
        private string _activeTitle;

        public TabServiceProvider(EventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The object last shown in the objects view.
        /// </summary>
        public Guid? ShownElement { get; private set; }

        public IEnumerable<string> GetTabPageTitles()
        {
            lock (_pages)
            {
                return _pages.Select(p => p.Key).ToList();
            }
        }

        public string GetActiveTabPageTitle()
        {
            lock (_pages)
            {
                return _activeTitle;
            }
        }

        /// <summary>
        /// The view that the page of that title shows, or null.
        /// </summary>
        public object GetTabPageContent(string title)
        {
            lock (_pages)
            {
                return _pages.FirstOrDefault(p => p.Key == title).Value;
            }
        }

        /// <summary>
        /// Opens a page (a page of the same title is replaced). It becomes the active page when
        /// <paramref name="activate"/> is set or when no page is active.
        /// </summary>
        public void OpenTabPage(string title, object content, bool activate)
        {
            lock (_pages)
            {
                _pages.RemoveAll(p => p.Key == title);
                _pages.Add(new KeyValuePair<string, object>(title, content));
                if (activate || _activeTitle == null)
                {
                    _activeTitle = title;
                }
            }
        }

        public void ActivateTabPage(string title)
        {
            lock (_pages)
            {
                if (_pages.Any(p => p.Key == title))
                {
                    _activeTitle = title;
                }
            }
        }

        /// <summary>
        /// Closes the page; the last page opened becomes the active one if the closed page was.
        /// </summary>
        public void CloseTabPage(string title)
        {
            lock (_pages)
            {
                if (_pages.RemoveAll(p => p.Key == title) == 0)
                {
                    return;
                }

                if (_activeTitle == title)
                {
                    _activeTitle = _pages.Select(p => p.Key).LastOrDefault();
                }
            }

            _eventAggregator.Publish(new CloseTabEventArgs(title));
        }

        public void ShowElement(Guid objectId)
        {
            ShownElement = objectId;
        }
    }

    /// <summary>
    /// The new-tab page: the buttons that plug-ins add to it.
    /// </summary>
    public class NewTabPageHost : INewTabPageHost
    {
        private readonly List<NewTabPageButton> _buttons = new List<NewTabPageButton>();

        public IReadOnlyList<NewTabPageButton> Buttons => _buttons;

        public void AddButton(string title, string name, string toolTip, byte[] icon)
        {
            _buttons.Add(new NewTabPageButton(title, name, toolTip, icon));
        }
    }

    public class NewTabPageButton
    {
        internal NewTabPageButton(string title, string name, string toolTip, byte[] icon)
        {
            Title = title;
            Name = name;
            ToolTip = toolTip;
            Icon = icon;
        }

        public string Title { get; }

        /// <summary>
        /// What the plug-in's OnButtonClick receives.
        /// </summary>
        public string Name { get; }

        public string ToolTip { get; }

        public byte[] Icon { get; }
    }
}
