/*
 * Holds the configurator's startup state and its database migration command. CreateAsync builds an
 * instance and runs InitializeAsync, which resolves the API facade, reads the role container id,
 * decides whether the current user is an admin and, only for admins, creates a PilotMigrator. Any
 * failure is logged and leaves ConfiguratorInitialized false, and the view reads these flags once
 * in its constructor. MigrateCommand migrates after confirmation when needed, then initializes
 * services and navigates to the resources-and-roles page; if no migration is needed it goes
 * straight to navigation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Ascon.Pilot.SDK;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.Common.Annotations;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ProgressReporters;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.WpfTools.Commands;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace Elvedex.SYRELIN.PilotIce.Configurator.ViewModel
{
    public class ConfiguratorViewModel : BaseViewModel
    {
        private PilotMigrator _migrator;

        private IAsconApiFacade _asconApi;

        private readonly Microsoft.Extensions.DependencyInjection.IServiceCollection _serviceCollection;

        private Guid _roleContainerId;

        [NotNull]
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        public bool ConfiguratorInitialized { get; private set; }

        public bool IsCurrentUserAdmin { get; private set; }

        /// <summary>
        /// The short-circuit keeps _migrator from being read for non-admins, for whom it is never
        /// created.
        /// </summary>
        public bool NeedMigrate => IsCurrentUserAdmin && _migrator.NeedUpdate;

        /// <summary>
        /// Returns 0 when no migrator exists.
        /// </summary>
        public long CurrentDbVersion => _migrator?.CurrentDatabaseVersion ?? 0;

        public AsyncRelayCommand MigrateCommand { get; }

        private ConfiguratorViewModel(Microsoft.Extensions.DependencyInjection.IServiceCollection serviceCollection)
        {
            this._serviceCollection = serviceCollection;
            // The can-execute check re-evaluates NeedMigrate, so the command is disabled for
            // non-admins and once the database is current.
            this.MigrateCommand = this._commandsFactory.CreateAsyncRelayCommand(this.OnExecuteMigrateCommandAsync, () => this.NeedMigrate, this.GetType().FullName, "MigrateCommand", false);
        }

        /// <summary>
        /// The constructor is private, so instances only come from here. InitializeAsync swallows
        /// errors, which means the returned object may be uninitialized, and callers check
        /// ConfiguratorInitialized.
        /// </summary>
        public static async Task<ConfiguratorViewModel> CreateAsync(Microsoft.Extensions.DependencyInjection.IServiceCollection serviceCollection)
        {
            ConfiguratorViewModel configuratorViewModel = new ConfiguratorViewModel(serviceCollection);
            await configuratorViewModel.InitializeAsync();
            return configuratorViewModel;
        }

        public async Task LaunchConfiguratorAsync()
        {
            // Order matters: the collection is filled first, then handed to the navigation
            // manager, and its Services are then used to build the first page.
            await PilotIceServiceInitializer.InitSyrelinServicesAsync(this._serviceCollection);
            NavigationManager.ConfiguratorInstance.UpdateServices(this._serviceCollection);
            var viewModel = await ResourcesRolesViewModel.CreateAsync(NavigationManager.ConfiguratorInstance.Services);
            await NavigationManager.ConfiguratorInstance.NavigateAsync(viewModel, false);
        }

        private async Task InitializeAsync()
        {
            try
            {
                this._asconApi = this._serviceCollection.BuildServiceProvider().GetService<IAsconApiFacade>();
                // The role container id must be set before IsCurrentUserAdminAsync runs, because
                // that method subscribes to this container.
                this._roleContainerId = (await this.GetGlobalObjectsProcAsync()).RoleContainerId;
                this.IsCurrentUserAdmin = await this.IsCurrentUserAdminAsync();
                if (this.IsCurrentUserAdmin)
                {
                    this._migrator = await this.CreateMigratorAsync();
                }
                // Reached only when every step above succeeded. On an exception the flag stays
                // false, and the view shows neither the admin message nor the migration message.
                this.ConfiguratorInitialized = true;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        private async Task<bool> IsCurrentUserAdminAsync()
        {
            IPerson currentPerson = this._asconApi.GetCurrentPerson();
            // Server administrators pass without any role lookup.
            if (currentPerson.IsAdmin)
            {
                return true;
            }
            IDataObject dataObject = await this._asconApi.SubscribeObjectAsync(this._roleContainerId, false);
            // With no role objects the result is false, since IsAdmin has already been found
            // false.
            if (dataObject.Children.Count == 0)
            {
                return currentPerson.IsAdmin;
            }
            // Loads all role objects, takes the first whose Type attribute equals the admin role
            // type, and deserializes its Resources attribute as an XML string array. First throws
            // when no such role exists, and InitializeAsync catches it.
            string[] serializedResourceIds = ConfiguratorViewModel.Deserialize<string[]>((await this._asconApi.SubscribeObjectsAsync(dataObject.Children, true)).First((IDataObject roleObject) => roleObject.GetAttribute<long>("Type") == (long)RoleType.Admin).GetAttribute<string>("Resources"));
            // Each string becomes a ResourceId, and a null array from empty or unreadable XML
            // becomes an empty list. The user counts as admin only if some id's Value equals the
            // person's Id.
            IEnumerable<ResourceId> resourceIds = serializedResourceIds?.Select(ResourceId.Deserialize);
            resourceIds = resourceIds ?? new ResourceId[0];
            return resourceIds.Any((ResourceId resourceId) => resourceId.Value == currentPerson.Id);
        }

        private async Task<GlobalObjectsProc> GetGlobalObjectsProcAsync()
        {
            GlobalObjectsProc globalObjectsProc = new GlobalObjectsProc(this._asconApi);
            await globalObjectsProc.InitContainersAsync(false);
            return globalObjectsProc;
        }

        /// <summary>
        /// Returns default, which is null for string[], for null or empty input, for XML whose root
        /// the serializer rejects, and for malformed or mismatched content. The last two cases are
        /// logged together with the raw string.
        /// </summary>
        private static TModel Deserialize<TModel>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(TModel);
            }
            XmlSerializer serializer = new XmlSerializer(typeof(TModel));
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xml)))
            {
                try
                {
                    if (!serializer.CanDeserialize(xmlReader))
                    {
                        FileLogger.Log("Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n" + xml, null);
                        return default(TModel);
                    }
                    return (TModel)serializer.Deserialize(xmlReader);
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException)
                {
                    FileLogger.Log("Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n" + xml, null);
                    return default(TModel);
                }
            }
        }

        private async Task OnExecuteMigrateCommandAsync()
        {
            if (this.NeedMigrate)
            {
                // Re-checks the server admin flag, so users admitted only through the admin role
                // still cannot migrate.
                if (!this._asconApi.GetCurrentPerson().IsAdmin)
                {
                    MessageBox.Show(Resources.MustBePilotAdminForMigration, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (MessageBox.Show(Resources.UpdateDbConfirm, Resources.Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                SingleProgressReporter singleProgressReporter = new SingleProgressReporter(Resources.UpdatingDb, false);
                singleProgressReporter.SetOwner(GetActiveWindow());
                singleProgressReporter.StartAsync((IProgressReporter reporter, IReportInfo info) => this._migrator.MigrateToLatestAsync(info, 5, 95));
                // Each collected error is reported, and the command stops without relaunching the
                // configurator.
                if (singleProgressReporter.HasErrors)
                {
                    using (IEnumerator<Exception> enumerator = singleProgressReporter.Errors.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Exception ex = enumerator.Current;
                            ErrorHandler.HandleError(ex);
                        }
                    }
                    return;
                }
                // A new migrator is created so that NeedMigrate reflects the database after
                // migration. The change notification lets bindings on NeedMigrate refresh.
                this._migrator = await this.CreateMigratorAsync();
                base.OnPropertyChanged("NeedMigrate");
            }
            // Also reached directly when no migration is needed, so the same command opens the
            // configurator.
            await this.LaunchConfiguratorAsync();
        }

        private async Task<PilotMigrator> CreateMigratorAsync()
        {
            // The migrator gets the API and the version service from one newly built provider.
            IServiceProvider serviceProvider = this._serviceCollection.BuildServiceProvider();
            IPluginDataVersionService versionService = serviceProvider.GetService<IPluginDataVersionService>();
            return await PilotMigrator.CreateAsync(serviceProvider.GetAsconApi(), versionService);
        }

        /// <summary>
        /// Returns the active window attached to the calling thread, which becomes the owner of the
        /// progress window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();
    }
}
