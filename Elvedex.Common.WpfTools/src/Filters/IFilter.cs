namespace Elvedex.Common.WpfTools.Filters
{
    /// <summary>
    /// Интерфейс для фильтрации данных.
    /// </summary>
    /// <typeparam name="T">Тип списка.</typeparam>
    public interface IFilter<in T>
    {
        /// <summary>
        /// Использовать фильтр.
        /// </summary>
        /// <param name="item">Класс фильтрации.</param>
        bool Filter(T item);
    }
}
