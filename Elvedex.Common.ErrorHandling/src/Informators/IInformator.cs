namespace Elvedex.Common.ErrorHandling.Informators
{
    /// <summary>
    ///     Объект, способный сформировать описание состояния системы
    /// </summary>
    public interface IInformator
    {
        /// <summary>
        ///     Получить состояние системы
        /// </summary>
        /// <returns> Состояние системы </returns>
        string GetInfo();
    }
}
