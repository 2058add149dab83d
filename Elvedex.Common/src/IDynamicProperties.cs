namespace Elvedex.Common
{
    /// <summary>
    /// Динамические свойства
    /// </summary>
    public interface IDynamicProperties
    {
        /// <summary>
        /// Добавить динамические свойства
        /// </summary>
        void AddProperties();

        /// <summary>
        /// Инициализация всех свойств
        /// </summary>
        void Initialize();

        /// <summary>
        /// Удалить динамические свойства
        /// </summary>
        void RemoveProperties();
    }
}
