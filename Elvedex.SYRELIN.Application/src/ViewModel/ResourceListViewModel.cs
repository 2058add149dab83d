/*
 * Shows a list of resources and a single back command, which passes "Root" to the navigation
 * callback given at construction. Dispose releases the commands made through the CommandsFactory.
 */
using Elvedex.SYRELIN.WpfTools.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel
    {
    public class ResourceListViewModel : IDisposable
        {
        readonly CommandsFactory _commandsFactory = new CommandsFactory();
        ReadOnlyCollection<CommandViewModel> _commandsBack;
        private Action<object> _onNavigate;


        public ResourceListViewModel(IEnumerable<Elvedex.SYRELIN.Data.Models.Resource> resourceses, Action<object> onNavigate)
            {
            // The input sequence is copied into a new observable collection, so later changes to
            // the source do not reach Resources.
            Resources = new ObservableCollection<Resource>(resourceses);
            _onNavigate = onNavigate;
            }
        public ReadOnlyCollection<CommandViewModel> CommandsBack
            {
            get
                {
                // Built on first read and then cached, so every caller gets the same one-command
                // list. The label comes from the localized WorkList resource and the icon from a
                // relative image path.
                if (_commandsBack == null)
                    {
                    var commands = new List<CommandViewModel>
                              {
                                  new CommandViewModel(
                                      _commandsFactory.CreateRelayCommand(param => ToProjects()),
                                      Ru.SYRELIN.Localization.Properties.Resources.WorkList,
                                      @"../Resources/preferences-contact-list.png")
                              };
                    _commandsBack = new ReadOnlyCollection<CommandViewModel>(commands);
                    }

                return _commandsBack;
                }
            }

        public ObservableCollection<Resource> Resources { get; private set; }

        private void ToProjects()
            {
            _onNavigate.Invoke("Root");
            }

        public void Dispose()
            {
            _commandsFactory.DisposeCommands();
            }
        }
    }
