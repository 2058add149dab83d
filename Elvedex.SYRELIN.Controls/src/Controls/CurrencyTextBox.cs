using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Elvedex.Common.Annotations;
using Elvedex.Common.WpfTools.Mvvm;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// Пользовательский элемент управления,позволяющий вводить и отображать деньги.
    /// </summary>
    public class CurrencyTextBox : TextBox
    {
        private CultureInfo _culture;

        private TextValidation _textValidation;

        //Для случая если пользователь нажал не ту кнопку и валидация закончилась не Ok, то при потери  фокуса есть необходимость вернуть старое значение
        private string _temporaryText;

        /// <summary>
        /// Класс модели отображения пользовательского элемента управления для денег 
        /// </summary>
        public class TextValidation : BaseViewModel, System.ComponentModel.IDataErrorInfo
        {
            private string _text;

            /// <summary>
            /// Cвойство Text 
            /// </summary>
            public string Text
            {
                get { return _text; }
                set
                {
                    _text = value;
                    OnPropertyChanged();
                }
            }

            public static bool TryParseWithInvariantCulture(string value, out Double result)
            {
                // Tries ru-RU first, the culture the box writes its amounts in (12,35), then the
                // current culture, en-US and the invariant culture, so the same text can succeed
                // under a later culture after failing an earlier one. With NumberStyles.Any, group
                // separators and currency symbols are accepted. Null or empty text fails every
                // attempt and returns false.
                if (!Double.TryParse(value, NumberStyles.Any, CultureInfo.GetCultureInfo("ru-RU"), out result) &&
                    !Double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out result) &&
                    !Double.TryParse(value, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out result) &&
                    !Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    return false;
                }
                return true;
            }

            public string this[string columnName]
            {
                get
                {
                    if (columnName == "Text")
                    {
                        double result;
                        // An empty string means the text is valid. Any non-empty message puts the
                        // binding into an error state through ValidatesOnDataErrors, and
                        // OnLostFocus reads the same indexer.
                        return TryParseWithInvariantCulture(Text, out result) ? string.Empty : global::Ru.SYRELIN.Localization.Properties.Resources.ErrorConvert;
                    }
                    return string.Empty;
                }
            }

            public string Error { get; }
        }

      

        /// <summary>
        /// Класс правил валидации текста
        /// </summary>
        private class TextValidationRule : ValidationRule, System.ComponentModel.INotifyPropertyChanged
        {
            private TextValidation _textValidation;

            public TextValidationRule(TextValidation textValidation)
            {
                _textValidation = textValidation;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                // Uses the same parse chain as the IDataErrorInfo indexer, so the rule and the
                // indexer always agree on which text is valid.
                var result = TextValidation.TryParseWithInvariantCulture((string)value,out double val);

                if (!result)
                {
                    return new ValidationResult(false, global::Ru.SYRELIN.Localization.Properties.Resources.ErrorConvert);
                }
                return ValidationResult.ValidResult;
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #region Стоимость для табеля (пример записи числа денег: 12,35)
        /// <summary>
        /// Свойство Value для установки и получения значения.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Передаем Value
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(CurrencyTextBox));

        #endregion

        #region Показывать формат денег

        /// <summary>
        /// Свойство ShowFormat для установки и получения значения.
        /// </summary>
        public bool ShowFormat
        {
            get { return (bool)GetValue(ShowFormatProperty); }
            set { SetValue(ShowFormatProperty, value); }
        }

        /// <summary>
        /// Передаем ShowFormat
        /// </summary>
        public static readonly DependencyProperty ShowFormatProperty =
            DependencyProperty.Register(nameof(ShowFormat), typeof(bool), typeof(CurrencyTextBox),
                new PropertyMetadata(true));

        #endregion

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public CurrencyTextBox()
        {
            // Starting at "0" gives the bound Text a value that parses before Value has been set.
            _textValidation = new TextValidation
            {
                Text = "0"
            };
            // With PropertyChanged as the trigger, every keystroke is validated rather than only
            // the final text.
            Binding binding = new Binding("Text")
            {
                Source = _textValidation,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                ValidatesOnDataErrors = true,
                ValidatesOnExceptions = true
            };
            binding.ValidationRules.Add(new TextValidationRule(_textValidation));
            SetBinding(TextProperty, binding);

            _culture = CultureInfo.GetCultureInfo("ru-RU");

            TextChanged += OnTextChanged;
            LostFocus += OnLostFocus;
            GotFocus += OnGotFocus;
            PreviewGotKeyboardFocus += OnPreviewGotFocus;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        /// <summary>
        /// Обработчик события потери фокуса
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs args)
        {
            // If the current text parses, the indexer returns empty and the text is replaced with
            // _temporaryText. If it does not parse, the handler returns here and the invalid text
            // stays in the box.
            if (!string.IsNullOrEmpty(_textValidation["Text"]))
            {
                return;
            }
            // _temporaryText is only set once a valid edit has happened, so before that it is
            // null.
            if (_textValidation.Text != _temporaryText)
                _textValidation.Text = _temporaryText;
        }
  
        /// <summary>
        /// Обработчик события, когда изменился текст
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs args)
        {
            // Mirrors the typed text into the validation model before parsing, so the error state
            // follows the raw input even when parsing then fails.
            _textValidation.Text = Text;
            args.Handled = true;

            double val = 0;

            // Unparsable input leaves both Value and _temporaryText at their last good values.
            if (!TextValidation.TryParseWithInvariantCulture(Text, out val))
                return;

            // Rounding is to two decimals, so 12.345 becomes 12.35 (note that double may round
            // some midpoints down) and is written as "12,35" in the formatted text.
            Value = Math.Round(val,2);
            // This prepares the display text for after focus is lost. With ShowFormat true, 1234.5
            // becomes "1 234,50" in ru-RU, which uses a non-breaking space as its group separator.
            // With ShowFormat false it becomes "1234.5".
            _temporaryText = ShowFormat ? Value.ToString("N2", _culture) : Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Обработчик загрузки формы
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            TextChanged -= OnTextChanged;
            TextChanged += OnTextChanged;
            LostFocus -= OnLostFocus;
            LostFocus += OnLostFocus;
            GotFocus -= OnGotFocus;
            GotFocus += OnGotFocus;
            PreviewGotKeyboardFocus -= OnPreviewGotFocus;
            PreviewGotKeyboardFocus += OnPreviewGotFocus;
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;

            // Rounding here means a Value set before loading is shown and stored with no more than
            // two decimals.
            Value = Math.Round(Value, 2);
            if (ShowFormat)
                _textValidation.Text = Value.ToString("N2",_culture);
            else
                _textValidation.Text = Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Обработчик события фокуса
        /// </summary>

        private void OnPreviewGotFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            // Both the preview keyboard-focus handler and the routed focus handler call OnFocus,
            // so the switch to plain digits runs whichever focus path fires. Running it twice
            // produces the same text.
            OnFocus();
        }

        /// <summary>
        /// Обработчик события фокуса
        /// </summary>
        private void OnGotFocus(object sender, RoutedEventArgs args)
        {
            OnFocus();
        }

        private void OnUnloaded(object sender, RoutedEventArgs args)
        {
            // This detaches every handler; Loaded is attached again afterwards, so if the control
            // is loaded again OnLoaded restores the other handlers.
            TextChanged -= OnTextChanged;
            LostFocus -= OnLostFocus;
            GotFocus -= OnGotFocus;
            PreviewGotKeyboardFocus -= OnPreviewGotFocus;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Обработчик события фокуса
        /// </summary>
        private void OnFocus()
        {
            double val = 0;

            // If the text does not parse, the formatted text is not swapped for plain digits.
            if (!TextValidation.TryParseWithInvariantCulture(_textValidation.Text, out val))
                return;

            // A zero Value keeps its current text unchanged on focus. Any non-zero Value is shown
            // as invariant digits, such as "1234.5", to make editing easier.
            if (Math.Abs(Value) > 0)
            {
                _textValidation.Text = Value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
