/*
 * Task context-menu extension, exported through MEF, that offers a task journal entry when exactly
 * one task is selected and opens an editing dialog for that task's journal. Its constructor does
 * the same shared service start-up as MainView: Ascon services are registered if needed, the
 * root's children are fed through global and folder processors, and then general services are
 * registered. The selected task is kept in a field between BuildContextMenu and OnMenuItemClick,
 * so a click acts on the task from the most recent single-task menu build.
 */
using Ascon.Pilot.SDK;
using SYRELIN;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using ServicesLocalization = Ru.SYRELIN.Localization;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    [Export(typeof(ITaskContextMenu))]
    public class SyrelinPluginTaskJournalMenu: ITaskContextMenu
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Set only when the menu is built for exactly one task. Otherwise it keeps its previous
        /// value, and it is null before any such build.
        /// </summary>
        private ITaskObject _taskToEdit;

        [ImportingConstructor]
        public SyrelinPluginTaskJournalMenu(IObjectsRepository repository, IObjectModifier modifier, ITabServiceProvider tabServiceProvider,
           IEventAggregator eventAggregator, IPilotDialogService dialogService, ITaskModifier taskModifier,
            ILicenseManager licenseManager)
        {
            _repository = repository;
            _modifier = modifier;
            _tabServiceProvider = tabServiceProvider;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;

            {
                // Skipped when MainView or an earlier instance has already registered. GetAsconApi
                // below depends on this registration having happened.
                if (!PilotIceServiceInitializer.AsconServicesWasRegistred)
                    PilotIceServiceInitializer.RegisterAsconServices(repository, modifier, dialogService,
                        taskModifier, licenseManager);
                IAsconApiFacade asconApi = PilotIceServiceInitializer.GetAsconApi();
                var fop = new FolderObjectsProc(asconApi);
                var gop = new GlobalObjectsProc(asconApi);
                // In this order the global processor sees each object before the folder processor
                // does.
                IGlobalObjectProcessor[] procs = new[] { (IGlobalObjectProcessor)gop, (IGlobalObjectProcessor)fop };

                // General services are registered only inside this callback, which runs after the
                // root's children have been processed.
                ProcessGlobalObjects(procs, () =>
                {
                    if (!PilotIceServiceInitializer.GeneralServicesWasRegistred)
                        PilotIceServiceInitializer.RegisterServices(gop, fop);
                });
            }
        }

        public void BuildContextMenu(IMenuHost menuHost, IEnumerable<ITaskObject> selection)
        {
            // Count walks the whole selection. With zero or several tasks, no item is added and
            // _taskToEdit keeps its old value.
            var count = selection.Count();
            if (count == 1)
            {
                menuHost.AddItem("SYRELINTaslJournal", ServicesLocalization.Properties.Resources.TaskJournal, null);
                _taskToEdit = selection.First();
            }
        }

        public void OnMenuItemClick(string itemName)
        {
            if (itemName == "SYRELINTaslJournal")
            {
                // Loads the journal by the task's Id as a string and handles the result in a
                // callback.
                var taskJournalService = PilotIceServiceInitializer.GetTaskJournalDataSource();
                var taskId = _taskToEdit.Id.ToString();
                taskJournalService.GetTaskJournal(taskId, (taskJournal) =>
                {
                    // A missing journal becomes an empty one, so the dialog always has an object
                    // to edit.
                    if (taskJournal == null)
                    {
                        taskJournal = new TaskJournal();
                    }
                    var itemsDialogObject = new TaskJournalDialog(new TaskJournalDialogViewModel(_taskToEdit.Title, taskJournal));
                    // Saves only when the dialog returns true. Any other result skips the save.
                    if (Helper.LaunchDialog(itemsDialogObject) == true)
                    {
                        taskJournalService.SaveTaskJournalToDataBase(taskId, taskJournal);
                    }
                });
            }
        }

        /// <summary>
        /// Subscribes to the root object, then to all of its children in one call. Each child
        /// passes through every processor in array order, then each processor's PostProcess
        /// receives the root, and complete runs last.
        /// </summary>
        private void ProcessGlobalObjects(IGlobalObjectProcessor[] procs, Action complete)
        {
            IAsconApiFacade asconApi = PilotIceServiceInitializer.GetAsconApi();
            asconApi.SubscribeObject(Ascon.Pilot.SDK.SystemObjectIds.RootObjectId, root =>
            {
                Guid[] ids = root.Children.ToArray();
                asconApi.SubscribeObjects(ids, childObjs =>
                {
                    foreach (var obj in childObjs)
                    {
                        foreach (var proc in procs)
                        {
                            proc.Process(obj);
                        }
                    }
                    foreach (var proc in procs)
                    {
                        proc.PostProcess(root);
                    }
                    complete();
                });
            });
        }
    }
}
