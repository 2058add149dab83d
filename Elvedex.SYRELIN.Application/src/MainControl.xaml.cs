using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application
{
    /// <summary>
    /// Рамка страниц SYRELIN во вкладке хоста: начинается со списка планов, переходы между
    /// страницами ведёт NavigationManager. Model — модель показанной страницы; левая панель
    /// показывает её команды.
    /// </summary>
    public partial class MainControl : Frame, IDisposable
    {
        private readonly ILeftPanelControl _leftPanel;
        private readonly IServiceProvider _serviceProvider;

        private MainControl(ILeftPanelControl leftPanel, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            _leftPanel = leftPanel;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Модель показанной страницы (DataContext страницы).
        /// </summary>
        public object Model { get; private set; }

        public static async Task<MainControl> CreateAsync(PlanListViewModel planList, ILeftPanelControl leftPanel, IServiceProvider serviceProvider)
        {
            var mainControl = new MainControl(leftPanel, serviceProvider);
            await mainControl.InitializeAsync(planList);
            return mainControl;
        }

        private async Task InitializeAsync(PlanListViewModel planList)
        {
            // Менеджер навигации создаётся до первого перехода: список планов показывается через
            // него.
            var planListView = new PlansListView { DataContext = planList };
            NavigationManager.CreateLauncherNavigationManager(NavigationService, planListView, this, _serviceProvider);
            await NavigationManager.Instance.NavigatePlanListAsync();
        }

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            Model = e.Content is Page page ? page.DataContext : e.Content;
            if (_leftPanel != null)
            {
                _leftPanel.Model = Model;
            }
        }

        public void Dispose()
        {
            BindingOperations.ClearAllBindings(this);
            NavigationManager.Dispose(NavigationType.Launcher);
        }
    }
}
