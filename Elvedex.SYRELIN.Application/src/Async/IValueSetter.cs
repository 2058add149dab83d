using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Application.Async
{
    /// <summary>
    /// Интерфейс для классов, обеспечивающих установку, получение и проверку указанного типа.
    /// </summary>
    public interface IValueSetter<T>
    {
        /// <summary>
        /// Метод позволяющий получить текущее значение свойства.
        /// </summary>
        /// <returns>Текущее значение свойства.</returns>
        T GetOldvalue();

        /// <summary>
        /// Метод позволяющий установить значение на свойство.
        /// </summary>
        /// <param name="value">Значение свойства.</param>
        void SetValue(T value);

        /// <summary>
        /// Метод позволяющий вызвать события изменения свойства.
        /// </summary>
        void NotifyValueChanged();

        /// <summary>
        /// Метод позволяющий установить значение на свойство.
        /// </summary>
        /// <param name="value">Значение свойства.</param>
        void SetValueAndNotify(T value);
    }
}
