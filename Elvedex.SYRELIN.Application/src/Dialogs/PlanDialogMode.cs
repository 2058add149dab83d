namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Режим диалога создания плана
    /// </summary>
    public enum PlanDialogMode
    {
        /// <summary>
        /// Простой план
        /// </summary>
        Simple = 0,

        /// <summary>
        /// На основе плана
        /// </summary>
        PlanBase = 1,

        /// <summary>
        /// На основе шаблона
        /// </summary>
        TemplateBase = 2
    }
}
