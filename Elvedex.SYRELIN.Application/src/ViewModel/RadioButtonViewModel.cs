using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Elvedex.SYRELIN.Application.Interfaces;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// ViewModel для RadioButton представления
    /// </summary>
    public class RadioButtonViewModel : BaseViewModel, IFilterState
    {
        /// <summary>
        /// Callback run whenever the state is set to true through the State setter.
        /// </summary>
        private readonly Action<RadioButtonViewModel> _selectState;
        /// <summary>
        /// When set, this predicate overrides the stored state for reading, so State may not
        /// reflect what was last assigned.
        /// </summary>
        private readonly Predicate<object> _getState;
        
        //Состояние фильтра
        private bool _state;

        /// <summary>
        /// Конструктор класса, предназначенного для управления состоянием фильтра
        /// </summary>
        /// <param name="displayName">Наименование отображаемое на экране</param>
        /// <param name="getState">Функция предоставляющее состояние фильтра</param>
        /// <param name="selectState">Действие, которое выполняется при выборе фильтра</param>
        /// <param name="tooltip">Выпадающая подсказка(tooltip)</param>
        /// <param name="startState">Начальное состояние фильтра</param>
        /// <param name="imagePath">Путь до изображения</param>
        public RadioButtonViewModel(
            string displayName,
            string groupName,
            Action<RadioButtonViewModel> selectState,
            string tooltip,
            bool startState = false,
            string imagePath = null,
            Predicate<object> canExecute = null,
            Predicate<object> getState = null)
        {
            DisplayName = displayName;
            GroupName = groupName;
            ToolTip = tooltip;
            _selectState = selectState;
            _state = startState;
            CanExecute = canExecute;
            _getState = getState;
            if (imagePath != null)
            {
                ImagePath = imagePath;

                // The icon is fixed at 16 by 16 and the path is read as relative.
                Image image = new Image {Width = 16, Height = 16};

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(imagePath, UriKind.Relative);
                bitmapImage.EndInit();

                image.Source = bitmapImage;
                Image = image;
            }
        }
        
        /// <summary>
        /// Имя отображаемое на экране
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Наименование группы, которой принадлежат состояния
        /// </summary>
        public string GroupName { get; private set; }

        /// <summary>
        /// Делегат, который определяет можно ли выполнить команду
        /// </summary>
        public Predicate<object> CanExecute { get; set; }

        /// <summary>
        /// Параметр, который надо передать в команду
        /// </summary>
        public object Parameter { get; set; }

        /// <summary>
        /// Можно ли не активный радио
        /// </summary>
        public bool IsEnabled => CanExecute == null || CanExecute(null);

        /// <summary>
        /// Состояние фильтра
        /// </summary>
        public bool State
        {
            get
            {
                if (_getState != null) return _getState(null);
                return _state;
            }
            // Only a change to true calls the selection callback and raises notification; a change
            // to false stores the value quietly, as radio buttons in a group are cleared by
            // another one being chosen.
            set
            {
                if (_state == value) return;

                _state = value;

                if (_state)
                {
                    _selectState(this);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Путь до изображения если есть. Если нет то null
        /// </summary>
        public string ImagePath { get; protected set; }

        public Image Image { get; protected set; }

        public string ToolTip { get; protected set; }
        

        /// <summary>
        /// Changes the stored state without the callback or notification, so the view is not
        /// updated.
        /// </summary>
        public void SetStateWithOutUpdate(bool newState)
        {
            _state = newState;
        }

        /// <summary>
        /// Notifies the view but never calls the selection callback.
        /// </summary>
        public void SetStateWithUpdate(bool newState)
        {
            if (newState == _state) return;

            _state = newState;
            OnPropertyChanged(nameof(State));
        }

        /// <summary>
        /// Обновляет состояние доступности радиобаттона
        /// </summary>
        public void UpdateEnablingState()
        {
            OnPropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// Used to refresh the view when the state comes from the getState predicate.
        /// </summary>
        public void UpdateState()
        {
            OnPropertyChanged(nameof(State));
        }
    }
}
