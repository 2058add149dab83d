/*
 * Builds the view model for the SYRELIN configurator's entry screen in Pilot. CreateAsync
 * constructs it and runs InitializeAsync, which gets the API facade, finds the role container,
 * decides whether the current user counts as an admin and creates a database migrator only for
 * admins. NeedMigrate combines that admin flag with the migrator's pending-update state and
 * decides whether MigrateCommand can run. The command confirms with the user, migrates behind a
 * progress window, rebuilds the migrator and then opens the roles screen through
 * LaunchConfiguratorAsync, which also runs directly when no migration is needed. Initialization
 * and migration errors are passed to ErrorHandler.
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
using Microsoft.Practices.ServiceLocation;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ProgressReporters;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.WpfTools.Commands;
using ResourceId = Elvedex.SYRELIN.Data.Models.ResourceId;

namespace Elvedex.SYRELIN.PilotIce.Configurator.ViewModel
{
    public class ConfiguratorViewModel : BaseViewModel
    {
        /// <summary>
        /// Private so that instances come only from CreateAsync, which finishes initialization. The
        /// _commandsFactory field initializer runs before this body, so the factory already exists
        /// here.
        /// </summary>
        private ConfiguratorViewModel()
        {
            // Whether the command can run is bound to NeedMigrate, so it is disabled for
            // non-admins and when the database is current.
            this.MigrateCommand = this._commandsFactory.CreateAsyncRelayCommand(new Func<Task>(this.OnExecuteMigrateCommandAsync), (Func<bool>) (() => this.NeedMigrate), this.GetType().FullName, "MigrateCommand", false);
        }

        public bool ConfiguratorInitialized { get; private set; }

        public bool IsCurrentUserAdmin { get; private set; }

        public bool NeedMigrate
        {
            get
            {
                // The admin check comes first so that _migrator, which stays null for non-admins,
                // is not read.
                return this.IsCurrentUserAdmin && this._migrator.NeedUpdate;
            }
        }

        public long CurrentDbVersion
        {
            get
            {
                PilotMigrator migrator = this._migrator;
                // Returns 0 when no migrator was created, for a non-admin user or after a failed
                // initialization.
                return migrator == null ? 0L : migrator.CurrentDatabaseVersion;
            }
        }

        public AsyncRelayCommand MigrateCommand { get; }

        public static async Task<ConfiguratorViewModel> CreateAsync()
        {
            ConfiguratorViewModel result = new ConfiguratorViewModel();
            await result.InitializeAsync();
            return result;
        }

        public async Task LaunchConfiguratorAsync()
        {
            // Pilot services must be ready before SYRELIN services start, and both must be ready
            // before the roles screen is built.
            await PilotIceServiceInitializer.InitPilotServicesTask;
            await PilotIceServiceInitializer.InitSyrelinServicesAsync();
            ResourcesRolesViewModel resourcesRolesViewModel = await ResourcesRolesViewModel.CreateAsync();
            await NavigationManager.Instanse.NavigateAsync(resourcesRolesViewModel, false);
        }

        private async Task InitializeAsync()
        {
            try
            {
                // The facade is fetched first because the role container lookup and the admin
                // check both use it, and the admin check also needs _roleContainerId.
                this._asconApi = ServiceLocator.Current.GetInstance<IAsconApiFacade>();
                this._roleContainerId = (await GetGlobalObjectsProcAsync()).RoleContainerId;
                this.IsCurrentUserAdmin = await this.IsCurrentUserAdminAsync();
                if (this.IsCurrentUserAdmin)
                {
                    this._migrator = await CreateMigratorAsync();
                }
                // Set only when every step succeeds, so it stays false after any exception caught
                // below.
                this.ConfiguratorInitialized = true;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        private async Task<bool> IsCurrentUserAdminAsync()
        {
            IPerson currentPerson = this._asconApi.GetCurrentPerson();
            // A Pilot administrator is accepted without reading the role objects.
            if (currentPerson.IsAdmin)
            {
                return true;
            }
            IDataObject roleContainer = await this._asconApi.SubscribeObjectAsync(this._roleContainerId, false);
            if (roleContainer.Children.Count == 0)
            {
                // With no role objects, the Pilot admin flag alone decides.
                return currentPerson.IsAdmin;
            }
            IEnumerable<IDataObject> roleObjects = await this._asconApi.SubscribeObjectsAsync(roleContainer.Children, true);
            // Takes the first role object whose Type attribute is 2, deserializes its Resources
            // attribute as a string array, treats a null result as empty and parses each entry
            // into a ResourceId. First throws if no role has Type 2, and InitializeAsync's catch
            // then reports it.
            IEnumerable<ResourceId> enumerable = ((IEnumerable<string>)(Deserialize<string[]>(roleObjects.First((IDataObject roleObject) => 
                roleObject.GetAttribute<long>("Type") == 2L).GetAttribute<string>("Resources")) ?? new string[0])).Select(new Func<string, ResourceId>(ResourceId.Deserialize));
            // The user counts as an admin when any listed resource id equals the person's Id.
            return enumerable.Any(new Func<ResourceId, bool>(resourceId => 
                resourceId.Value == currentPerson.Id));
        }

        private async Task<GlobalObjectsProc> GetGlobalObjectsProcAsync()
        {
            GlobalObjectsProc globalObjectsProc = new GlobalObjectsProc(this._asconApi);
            await globalObjectsProc.InitContainersAsync(false);
            return globalObjectsProc;
        }

        private static TModel Deserialize<TModel>(string xml) {
            // Returns default for null or empty input; for string[] that is null, which the caller
            // turns into an empty array.
            if (string.IsNullOrEmpty(xml))
                return default(TModel);

            var serializer = new XmlSerializer(typeof(TModel));

            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                try
                {
                    // Input the serializer does not accept, and input that makes it throw
                    // InvalidOperationException, are both logged with the raw XML and return
                    // default instead of failing.
                    if (!serializer.CanDeserialize(reader)) {
                        FileLogger.Log($"Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n{xml}");
                        return default(TModel);
                    }

                    return (TModel) serializer.Deserialize(reader);
                }
                catch (InvalidOperationException)
                {
                    FileLogger.Log($"Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n{xml}");
                    return default(TModel);
                }
            }
        }
        
        private async Task OnExecuteMigrateCommandAsync()
        {
            if (this.NeedMigrate)
            {
                // This checks only the Pilot admin flag, so a user treated as an admin through
                // roles can pass NeedMigrate but is still refused here.
                if (!this._asconApi.GetCurrentPerson().IsAdmin)
                {
                    MessageBox.Show(Resources.MustBePilotAdminForMigration, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                if (MessageBox.Show(Resources.UpdateDbConfirm, Resources.Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                SingleProgressReporter singleReporter = new SingleProgressReporter(Resources.UpdatingDb, false);
                singleReporter.SetOwner(GetActiveWindow());
                singleReporter.StartAsync((reporter, info) => this._migrator.MigrateToLatestAsync(info, 5, 95));
                // When migration reports errors, each one is reported and the configurator is not
                // opened.
                if (singleReporter.HasErrors)
                {
                    foreach (Exception error in singleReporter.Errors)
                    {
                        ErrorHandler.HandleError(error);
                    }
                    return;
                }
                // The migrator is rebuilt so that NeedUpdate reflects the migrated database, and
                // the NeedMigrate notification lets the view and the command refresh.
                this._migrator = await CreateMigratorAsync();
                OnPropertyChanged("NeedMigrate");
            }
            // Also reached when no migration is needed, so running the command then only opens the
            // configurator.
            await LaunchConfiguratorAsync();
        }

        private static async Task<PilotMigrator> CreateMigratorAsync()
        {
            IPluginDataVersionService migrationVersionRepository = ServiceLocator.Current.GetInstance<IPluginDataVersionService>();
            return await PilotMigrator.CreateAsync(migrationVersionRepository);
        }

        private PilotMigrator _migrator;

        private IAsconApiFacade _asconApi;

        private Guid _roleContainerId;

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [NotNull]
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
    }
}
