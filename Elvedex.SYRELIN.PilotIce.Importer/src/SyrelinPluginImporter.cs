/*
 * Hosts a SYRELIN plan importer as a tab page in the Pilot client, found through MEF as an
 * INewTabPage. The constructor stores the host's services and subscribes to plugin events. When
 * the plugin loads, it installs dispatcher error handling, sets dialog and culture settings and
 * starts Pilot service initialization in the static PilotIceServiceInitializer. A later button
 * click awaits that shared initialization task, starts the SYRELIN services and opens MainView in
 * place of the active tab. On unload it waits for any pending initialization and then unregisters
 * the services.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotIce.Common;
using Elvedex.SYRELIN.PilotIce.Common.Views;
using Elvedex.SYRELIN.PilotIce.Services;
using System.Reflection;
using Ru.SYRELIN.Localization;
using System.Threading;

namespace Elvedex.SYRELIN.PilotIce.Importer
{
    /// <summary>
    /// MEF builds this class through the ImportingConstructor and offers it to the host as a
    /// provider of new-tab-page buttons.
    /// </summary>
    [Export(typeof(INewTabPage))]
    // ReSharper disable once InconsistentNaming
    public class SyrelinPluginImporter : INewTabPage
    {
        /// <summary>
        /// These host services are kept only so that PluginLoadedHandler can pass them to
        /// InitPilotServicesAsync.
        /// </summary>
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;
        private readonly EventSubscriber _subscriber;
        private bool _inFinilizing = false;
        /// <summary>
        /// Holds the open importer view; it is set by OnButtonClick and cleared when the tab closes
        /// or the plugin unloads.
        /// </summary>
        private MainView _mainView;

        #region construct

        /// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="repository">Репозиторий</param>
		/// <param name="modifier">Модификатор объектов</param>
        /// <param name="tabServiceProvider">Провайдер сервисов вкладки</param>
        /// <param name="eventAggregator">Агрегатор событий</param>
        /// <param name="dialogService">Сервис диалоговых окон</param>
        /// <param name="taskModifier">Изменялка задач</param>
        /// <param name="licenseManager">Менеджер лицензирования</param>
        /// <param name="searchService"> сервис поиска</param>
        /// <param name="fileProvider">Провайдер файлов</param>
		[ImportingConstructor]
        public SyrelinPluginImporter(IObjectsRepository repository, IObjectModifier modifier, ITabServiceProvider tabServiceProvider, IEventAggregator eventAggregator, IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager, ISearchService searchService, IFileProvider fileProvider)
        {
            _repository = repository;
            _modifier = modifier;
            _tabServiceProvider = tabServiceProvider;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _searchService = searchService;
            _fileProvider = fileProvider;

            // подписываемся на события плагина
            _subscriber = new EventSubscriber(() => new[] { GetPluginName() }, eventAggregator);
            _subscriber.PluginLoaded += PluginLoadedHandler;
            _subscriber.TabClose += TabCloseHandler;
            _subscriber.Unloaded += PluginCloseHandler;
            _subscriber.Subscribe();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Возвращает название плагина
        /// </summary>
        /// <returns>Название плагина</returns>
        private string GetPluginName()
        {
            return Constants.PluginName;
        }

        /// <summary>
		/// Вызывается при создании новой вкладки
		/// </summary>
		/// <param name="host">Узел</param>
		public void BuildNewTabPage(INewTabPageHost host)
		{
            // No button is added while a tab with the plugin's title is open, so the start page
            // offers only one way in.
            if (_tabServiceProvider.GetTabPageTitles().Contains(Constants.PluginName))
                return;

		    string name = Constants.PluginName;
		    host.AddButton(name, Constants.PluginCommand, Constants.PluginHint, IconLoader.GetIcon("/Resources/plugin_icon.svg"));
		}

        /// <summary>
        /// Вызывается при нажатии кнопки на вкладке
        /// </summary>
        /// <param name="command">Команда</param>
        public async void OnButtonClick(string command)
        {
            try
            {
                // The host routes clicks on every new-tab-page button here, so other commands are
                // ignored.
                if (command != Constants.PluginCommand)
                    return;

                // The active tab is the new-tab page whose button was pressed; it is closed so the
                // importer can open in its place.
                string title = _tabServiceProvider.GetActiveTabPageTitle();
                _tabServiceProvider.CloseTabPage(title);

                // A second importer tab is never created: if one is already open, an
                // InstanceErrorView is shown instead.
                if(_tabServiceProvider.GetTabPageTitles().Contains(Constants.PluginName))
                {
                    _tabServiceProvider.OpenTabPage(Constants.PluginName, new InstanceErrorView(Constants.PluginName), false);
                    return;
                }

                // Await resumes on the captured SynchronizationContext; installing a dispatcher
                // context here makes the code after the awaits, including creating MainView and
                // OpenTabPage, run back on this dispatcher thread.
                if (SynchronizationContext.Current == null)
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());

                // дождемся полной инициализации
                await PilotIceServiceInitializer.InitPilotServicesTask;
                // SYRELIN services depend on the Pilot services, so they are started only after the
                // load-time initialization task completes.
                await PilotIceServiceInitializer.InitSyrelinServicesAsync();

                // The view is created only after both initialization steps finish, so it can rely
                // on the services they start.
                var view = new MainView() {};
                _mainView = view;

                // создадим и откроем вкладку
                _tabServiceProvider.OpenTabPage(Constants.PluginName, view, false);
            }
            catch (Exception exception)
            {
                // As an async void method, any escaping exception would reach the synchronization
                // context unobserved, so every failure goes to ErrorHandler.
                ErrorHandler.HandleError(exception);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Обработчик события - Загружен плагин
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="args">Аргументы</param>
        private async void PluginLoadedHandler(object sender, EventArgs args)
        {
            try
            {
                // Unhandled exceptions raised on this thread's dispatcher are sent to
                // Dispatcher_UnhandledException.
                Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;
                Dialog.Company = Company.Elvedex;
                // Product information is read from the file of the executing plugin assembly.
                Dialog.Product = Product.LoadAssemblyInfo(Assembly.GetExecutingAssembly().Location);
                
                // The culture is set before initialization starts.
                ConfigHelper.SetCultureInThread();

                // инициализируем сервисы
                await PilotIceServiceInitializer.InitPilotServicesAsync(_repository, _modifier, _dialogService, _taskModifier,
                    _licenseManager, _tabServiceProvider, _searchService, _fileProvider, true);

                // отписываемся
                _subscriber.PluginLoaded -= PluginLoadedHandler;
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
        }

        /// <summary>
        /// Обработчик события ошибки было перехвачено исключение.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="args">Аргументы</param>
        private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            ErrorHandler.HandleError(args.Exception);
            // Marking the exception handled stops WPF from passing it on, which would otherwise
            // end the host application.
            args.Handled = true;
        }

        /// <summary>
        /// Обработчик события - закрыта вкладка плагина
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="args">Аргументы</param>
        private void TabCloseHandler(object sender, EventArgs args)
        {
            // The view reference is dropped so a closed tab's view is not kept alive by the
            // plugin.
            _mainView = null;
        }

        /// <summary>
        /// Обработчик события - выгружен плагин
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="args">Аргументы</param>
        private async void PluginCloseHandler(object sender, EventArgs args)
        {
            _inFinilizing = true;

            try
            {
                // Reuses the tab-close handler to drop the view reference.
                TabCloseHandler(sender, args);
                // дождемся завершения инициализации если она ещё выполняется
                if (PilotIceServiceInitializer.InitPilotServicesTask != null)
                    await PilotIceServiceInitializer.InitPilotServicesTask;
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
            finally
            {
                // Unregistration runs in finally, so services are released even when the pending
                // initialization task has faulted.
                PilotIceServiceInitializer.UnregisterServices();
            }
        }
        #endregion
    }
}
