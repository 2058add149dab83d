namespace Elvedex.SYRELIN.Data.Models.Layouts
{
    /// <summary>
    /// Представляет информацию о представлении
    /// </summary>
    public abstract class LayoutInfo
    {
        /// <summary>
        /// Применяет настройки
        /// </summary>
        public abstract void ApplyCurrent();
    }
}
