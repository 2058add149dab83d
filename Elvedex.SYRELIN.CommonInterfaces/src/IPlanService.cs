using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Сервис работы с планами
    /// </summary>
    public interface IPlanService
    {
        #region Obsolete methods
        /// <summary>
        /// These synchronous members are kept for old callers; each has an Async counterpart below.
        /// </summary>
        [Obsolete("Нужно использовать асинхронную версию")]
        void UpdatePlanState(Plan plan, Transaction transaction);
        [Obsolete("Нужно использовать асинхронную версию")]
        void UpdatePlanState(Plan plan);
        [Obsolete("Нужно использовать асинхронную версию")]
        bool SavePlan(Plan plan, Transaction transaction);
        [Obsolete("Нужно использовать асинхронную версию")]
        void CreatePlan(Plan plan);
        [Obsolete("Нужно использовать асинхронную версию")]
        void RestorePlanFromDeleted(Plan plan, Transaction transaction);
        #endregion

        #region Actual synchronous methods
        /// <summary>
        /// Взять план на редактирование
        /// </summary>
        /// <param name="plan">План</param>
        Transaction CheckPlanOut(Plan plan);

        /// <summary>
        /// Завершить транзакцию редактирования плана
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        void CheckPlanIn(Transaction transaction);
        #endregion

        #region Asynchronous methods
        /// <summary>
        /// Получить объекты, описывающие планы без их полного чтения
        /// </summary>
        /// <param name="folder">Папка</param>
        Task<List<PlanInfo>> GetPlansInfosAsync(PlanServiceFolder folder);

        /// <summary>
        /// Получить данные планов.
        /// При чтении планов не считываются ссылки на ресурсы. Лицензии и задачи грузятся в полном объёме
        /// </summary>
        /// <param name="fullLoad">При значении true лицензии и задачи грузятся в полном объеме</param>
        Task<Plan[]> GetPlansDataAsync(Id[] ids, bool fullLoad = true);

        /// <summary>
        /// Обновить состояние плана указанным для транзакции
        /// </summary>
        /// <param name="plan">план, чье состояние нужно обновить</param>
        /// <param name="transaction">Транзакция, под управлением которой происходит обновление</param>
        Task UpdatePlanStateAsync(Plan plan, Transaction transaction);

        /// <summary>
        /// Обновляет состояние плана в кэше сервера и в базе данных
        /// </summary>
        /// <param name="plan">План,State которого необходимо обновить</param>
        Task UpdatePlanStateAsync(Plan plan);

        /// <summary>
        /// Обновляет атрибуты плана (имя, автор, описание и т.д.)
        /// </summary>
        /// <param name="transaction">Транзакция, под управлением которой происходит обновление</param>
        /// <param name="plan">План, для которого необходимо обновить атрибуты</param>
        /// <param name="attributeInfos">Атрибуты плана</param>
        Task UpdatePlanAttributesAsync(Transaction transaction, Plan plan, params Data.Models.PlanAttributes.SyrelinPlanAttributeInfo[] attributeInfos);

        /// <summary>
        /// Обновляет атрибуты плана (имя, автор, описание и т.д.)
        /// </summary>
        /// <param name="plan">План, для которого необходимо обновить атрибуты</param>
        /// <param name="attributeInfos">Атрибуты плана</param>
        Task UpdatePlanAttributesAsync(Plan plan, params Data.Models.PlanAttributes.SyrelinPlanAttributeInfo[] attributeInfos);

        /// <summary>
        /// Получить планы. Сначала получает информацию о плане PlanInfo, затем - данные
        /// </summary>
        /// <param name="folder">Папка</param>
        /// <returns>Массив планов</returns>
        Task<Plan[]> GetPlansAsync(PlanServiceFolder folder);

        /// <summary>
        /// Провести вычисления для плана, более тяжелые, чем при RefreshPlan и менее тяжелые, чем при Recalc
        /// </summary>
        /// <param name="plan">План</param>
        /// <param name="loadFullTaskInfo">загрузить полную информацию о задачах или сделать фейковые</param>
        Task ProcessAfrerLoadingPlanAsync([NotNull] Plan plan, bool loadFullTaskInfo = true);

        /// <summary>
        /// Вернуть сохраненный план
        /// </summary>
        /// <param name="plan">Переданный сервису план для сохранения</param>
        /// <param name="transaction">Отменить транзаакцию может любой модуль</param>
        Task<bool> SavePlanAsync(Plan plan, Transaction transaction);

        /// <summary>
        /// Создать новый план
        /// </summary>
        Task CreatePlanAsync(Plan plan);

        /// <summary>
        /// Создаёт планы без расчёта, проверки состояния, и прочих необходимых операций
        /// </summary>
        /// <param name="plans">планы для создания</param>
        /// <param name="folder">Папка, группа</param>
        Task CreatePlansAsync(Plan[] plans, PlanServiceFolder folder);

        /// <summary>
        /// Удаление плана СО СМЕНОЙ ПАПКИ
        /// </summary>
        /// <param name="plan">План для удаления</param>
        Task MovePlanToDeletedAsync(Plan plan);

        /// <summary>
        /// Удаление плана  БЕЗ СМЕНЫ ПАПКИ
        /// </summary>
        /// <param name="plan">План для удаления</param>
        Task FullDeletePlanAsync(Plan plan);

        /// <summary>
        /// Восстановление плана из удаленных
        /// </summary>
        /// <param name="plan">План, который нужно перенести из удаленных в активные планы</param>
        /// <param name="transaction">Транзакция, в рамках которой плану назначаются новые поле PlanOrder и новый State</param>
        Task RestorePlanFromDeletedAsync(Plan plan, Transaction transaction);

        /// <summary>
        /// Реализует ленивую загрузку плана - создает объект плана по информации о нем, при чтении остальных данных они загружаются в плана автоматически
        /// </summary>
        /// <param name="planInfo">Информация о плане</param>
        Task<Plan> InitPlanFromInfoAsync(PlanInfo planInfo);

        /// <summary>
        /// Получение плана по ID
        /// </summary>
        /// <param name="saveId">Идентификатор блана в БД</param>
        Task<Plan> GetPlanAsync(string saveId);

        /// <summary>
        /// Получить список имен всех активных планов
        /// </summary>
        Task<IEnumerable<string>> GetAllActivePlanNamesAsync();

        /// <summary>
        /// Получить план по идентификатору проекта
        /// </summary>
        /// <param name="projectId">Идентификатор проекта</param>
        Task<Plan> GetPlanByProjectIdAsync(Guid projectId);
        #endregion
    }
}
