using Elvedex.SYRELIN.Controls.Controls;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Выпадающий список планов с сохраняемой раскладкой колонок (как у выбора ресурсов).
    /// </summary>
    public class PlanComboBox : ExtendedComboBox
    {
    }
}
