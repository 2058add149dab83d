namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Страница, которая может закрыться вместе с родительским Окном
    /// </summary>
    public interface IClosablePage
    {
        /// <summary>
        /// Обработчик, вызываемый когда окно родителя закрывается
        /// </summary>
        void OnParentWindowClosing();
    }
}
