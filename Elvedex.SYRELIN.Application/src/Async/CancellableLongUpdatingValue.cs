using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Application.Async
{
    /// <summary>
    /// Значение, смена которого запускает долгое действие. Новая смена отменяет ещё идущее
    /// действие; само действие решает, когда показать новое значение (через IValueSetter) и
    /// возвращает старое при отмене.
    /// </summary>
    public class CancellableLongUpdatingValue<T> : INotifyPropertyChanged, IValueSetter<T>
    {
        private readonly CancellableTask<T> _updateTask;
        private T _value;
        private T _oldValue;

        /// <param name="updateAction">Действие: новое значение, установщик значения, токен отмены.</param>
        public CancellableLongUpdatingValue([NotNull] Func<T, IValueSetter<T>, CancellationToken, Task> updateAction)
        {
            _updateTask = new CancellableTask<T>((newValue, token) =>
            {
                // The value seen before this run is what GetOldvalue returns to the action.
                _oldValue = _value;
                return updateAction(newValue, this, token);
            });
            UpdateValueTask = Task.CompletedTask;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Текущее значение. Запись запускает действие так же, как UpdateValueAsync.
        /// </summary>
        public T Value
        {
            get => _value;
            set => UpdateValueAsync(value);
        }

        /// <summary>
        /// Последняя запущенная смена значения.
        /// </summary>
        public Task UpdateValueTask { get; private set; }

        /// <summary>
        /// Отменяет идущее действие и запускает его для нового значения.
        /// </summary>
        public Task UpdateValueAsync(T value)
        {
            UpdateValueTask = RunAsync(value);
            return UpdateValueTask;
        }

        public T GetOldvalue()
        {
            return _oldValue;
        }

        /// <summary>
        /// Устанавливает значение без действия и без оповещения.
        /// </summary>
        public void SetValue(T value)
        {
            _value = value;
        }

        public void NotifyValueChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        public void SetValueAndNotify(T value)
        {
            SetValue(value);
            NotifyValueChanged();
        }

        private async Task RunAsync(T value)
        {
            try
            {
                await _updateTask.ExecuteAsync(value);
            }
            catch (OperationCanceledException)
            {
                // A run cancelled by a newer value ends quietly; the newer run carries on.
            }
        }
    }
}
