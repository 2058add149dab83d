using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models.CustomFields;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Custom field descriptions are global; their values are stored per plan, keyed by the string
    /// plan id.
    /// </summary>
    public interface ICustomFieldsService
    {
        /// <summary>
        /// Получить описания полей, доступных для создания плана (рабочие книги)
        /// </summary>
        Task<List<PlanCustomField>> GetCustomFieldDescriptions();

        /// <summary>
        /// Получить все значения пользовательских полей для определенного плана
        /// </summary>
        Task<List<BaseCustomField>> GetCustomFieldsForPlan(string planId);

        /// <summary>
        /// Сохранить список полей, которые пользователь может выбрать при создании плана (рабочей книги)
        /// </summary>
        Task SaveCustomFieldDescriptions(IEnumerable<PlanCustomField> customFieldDescriptions);

        /// <summary>
        /// Сохранить значения пользовательских полей для определенного плана
        /// </summary>
        /// <param name="planId">Идентификатор плана</param>
        /// <param name="customFields">Пользовательские поля</param>
        Task SaveCustomFieldsForPlan(string planId, IEnumerable<BaseCustomField> customFields);

        /// <summary>
        /// Сохранить значение пользовательского поля для определенного плана
        /// </summary>
        Task SaveCustomFieldValue(string planId, BaseCustomField customField);

        /// <summary>
        /// Удаляет все значения пользовательских полей для определенного плана
        /// </summary>
        Task DeleteCustomFieldsValues(string planId);
    }
}
