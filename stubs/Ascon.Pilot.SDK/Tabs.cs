// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;
using System.Collections.Generic;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// The client's tab pages, found by their titles.
    /// </summary>
    public interface ITabServiceProvider
    {
        IEnumerable<string> GetTabPageTitles();

        string GetActiveTabPageTitle();

        /// <summary>
        /// Opens a tab page that shows the given view.
        /// </summary>
        void OpenTabPage(string title, object content, bool activate);

        void ActivateTabPage(string title);

        void CloseTabPage(string title);

        /// <summary>
        /// Shows an object in the client's objects view.
        /// </summary>
        void ShowElement(Guid objectId);
    }

    /// <summary>
    /// A plug-in that adds buttons to the client's new-tab page and answers their clicks.
    /// </summary>
    public interface INewTabPage
    {
        void BuildNewTabPage(INewTabPageHost host);

        void OnButtonClick(string name);
    }

    /// <summary>
    /// The new-tab page, as a plug-in sees it while building.
    /// </summary>
    public interface INewTabPageHost
    {
        /// <summary>
        /// Adds a button; <paramref name="name"/> is what OnButtonClick receives, <paramref name="icon"/> an SVG image.
        /// </summary>
        void AddButton(string title, string name, string toolTip, byte[] icon);
    }
}
