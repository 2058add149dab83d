using Elvedex.SYRELIN.Application.Settings;

namespace Elvedex.SYRELIN.Application
{
    /// <summary>
    /// Действующие глобальные настройки оформления задач (по умолчанию — значения по умолчанию
    /// TaskColorSettings), которые читают конвертеры сроков задач.
    /// </summary>
    public static class GlobalSettingsAccess
    {
        public static TaskColorSettings TaskColorSettings { get; set; } = new TaskColorSettings();
    }
}
