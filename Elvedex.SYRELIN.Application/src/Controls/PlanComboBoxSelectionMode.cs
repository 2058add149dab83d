namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Режим выбора планов в выпадающем списке
    /// </summary>
    public enum PlanComboBoxSelectionMode
    {
        /// <summary>
        /// Одиночный выбор
        /// </summary>
        Single = 0,

        /// <summary>
        /// Множественный выбор
        /// </summary>
        Multiple = 1
    }
}
