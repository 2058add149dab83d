namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Диаграмма плана на гантте MelleRa (fxGantt), которую страница плана настраивает
    /// (шкалы времени) и передаёт модели представления.
    /// </summary>
    public partial class PlanGanttControl
    {
        public PlanGanttControl()
        {
            InitializeComponent();
        }
    }
}
