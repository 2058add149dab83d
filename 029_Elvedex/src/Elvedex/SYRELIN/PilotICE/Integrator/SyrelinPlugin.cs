/*
 * Adds a "Elvedex Project Manager" button to the Pilot new-tab page and opens the project-manager
 * tab from it. MEF creates the class and injects the host services, which are passed on to the
 * main view. A click closes the active tab, then opens either the main view or, if a tab with that
 * title already exists, an error view. Tab-close and unload events dispose the main view and clear
 * it, so the next click builds a fresh one.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    [Export(typeof(INewTabPage))]
    public class SyrelinPlugin : INewTabPage
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly EventSubscriber _subscriber;

        /// <summary>
        /// Kept only so the close handler can dispose it; it is null until the first open and again
        /// after a close or unload.
        /// </summary>
        private PilotIceIntegrator.MainView _mainView;

        [ImportingConstructor]
        public SyrelinPlugin(IObjectsRepository repository, IObjectModifier modifier, ITabServiceProvider tabServiceProvider,
            IEventAggregator eventAggregator, IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager)
        {
            _repository = repository;
            _modifier = modifier;
            _tabServiceProvider = tabServiceProvider;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;

            _subscriber = new EventSubscriber(eventAggregator);
            // Tab close and host unload both go to the same cleanup handler.
            _subscriber.TabClose += PluginCloseHandler;
            _subscriber.Unloaded += PluginCloseHandler;
            _subscriber.Subscribe();
        }

        public void BuildNewTabPage(INewTabPageHost host)
        {
            // While the tab is already open, no button is added, so the new-tab page offers no way
            // to open a second instance.
            if (_tabServiceProvider.GetTabPageTitles().Contains("Elvedex Project Manager"))
                return;

            host.AddButton("Elvedex Project Manager", "SYRELIN", "Открыть вкладку с планированием работ",
                IconLoader.GetIcon("/Resources/plugin_icon.svg"));
        }

        public void OnButtonClick(string command)
        {
            if (command != "SYRELIN")
            {
                return;
            }

            var activeTabTitle = _tabServiceProvider.GetActiveTabPageTitle();
            // The active tab is closed before the title check, so the check sees only the tabs
            // that remain.
            _tabServiceProvider.CloseTabPage(activeTabTitle);

            if (_tabServiceProvider.GetTabPageTitles().Contains("Elvedex Project Manager"))
            {
                // A matching title means another instance is still open, so the new tab shows an
                // error view instead of a second main view.
                _tabServiceProvider.OpenTabPage("Elvedex Project Manager", new InstanceErrorView(), false);
            }
            else
            {
                var mainView = GetMainView();
                _tabServiceProvider.OpenTabPage("Elvedex Project Manager", mainView, false);
            }
        }

        public string GetHint()
        {
            return "Открыть вкладку с планированием работ";
        }

        private System.Windows.FrameworkElement GetMainView()
        {
            const string platformName = "PilotICE";
            // Sends this assembly's version and the platform name each time a new main view is
            // built.
            global::SYRELIN.UserDataSender.SendRequest(null, System.Reflection.Assembly.GetAssembly(typeof(SyrelinPlugin)).GetName().Version,
                platformName);
            _mainView = new PilotIceIntegrator.MainView(_repository, _modifier, _dialogService, _taskModifier,
                _licenseManager);
            return _mainView;
        }

        private void PluginCloseHandler(object sender, EventArgs args)
        {
            // The null-conditional call covers events that fire when no view was opened or it was
            // already disposed.
            _mainView?.Dispose();
            _mainView = null;
        }
    }
}
