using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Предоставление сервисов работы с файлами сохранения
    /// </summary>
    public interface IPlanFileService
    {
        /// <summary>
        /// Получает план, записанный в текстовом формате
        /// </summary>
        /// <param name="path">Полный путь к файлу сохранения  \\серверный_доступ\\..\\нужный_файл </param>
        SerializablePlan GetPlanFromFile(string path);

        /// <summary>
        /// Сохраняет локальный текстовый файл
        /// </summary>
        /// <param name="path">Полный путь к файлу сохранения  \\серверный_доступ\\..\\нужный_файл </param>
        /// <param name="plan">План для сохранения</param>
        bool SavePlanToFile(string path, SerializablePlan plan);

        /// <summary>
        /// Получить информацию о плане из XML
        /// </summary>
        /// <param name="planData">Данные плана</param>
        PlanInfo GetPlanInfoFromXml(string planData);
    }
}
