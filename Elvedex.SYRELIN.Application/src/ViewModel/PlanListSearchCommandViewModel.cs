/*
 * Holds a search line for the plan list. Each change of Text is passed, together with this
 * instance, to the callback given at construction. The clear command resets the text to empty
 * through the same path.
 */
using System;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    class PlanListSearchCommandViewModel : BaseViewModel, IFilterState, IDisposable
    {
        private readonly Action<PlanListSearchCommandViewModel, object> _selectState;
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private string _text;

        public PlanListSearchCommandViewModel(Action<PlanListSearchCommandViewModel, object> action, Predicate<object> canExecute = null)
        {
            _selectState = action;
            // CanExecute stays null when no predicate is given.
            CanExecute = canExecute;
            ClearSearchLineCommand = _commandsFactory.CreateRelayCommand(ClearSearchLine);
        }

        public string Text
        {
            get => _text;
            set
            {
                // Unchanged text returns early, so the callback does not run twice for the same
                // value.
                if (Text == value) return;

                _text = value;
                _selectState(this, _text);

                OnPropertyChanged(nameof(Text));
            }
        }

        #region Implementation of IFilterState

        public Predicate<object> CanExecute { get; set; }

        #endregion

        public RelayCommand ClearSearchLineCommand { get; set; }

        /// <summary>
        /// Raises Text's change without altering it, so bindings read the value again.
        /// </summary>
        public void UpdateEnablingState()
        {
            OnPropertyChanged(nameof(Text));
        }

        private void ClearSearchLine(object o)
        {
            Text = "";
        }

        #region Implementation of IDisposable
        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }

        #endregion
    }
}
