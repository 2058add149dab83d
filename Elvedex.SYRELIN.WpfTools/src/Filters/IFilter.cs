namespace Elvedex.SYRELIN.WpfTools.Filters
{
    /// <summary>
    /// Фильтр.
    /// </summary>
    /// <typeparam name="T">Тип объекта.</typeparam>
    public interface IFilter<in T>
    {
        /// <summary>
        /// Выполнить фильтрацию.
        /// </summary>
        /// <param name="item">Объект для фильтрации.</param>
        /// <returns>Флаг, что объект удовлетворяет условиям фильтра.</returns>
        bool Filter(T item);
    }
}
