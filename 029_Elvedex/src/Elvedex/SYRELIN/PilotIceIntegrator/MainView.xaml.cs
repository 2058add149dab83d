/*
 * User control that hosts the SYRELIN UI inside Pilot. On construction it makes sure shared
 * services are registered and processes the repository root's children. It then builds the plan
 * view model and panels and places them in the left and right content hosts. The licence check
 * starts right after that chain begins; a refused licence disables the main grid and shows the
 * error element. Dispose releases the licence, disposes the main control if it was created, and
 * raises the unload notification through the database service.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ascon.Pilot.SDK;
using SYRELIN.Interfaces;
using SYRELIN;
using SYRELIN.ViewModel;
using Elvedex.SYRELIN.PilotIce.Services;

namespace Elvedex.SYRELIN.PilotIceIntegrator
{
    /// <summary>
    /// Логика взаимодействия для MainView.xaml
    /// </summary>
    public partial class MainView : UserControl, IDisposable
    {
        /// <summary>
        /// Stays null until the processing callback runs, which is why Dispose uses a
        /// null-conditional call.
        /// </summary>
        private MainControl _syrelinMainControl;
        public MainView(IObjectsRepository objectRepository,
            IObjectModifier modifier,
            IPilotDialogService dialogService,
            ITaskModifier taskModifier,
            ILicenseManager licenseManager)
        {
            Helper.Log("MainView launch");
            InitializeComponent();
            {
                // Registration is static shared state. Whichever of MainView or
                // SyrelinPluginTaskJournalMenu is constructed first registers the services, and the
                // other reuses them.
                if (!PilotIceServiceInitializer.AsconServicesWasRegistred)
                    PilotIceServiceInitializer.RegisterAsconServices(objectRepository, modifier, dialogService,
                        taskModifier, licenseManager);
                IAsconApiFacade asconApi = PilotIceServiceInitializer.GetAsconApi();
                var fop = new FolderObjectsProc(asconApi);
                var gop = new GlobalObjectsProc(asconApi);
                IGlobalObjectProcessor[] procs = new[] { (IGlobalObjectProcessor)gop, (IGlobalObjectProcessor)fop };

                // Everything in this callback depends on the general services registered at its
                // start. The UI parts are created only after the root's children have been
                // processed.
                ProcessGlobalObjects(procs, () =>
                {
                    Helper.Log("ProcessGlobalObjects callback");
                    if (!PilotIceServiceInitializer.GeneralServicesWasRegistred)
                        PilotIceServiceInitializer.RegisterServices(gop, fop);


                    Helper.Log("PlanListViewModel");
                    PlanListViewModel planListViewModel = new PlanListViewModel();
                    Helper.Log("END PlanListViewModel");

                    Helper.Log("MainMenuControl + MainControl");
                    MainMenuControl leftPanel = new MainMenuControl();

                    // The menu panel is passed to the main control and also shown on its own in
                    // the left part.
                    _syrelinMainControl = new MainControl(planListViewModel, leftPanel);
                    Helper.Log("END MainMenuControl + MainControl");

                    rightPart.Content = _syrelinMainControl;
                    leftPart.Content = leftPanel;
                    Helper.Log("END ProcessGlobalObjects callback");
                });
            }
            // Called once the processing chain has been started, without waiting for its callback.
            // A denied licence may therefore disable the grid before or after the panels appear.
            CheckLicenseStatus();
            Helper.Log("END MainView launch");
        }

        public void Dispose()
        {
            // The licence is released first, then the main control is disposed if it exists, and
            // the unload notification goes out last.
            PilotIceServiceInitializer.GetAsconApi().ReleaseLicence();
            _syrelinMainControl?.Dispose();
            PilotIceServiceInitializer.GetDataBaseService().RaisePluginUnload();
        }

        private void CheckLicenseStatus()
        {
            PilotIceServiceInitializer.GetAsconApi()
                .ConsumeLicense(hasAccess =>
                {
                    // Only a denial changes the UI; a granted licence leaves the grid enabled.
                    if (!hasAccess)
                    {
                        MainGrid.IsEnabled = false;
                        error.Visibility = Visibility.Visible;
                    }
                });
        }

        /// <summary>
        /// Same subscription chain as in the task journal menu, with log lines added. The root
        /// comes first, then all its children in one subscription. Each child goes through every
        /// processor in order, then PostProcess is called with the root, and finally complete runs.
        /// </summary>
        private void ProcessGlobalObjects(IGlobalObjectProcessor[] procs, Action complete)
        {
            Helper.Log("ProcessGlobalObjects root subscribe");
            IAsconApiFacade asconApi = PilotIceServiceInitializer.GetAsconApi();
            asconApi.SubscribeObject(Ascon.Pilot.SDK.SystemObjectIds.RootObjectId, root =>
            {
                Helper.Log("ProcessGlobalObjects get root obj");
                // The children's ids are copied to an array before the second subscription is
                // made.
                Guid[] ids = root.Children.ToArray();
                asconApi.SubscribeObjects(ids, childObjs =>
                {
                    Helper.Log("ProcessGlobalObjects process root objs");
                    foreach (var obj in childObjs)
                    {
                        foreach(var proc in procs)
                        {
                            proc.Process(obj);
                        }
                    }
                    foreach (var proc in procs)
                    {
                        proc.PostProcess(root);
                    }
                    Helper.Log("END ProcessGlobalObjects process root objs");
                    complete();
                });
            });
        }
    }
}
