namespace Elvedex.SYRELIN.Data.Models.Log
{
    /// <summary>
    /// Values are grouped by hundreds per event area. Changing a number changes what existing
    /// numeric values map to.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Изменение статуса плана
        /// </summary>
        // ReSharper disable once InconsistentNaming
        PlanState = 0,

        ActivityAssignment = 100, //Назначение мероприятия

        /// <summary>
        /// Получен статус Dismissal from the Pool - исключен, Restored - вошел в пул
        /// </summary>
        ResourceState = 200,

        /// <summary>
        /// Journal events start at 301; 300 is not used.
        /// </summary>
        TaskJournalRecordWasCreated = 301,

        TaskJournalRecordPropertyWasChanged = 302,
        //Изменены данные в плане (а также закрытие из-за ResourceStatusWasRemoved)

        TaskJournalRecordWasRemoved = 303,
        //Удаление записи из блокнота из-за удаления работы

        PlanTaskJournalRecordsWasRemoved = 304
        //Удаление блокнотов плана
    }
}
