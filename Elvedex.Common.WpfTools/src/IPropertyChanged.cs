namespace Elvedex.Common.WpfTools
{
    /// <summary>
    /// События внесения изменений в свойство.
    /// </summary>
    public interface IPropertyChanged
    {
        /// <summary>
        /// Событие внесения изменений в свойство.
        /// </summary>
        /// <param name="propertyName">Имя свойства.</param>
        void OnPropertyChanged(string propertyName);
    }
}
