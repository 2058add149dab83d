namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Интерфейс, представляющий левую панель.
    /// </summary>
    public interface ILeftPanelControl
    {
        /// <summary>
        /// Задать модель данных.
        /// </summary>
        /// <value>Модель данных панели.</value>
        object Model { set; }
    }
}
