namespace Elvedex.SYRELIN.WpfTools
{
    /// <summary>
    /// Указывает, что объект поддерживает проверку и оповещение об изменениях.
    /// </summary>
    public interface IPropertyChanged
    {
        /// <summary>
        /// Выполняет запуск события при изменении свойства. Выполняет проверку значения.
        /// </summary>
        /// <param name="propertyName">Имя свойства.</param>
        void OnPropertyChanged(string propertyName);
    }
}
