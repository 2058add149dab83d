/*
 * A selectable filter state with a display name, an optional 16×16 icon and a tooltip. The State
 * getter reads the getState predicate when one is given and the stored flag otherwise. Setting
 * State through the property runs selectState on becoming true, and unSelectState (if given) on
 * becoming false, both with Parameter. SetStateWithOutUpdate and SetStateWithUpdate change the
 * flag without callbacks. Change notifications come from SetSelected, the Update methods and
 * SetStateWithUpdate, not from the State setter.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Elvedex.SYRELIN.Application.Helpers;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Elvedex.SYRELIN.Application.Interfaces;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class StateViewModel : BaseViewModel, IFilterState
    {
        private readonly Action<StateViewModel, object> _selectState;
        private readonly Action<StateViewModel, object> _unSelectState;
        private readonly Predicate<object> _getState;
        private bool _state;
        private string _toolTip;

        public StateViewModel(string displayName, Action<StateViewModel, object> selectState, bool startState = false, 
            string imagePath = null, string toolTip = null,
            Predicate<object> canExecute = null, Predicate<object> getState = null)
        {
            DisplayName = displayName;
            _selectState = selectState;
            _state = startState;
            ToolTip = toolTip;
            CanExecute = canExecute;
            _getState = getState;

            // The icon is loaded only when a path is given, and the path is treated as relative.
            // Without a path, Image and ImagePath stay null.
            if (imagePath != null)
            {
                ImagePath = imagePath;

                var image = new Image { Width = 16, Height = 16 };
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(imagePath, UriKind.Relative);
                bitmap.EndInit();
                image.Source = bitmap;

                Image = image;
            }
        }

        public StateViewModel(string displayName, Action<StateViewModel, object> selectState, Action<StateViewModel, object> unSelectState, bool startState = false,
            string imagePath = null, string tooltip = null, Predicate<object> canExecute = null, Predicate<object> getState = null) :
            this(displayName, selectState, startState, imagePath, tooltip, canExecute, getState)
        {
            _unSelectState = unSelectState;
        }

        public string DisplayName { get; private set; }

        public Predicate<object> CanExecute { get; set; }

        public object Parameter { get; set; }

        /// <summary>
        /// Enabled whenever no CanExecute predicate is set; otherwise the predicate is asked with a
        /// null argument.
        /// </summary>
        public bool IsEnabled => CanExecute == null || CanExecute.Invoke(null);

        public bool State
        {
            get
            {
                if (_getState != null)
                {
                    return _getState.Invoke(null);
                }

                return _state;
            }

            set
            {
                // The comparison goes through the getter. With a getState predicate, an unchanged
                // predicate result skips the callbacks even if the stored flag differs.
                if (State == value)
                {
                    return;
                }

                _state = value;

                // The direction of the change decides the callback: true calls selectState, and
                // false calls unSelectState when it was supplied.
                if (_state)
                {
                    _selectState(this, Parameter);
                }

                if (_unSelectState != null && !_state)
                {
                    _unSelectState(this, Parameter);
                }
            }
        }


        ///<summary>
        /// Установка состояния независимо от возможности изменений состояния источником в котором используется данное состояние.
        ///</summary>
        public void SetSelected()
        {
            if (State)
            {
                return;
            }

            // Goes through the State setter so selectState still runs, then raises the
            // notification that the setter does not.
            State = true;
            OnPropertyChanged("State");
        }

        public string ImagePath { get; protected set; }

        public Image Image { get; protected set; }

        public string ToolTip
        {
            get { return _toolTip; }

            protected set
            {
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }

        public void SetStateWithOutUpdate(bool newState)
        {
            // Changes only the stored flag, with no callbacks and no notification. When a getState
            // predicate is set, the getter still ignores this flag.
            _state = newState;
        }

        public void SetStateWithUpdate(bool newState)
        {
            // Notifies only when the stored flag actually changes, and still calls neither
            // selectState nor unSelectState.
            if (newState != _state)
            {
                _state = newState;
                OnPropertyChanged("State");
            }
        }

        public void UpdateEnablingState()
        {
            OnPropertyChanged("IsEnabled");
        }

        public void UpdateState()
        {
            OnPropertyChanged("State");
        }

        public void UpdateButtonProperties()
        {
            // The predicate results are not kept. The notifications below make bindings read
            // IsEnabled and State again, which invoke the predicates once more.
            _getState?.Invoke(null);
            CanExecute?.Invoke(null);
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged(nameof(State));
        }
    }
}
