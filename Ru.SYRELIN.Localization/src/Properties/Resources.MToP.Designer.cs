namespace Ru.SYRELIN.Localization.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    public partial class Resources {
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Понедельник.
        /// </summary>
        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на руб..
        /// </summary>
        public static string MonetaryUnit {
            get {
                return ResourceManager.GetString("MonetaryUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на мес.
        /// </summary>
        public static string Month {
            get {
                return ResourceManager.GetString("Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вниз.
        /// </summary>
        public static string MoveDown {
            get {
                return ResourceManager.GetString("MoveDown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возникшая в плане ошибка не дает перенести задачи.
        /// </summary>
        public static string MovePlanToBasketException {
            get {
                return ResourceManager.GetString("MovePlanToBasketException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У вас нет прав на перенос, активитис которые пересекают этот план.
        /// </summary>
        public static string MovePlanToBasketExceptionNetwork {
            get {
                return ResourceManager.GetString("MovePlanToBasketExceptionNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перенести задачи.
        /// </summary>
        public static string MoveTasks {
            get {
                return ResourceManager.GetString("MoveTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перенесено задач: {0}.
        /// </summary>
        public static string MoveTasksToDate {
            get {
                return ResourceManager.GetString("MoveTasksToDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перенести задачи на выбранную дату.
        /// </summary>
        public static string MoveTasksToNewStartTime {
            get {
                return ResourceManager.GetString("MoveTasksToNewStartTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перенести активитис на выбранную дату.
        /// </summary>
        public static string MoveTasksToNewStartTimeNetwork {
            get {
                return ResourceManager.GetString("MoveTasksToNewStartTimeNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перенести на выбранную дату и время.
        /// </summary>
        public static string MoveToDate {
            get {
                return ResourceManager.GetString("MoveToDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вверх.
        /// </summary>
        public static string MoveUp {
            get {
                return ResourceManager.GetString("MoveUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У вас недостаточно полномочий для переноса данных. Для этого действия требуется профессиональная лицензия..
        /// </summary>
        public static string MustBePilotAdminForMigration {
            get {
                return ResourceManager.GetString("MustBePilotAdminForMigration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Наименование.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обязательно {0} для работы с ОГО или {1} для работы с ОЖО.
        /// </summary>
        public static string NameAlert1 {
            get {
                return ResourceManager.GetString("NameAlert1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Наименование работы.
        /// </summary>
        public static string NameHeader {
            get {
                return ResourceManager.GetString("NameHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ООО.
        /// </summary>
        public static string NameHeaderInanimate {
            get {
                return ResourceManager.GetString("NameHeaderInanimate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Навигация.
        /// </summary>
        public static string Navigation {
            get {
                return ResourceManager.GetString("Navigation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Агрегировать.
        /// </summary>
        public static string NeedDecomposeString {
            get {
                return ResourceManager.GetString("NeedDecomposeString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для связывания подключений необходим перезапуск SQL-сервера. Перезапустить?.
        /// </summary>
        public static string NeedRestartServerConfirm {
            get {
                return ResourceManager.GetString("NeedRestartServerConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите имя базы данных..
        /// </summary>
        public static string NeedSpecifyDatabaseName {
            get {
                return ResourceManager.GetString("NeedSpecifyDatabaseName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите логин..
        /// </summary>
        public static string NeedSpecifyLogin {
            get {
                return ResourceManager.GetString("NeedSpecifyLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите пароль..
        /// </summary>
        public static string NeedSpecifyPassword {
            get {
                return ResourceManager.GetString("NeedSpecifyPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите имя сервера..
        /// </summary>
        public static string NeedSpecifyServerName {
            get {
                return ResourceManager.GetString("NeedSpecifyServerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мониторинг.
        /// </summary>
        public static string NetworkDashBoard {
            get {
                return ResourceManager.GetString("NetworkDashBoard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый.
        /// </summary>
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новая базовая версия.
        /// </summary>
        public static string NewBasePlan {
            get {
                return ResourceManager.GetString("NewBasePlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый календарь.
        /// </summary>
        public static string NewCalendar {
            get {
                return ResourceManager.GetString("NewCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новая организация.
        /// </summary>
        public static string NewCompany {
            get {
                return ResourceManager.GetString("NewCompany", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новое пользовательское поле.
        /// </summary>
        public static string NewCustomizableField {
            get {
                return ResourceManager.GetString("NewCustomizableField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новое подразделение.
        /// </summary>
        public static string NewDepartment {
            get {
                return ResourceManager.GetString("NewDepartment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новое уведомление .
        /// </summary>
        public static string NewMessageNotice {
            get {
                return ResourceManager.GetString("NewMessageNotice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новые уведомления .
        /// </summary>
        public static string NewMessageNotices {
            get {
                return ResourceManager.GetString("NewMessageNotices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новых уведомлений .
        /// </summary>
        public static string NewMessageNotices1 {
            get {
                return ResourceManager.GetString("NewMessageNotices1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новые сообщения: {0}.
        /// </summary>
        public static string NewMessagesCount {
            get {
                return ResourceManager.GetString("NewMessagesCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новых сообщений: {0}.
        /// </summary>
        public static string NewMessagesCount1 {
            get {
                return ResourceManager.GetString("NewMessagesCount1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новое уведомление о задачах.
        /// </summary>
        public static string NewMessageTaskNotice {
            get {
                return ResourceManager.GetString("NewMessageTaskNotice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новые уведомления о задачах.
        /// </summary>
        public static string NewMessageTaskNotices {
            get {
                return ResourceManager.GetString("NewMessageTaskNotices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новых уведомлений о задачах.
        /// </summary>
        public static string NewMessageTaskNotices1 {
            get {
                return ResourceManager.GetString("NewMessageTaskNotices1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый пароль.
        /// </summary>
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новая должность.
        /// </summary>
        public static string NewPost {
            get {
                return ResourceManager.GetString("NewPost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый ресурс.
        /// </summary>
        public static string NewResource {
            get {
                return ResourceManager.GetString("NewResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новая роль.
        /// </summary>
        public static string NewRole {
            get {
                return ResourceManager.GetString("NewRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новости.
        /// </summary>
        public static string News {
            get {
                return ResourceManager.GetString("News", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новое имя этапа.
        /// </summary>
        public static string NewStageName {
            get {
                return ResourceManager.GetString("NewStageName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новое имя задачи.
        /// </summary>
        public static string NewTaskName {
            get {
                return ResourceManager.GetString("NewTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новая операция.
        /// </summary>
        public static string NewWork {
            get {
                return ResourceManager.GetString("NewWork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на След. месяц.
        /// </summary>
        public static string NextMonth {
            get {
                return ResourceManager.GetString("NextMonth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на След. неделя.
        /// </summary>
        public static string NextWeek {
            get {
                return ResourceManager.GetString("NextWeek", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ запрещен для просмотра..
        /// </summary>
        public static string NoAccess {
            get {
                return ResourceManager.GetString("NoAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет действий..
        /// </summary>
        public static string NoActions {
            get {
                return ResourceManager.GetString("NoActions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет данных.
        /// </summary>
        public static string NoData {
            get {
                return ResourceManager.GetString("NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет данных на текущую дату..
        /// </summary>
        public static string NoData1 {
            get {
                return ResourceManager.GetString("NoData1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Без группировки.
        /// </summary>
        public static string NoGroup {
            get {
                return ResourceManager.GetString("NoGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет.
        /// </summary>
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В таблице сотрудников нет сотрудника с таким логином. Пожалуйста, добавьте соответствующую строку в таблице сотрудников..
        /// </summary>
        public static string NoneLoginInEmployeesTable {
            get {
                return ResourceManager.GetString("NoneLoginInEmployeesTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не выбрана задача: выберите задачу и повторите действие..
        /// </summary>
        public static string NoneTask {
            get {
                return ResourceManager.GetString("NoneTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задач по фильтру не найдено.
        /// </summary>
        public static string NoneTasksFilter {
            get {
                return ResourceManager.GetString("NoneTasksFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Норма часов.
        /// </summary>
        public static string NormHours {
            get {
                return ResourceManager.GetString("NormHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В таблице сотрудников нет сотрудника с таким именем входа. Пожалуйста, добавьте соответствующую строку в таблице сотрудников..
        /// </summary>
        public static string NotAdUserinEmployeesTable {
            get {
                return ResourceManager.GetString("NotAdUserinEmployeesTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Формат значения {0} должен быть числом с плавающей запятой, целым, либо логическим значением ..
        /// </summary>
        public static string NotCorrectFormat {
            get {
                return ResourceManager.GetString("NotCorrectFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно перейти из  {0}  в раздел {1}.
        /// </summary>
        public static string NotCorrectNavigationFromTaskList {
            get {
                return ResourceManager.GetString("NotCorrectNavigationFromTaskList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ запрещен для просмотра..
        /// </summary>
        public static string NotDefined {
            get {
                return ResourceManager.GetString("NotDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение не указано, выберите значение.
        /// </summary>
        public static string NotDefined1 {
            get {
                return ResourceManager.GetString("NotDefined1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не определено.
        /// </summary>
        public static string NotDefinedHeader {
            get {
                return ResourceManager.GetString("NotDefinedHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для выбранных AllNames не определен план.
        /// </summary>
        public static string NotFoundElementOfPlan {
            get {
                return ResourceManager.GetString("NotFoundElementOfPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для выбранных activitis AllNames не определен план.
        /// </summary>
        public static string NotFoundElementOfPlanNetwork {
            get {
                return ResourceManager.GetString("NotFoundElementOfPlanNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уведомления.
        /// </summary>
        public static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки уведомлений.
        /// </summary>
        public static string NotificationSettings {
            get {
                return ResourceManager.GetString("NotificationSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уведомлять о новых сообщениях.
        /// </summary>
        public static string NotifyAboutNewMessages {
            get {
                return ResourceManager.GetString("NotifyAboutNewMessages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет уведомлений .
        /// </summary>
        public static string NotNewNotifications {
            get {
                return ResourceManager.GetString("NotNewNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не начато.
        /// </summary>
        public static string NotStarted {
            get {
                return ResourceManager.GetString("NotStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на №.
        /// </summary>
        public static string Num {
            get {
                return ResourceManager.GetString("Num", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер работы.
        /// </summary>
        public static string NumberHeader {
            get {
                return ResourceManager.GetString("NumberHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на с числами.
        /// </summary>
        public static string NumericalListQuotedItem {
            get {
                return ResourceManager.GetString("NumericalListQuotedItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на АЯ.
        /// </summary>
        public static string NumSortAZ {
            get {
                return ResourceManager.GetString("NumSortAZ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ЯА.
        /// </summary>
        public static string NumSortZA {
            get {
                return ResourceManager.GetString("NumSortZA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Объект используется другим пользователем..
        /// </summary>
        public static string ObjectIsBusyByAnotherUserMessage {
            get {
                return ResourceManager.GetString("ObjectIsBusyByAnotherUserMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Типы объектов.
        /// </summary>
        public static string ObjectTypes {
            get {
                return ResourceManager.GetString("ObjectTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на из.
        /// </summary>
        public static string Of {
            get {
                return ResourceManager.GetString("Of", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ok.
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В период.
        /// </summary>
        public static string OnDateWorks {
            get {
                return ResourceManager.GetString("OnDateWorks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запустить выбранную версию по задачам.
        /// </summary>
        public static string OnLaunchPlan {
            get {
                return ResourceManager.GetString("OnLaunchPlan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запустить выбранную версию по активитис. .
        /// </summary>
        public static string OnLaunchPlanNetwork {
            get {
                return ResourceManager.GetString("OnLaunchPlanNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на (только из справочника).
        /// </summary>
        public static string OnlyFromDictionary {
            get {
                return ResourceManager.GetString("OnlyFromDictionary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На базе версий.
        /// </summary>
        public static string OnPlanBased {
            get {
                return ResourceManager.GetString("OnPlanBased", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать с ресурсами на основе версии.
        /// </summary>
        public static string OnPlanBasedNetwork {
            get {
                return ResourceManager.GetString("OnPlanBasedNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На базе шаблонов.
        /// </summary>
        public static string OnTemplateBased {
            get {
                return ResourceManager.GetString("OnTemplateBased", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть.
        /// </summary>
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть в новой вкладке Конфигуратор.
        /// </summary>
        public static string OpenConfigurator {
            get {
                return ResourceManager.GetString("OpenConfigurator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть базу данных....
        /// </summary>
        public static string OpenDatabase {
            get {
                return ResourceManager.GetString("OpenDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перейти к диалогу открытия базы данных приложения.
        /// </summary>
        public static string OpenDatabaseTooltip {
            get {
                return ResourceManager.GetString("OpenDatabaseTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть журнал событий.
        /// </summary>
        public static string OpenEventLog {
            get {
                return ResourceManager.GetString("OpenEventLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конструктор Fast Reports.
        /// </summary>
        public static string OpenFastReport {
            get {
                return ResourceManager.GetString("OpenFastReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть каталог журнала.
        /// </summary>
        public static string OpenLogDir {
            get {
                return ResourceManager.GetString("OpenLogDir", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть вкладку отчетов об использовании ресурсов.
        /// </summary>
        public static string OpenProgressReporterTab {
            get {
                return ResourceManager.GetString("OpenProgressReporterTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть сразу после формирования.
        /// </summary>
        public static string OpenReportAfterCreation {
            get {
                return ResourceManager.GetString("OpenReportAfterCreation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть вкладку Конфигуратор.
        /// </summary>
        public static string OpenSyrelinConfiguratorTab {
            get {
                return ResourceManager.GetString("OpenSyrelinConfiguratorTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть вкладку со списком объектов.
        /// </summary>
        public static string OpenSyrelinObjectManager {
            get {
                return ResourceManager.GetString("OpenSyrelinObjectManager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть вкладку Pilot-SYRELIN.
        /// </summary>
        public static string OpenSyrelinTab {
            get {
                return ResourceManager.GetString("OpenSyrelinTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ориентация.
        /// </summary>
        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Книжная.
        /// </summary>
        public static string OrientationHorizontal {
            get {
                return ResourceManager.GetString("OrientationHorizontal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Альбомная.
        /// </summary>
        public static string OrientationVertical {
            get {
                return ResourceManager.GetString("OrientationVertical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На дату подключения ресурса любое значение, выходящее за рамки его начала и окончания работ.
        /// </summary>
        public static string OutOfDate {
            get {
                return ResourceManager.GetString("OutOfDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Окончание.
        /// </summary>
        public static string OutOfDateEndHeader {
            get {
                return ResourceManager.GetString("OutOfDateEndHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало.
        /// </summary>
        public static string OutOfDateStartHeader {
            get {
                return ResourceManager.GetString("OutOfDateStartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Просроченные задачи.
        /// </summary>
        public static string Overdue {
            get {
                return ResourceManager.GetString("Overdue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на За период.
        /// </summary>
        public static string OverdueWorks {
            get {
                return ResourceManager.GetString("OverdueWorks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Данная операция уменьшит количество фактических часов задачи до установленных вами в стартовой версии либо до определенных в плане..
        /// </summary>
        public static string OverflowExceptionHours {
            get {
                return ResourceManager.GetString("OverflowExceptionHours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перегружен.
        /// </summary>
        public static string Overloaded {
            get {
                return ResourceManager.GetString("Overloaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перегружен.
        /// </summary>
        public static string Overloaded1 {
            get {
                return ResourceManager.GetString("Overloaded1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переопределить ставку оплаты.
        /// </summary>
        public static string OverrideWageRate {
            get {
                return ResourceManager.GetString("OverrideWageRate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перекрывание календарей.
        /// </summary>
        public static string OverrideWorkingSchedule {
            get {
                return ResourceManager.GetString("OverrideWorkingSchedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на стр.
        /// </summary>
        public static string Page {
            get {
                return ResourceManager.GetString("Page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Формирование страниц.
        /// </summary>
        public static string PageForming {
            get {
                return ResourceManager.GetString("PageForming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нумерация страниц.
        /// </summary>
        public static string PageNumeration {
            get {
                return ResourceManager.GetString("PageNumeration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на страницы.
        /// </summary>
        public static string Pages {
            get {
                return ResourceManager.GetString("Pages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки страниц.
        /// </summary>
        public static string PageSettingsHeader {
            get {
                return ResourceManager.GetString("PageSettingsHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите диапазон страниц, которые будут выведены на печать. Диапазон задается в формате 1,3,7-9..
        /// </summary>
        public static string PagesToolTip {
            get {
                return ResourceManager.GetString("PagesToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплачено.
        /// </summary>
        public static string Paid {
            get {
                return ResourceManager.GetString("Paid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплачено.
        /// </summary>
        public static string PaidHeader {
            get {
                return ResourceManager.GetString("PaidHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пусто значит Да.
        /// </summary>
        public static string PaidIsEmpty {
            get {
                return ResourceManager.GetString("PaidIsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Родительская операция.
        /// </summary>
        public static string ParentWorkId {
            get {
                return ResourceManager.GetString("ParentWorkId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль.
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль..
        /// </summary>
        public static string Password1 {
            get {
                return ResourceManager.GetString("Password1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обновления пароля. Обратитесь к разработчикам..
        /// </summary>
        public static string PasswordAlert1 {
            get {
                return ResourceManager.GetString("PasswordAlert1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключение к источнику данных LDAP прервано обратитесь к разработчикам..
        /// </summary>
        public static string PasswordAlert2 {
            get {
                return ResourceManager.GetString("PasswordAlert2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обработки полученных данных обратитесь к разработчикам..
        /// </summary>
        public static string PasswordAlert3 {
            get {
                return ResourceManager.GetString("PasswordAlert3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация об изменении пароля отсутствует в PILOT-SYRELIN, возможно Ваша база данных сформирована до обновления..
        /// </summary>
        public static string PasswordHelpPopup {
            get {
                return ResourceManager.GetString("PasswordHelpPopup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вставить.
        /// </summary>
        public static string Paste {
            get {
                return ResourceManager.GetString("Paste", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выплаты.
        /// </summary>
        public static string Payments {
            get {
                return ResourceManager.GetString("Payments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процент выполнения должен быть больше 0 для выполненных и 100 для остальных.
        /// </summary>
        public static string PercentMustBeMoreThenZero {
            get {
                return ResourceManager.GetString("PercentMustBeMoreThenZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Процент выполнения.
        /// </summary>
        public static string PercentProgress {
            get {
                return ResourceManager.GetString("PercentProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %.
        /// </summary>
        public static string Percents {
            get {
                return ResourceManager.GetString("Percents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Период.
        /// </summary>
        public static string Period {
            get {
                return ResourceManager.GetString("Period", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Период обновления приостановлен в связи с уходом в отпуск.
        /// </summary>
        public static string PeriodOfAttention {
            get {
                return ResourceManager.GetString("PeriodOfAttention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Периодичность уведомлений (дней).
        /// </summary>
        public static string PeriodOfNotificationDays {
            get {
                return ResourceManager.GetString("PeriodOfNotificationDays", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Права.
        /// </summary>
        public static string Permissions {
            get {
                return ResourceManager.GetString("Permissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка миграции данных в PRIMAVERA..
        /// </summary>
        public static string PilotConvertorExportError {
            get {
                return ResourceManager.GetString("PilotConvertorExportError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка использования плагина..
        /// </summary>
        public static string PilotConvertorPluginError {
            get {
                return ResourceManager.GetString("PilotConvertorPluginError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на PILOT NEW.
        /// </summary>
        public static string PilotNewTab {
            get {
                return ResourceManager.GetString("PilotNewTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План.
        /// </summary>
        public static string Plan {
            get {
                return ResourceManager.GetString("Plan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План..
        /// </summary>
        public static string Plan1 {
            get {
                return ResourceManager.GetString("Plan1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия..
        /// </summary>
        public static string Plan1Network {
            get {
                return ResourceManager.GetString("Plan1Network", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План с таким именем уже существует. Укажите другое имя для плана..
        /// </summary>
        public static string PlanAlreadyExist {
            get {
                return ResourceManager.GetString("PlanAlreadyExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия с таким именем уже существует. Укажите другое имя для версии..
        /// </summary>
        public static string PlanAlreadyExistNetwork {
            get {
                return ResourceManager.GetString("PlanAlreadyExistNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Архивировать.
        /// </summary>
        public static string PlanArchive {
            get {
                return ResourceManager.GetString("PlanArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Архивировать.
        /// </summary>
        public static string PlanArchiveNetwork {
            get {
                return ResourceManager.GetString("PlanArchiveNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конвертация атрибутов План.
        /// </summary>
        public static string PlanAttributesConvert {
            get {
                return ResourceManager.GetString("PlanAttributesConvert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Бюджет.
        /// </summary>
        public static string PlanBudgetHeader {
            get {
                return ResourceManager.GetString("PlanBudgetHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Календарь.
        /// </summary>
        public static string PlanCalendar {
            get {
                return ResourceManager.GetString("PlanCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не задано.
        /// </summary>
        public static string PlanCantBeCanceled {
            get {
                return ResourceManager.GetString("PlanCantBeCanceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не задано.
        /// </summary>
        public static string PlanCantBeCanceledNetwork {
            get {
                return ResourceManager.GetString("PlanCantBeCanceledNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заср.
        /// </summary>
        public static string PlanCorrectionHeader {
            get {
                return ResourceManager.GetString("PlanCorrectionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заср..
        /// </summary>
        public static string PlanCorrectionHeaderNetwork {
            get {
                return ResourceManager.GetString("PlanCorrectionHeaderNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стоимость.
        /// </summary>
        public static string PlanCost {
            get {
                return ResourceManager.GetString("PlanCost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стоимость.
        /// </summary>
        public static string PlanCostNetwork {
            get {
                return ResourceManager.GetString("PlanCostNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на К.вр..
        /// </summary>
        public static string PlanCriticalTimeHeader {
            get {
                return ResourceManager.GetString("PlanCriticalTimeHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на К.вр..
        /// </summary>
        public static string PlanCriticalTimeHeaderNetwork {
            get {
                return ResourceManager.GetString("PlanCriticalTimeHeaderNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ на запись.
        /// </summary>
        public static string PlanDefaultAccess {
            get {
                return ResourceManager.GetString("PlanDefaultAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ на запись.
        /// </summary>
        public static string PlanDefaultAccessNetwork {
            get {
                return ResourceManager.GetString("PlanDefaultAccessNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить.
        /// </summary>
        public static string PlanDelete {
            get {
                return ResourceManager.GetString("PlanDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить.
        /// </summary>
        public static string PlanDeleteNetwork {
            get {
                return ResourceManager.GetString("PlanDeleteNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на К.р..
        /// </summary>
        public static string PlanedHeader {
            get {
                return ResourceManager.GetString("PlanedHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Упр..
        /// </summary>
        public static string PlanExecuting {
            get {
                return ResourceManager.GetString("PlanExecuting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка в аргументе фильтра для плана, вероятно, версия не существует..
        /// </summary>
        public static string PlanFilterArgumentException {
            get {
                return ResourceManager.GetString("PlanFilterArgumentException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка в аргументе фильтра для версии, вероятно, версия не существует..
        /// </summary>
        public static string PlanFilterArgumentExceptionNetwork {
            get {
                return ResourceManager.GetString("PlanFilterArgumentExceptionNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закончить исполнение.
        /// </summary>
        public static string PlanFinish {
            get {
                return ResourceManager.GetString("PlanFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закончить исполнение.
        /// </summary>
        public static string PlanFinishNetwork {
            get {
                return ResourceManager.GetString("PlanFinishNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для проекта не найден план с заданными параметрами!.
        /// </summary>
        public static string PlanForProjectNotFound {
            get {
                return ResourceManager.GetString("PlanForProjectNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План.
        /// </summary>
        public static string PlanHeader {
            get {
                return ResourceManager.GetString("PlanHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия.
        /// </summary>
        public static string PlanHeaderNetwork {
            get {
                return ResourceManager.GetString("PlanHeaderNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План Id.
        /// </summary>
        public static string PlanId {
            get {
                return ResourceManager.GetString("PlanId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия Id.
        /// </summary>
        public static string PlanIdNetwork {
            get {
                return ResourceManager.GetString("PlanIdNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка в аргументе статуса для плана, вероятно, указанный статус не существует..
        /// </summary>
        public static string PlanIncorrectStatusArgumentException {
            get {
                return ResourceManager.GetString("PlanIncorrectStatusArgumentException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка в аргументе статуса для версии, вероятно, указанный статус не существует..
        /// </summary>
        public static string PlanIncorrectStatusArgumentExceptionNetwork {
            get {
                return ResourceManager.GetString("PlanIncorrectStatusArgumentExceptionNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документ заблокирован из-за изменений диапазона дат в плане, для снятия блокировки вы можете нажать Deadline Check.
        /// </summary>
        public static string PlanIsBlocked {
            get {
                return ResourceManager.GetString("PlanIsBlocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План редактируется.
        /// </summary>
        public static string PlanIsEdited {
            get {
                return ResourceManager.GetString("PlanIsEdited", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия редактируется.
        /// </summary>
        public static string PlanIsEditedNetwork {
            get {
                return ResourceManager.GetString("PlanIsEditedNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План не найден..
        /// </summary>
        public static string PlanIsNotExists {
            get {
                return ResourceManager.GetString("PlanIsNotExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План не задан.
        /// </summary>
        public static string PlanIsNotSet {
            get {
                return ResourceManager.GetString("PlanIsNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбранный план редактируется в данный момент. При выходе с сохранением будет внесены все сделанные вами изменения.
        /// </summary>
        public static string PlanIsSavingOnExit {
            get {
                return ResourceManager.GetString("PlanIsSavingOnExit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запустить.
        /// </summary>
        public static string PlanLaunch {
            get {
                return ResourceManager.GetString("PlanLaunch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запустить.
        /// </summary>
        public static string PlanLaunchNetwork {
            get {
                return ResourceManager.GetString("PlanLaunchNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовая версия.
        /// </summary>
        public static string PlanList {
            get {
                return ResourceManager.GetString("PlanList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовая версия.
        /// </summary>
        public static string PlanListNetwork {
            get {
                return ResourceManager.GetString("PlanListNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План..
        /// </summary>
        public static string PlanLowerCase1 {
            get {
                return ResourceManager.GetString("PlanLowerCase1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия..
        /// </summary>
        public static string PlanLowerCase1Network {
            get {
                return ResourceManager.GetString("PlanLowerCase1Network", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствуют.
        /// </summary>
        public static string PlanMissing {
            get {
                return ResourceManager.GetString("PlanMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операции версий не удалось заполнить, план подключа не найден..
        /// </summary>
        public static string PlanMissingInvalidOperationException {
            get {
                return ResourceManager.GetString("PlanMissingInvalidOperationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операции версии не удалось заполнить, план подключа не найден..
        /// </summary>
        public static string PlanMissingInvalidOperationExceptionNetwork {
            get {
                return ResourceManager.GetString("PlanMissingInvalidOperationExceptionNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствуют.
        /// </summary>
        public static string PlanMissingNetwork {
            get {
                return ResourceManager.GetString("PlanMissingNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя плана.
        /// </summary>
        public static string PlanName2 {
            get {
                return ResourceManager.GetString("PlanName2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на План с таким именем уже существует. Укажите другое имя для плана..
        /// </summary>
        public static string PlanNameAlreadyExist {
            get {
                return ResourceManager.GetString("PlanNameAlreadyExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия с таким именем уже существует. Укажите другое имя для версия..
        /// </summary>
        public static string PlanNameAlreadyExistNetwork {
            get {
                return ResourceManager.GetString("PlanNameAlreadyExistNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Название плана.
        /// </summary>
        public static string PlanNameHeader {
            get {
                return ResourceManager.GetString("PlanNameHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версионного плана.
        /// </summary>
        public static string PlanNameHeaderNetwork {
            get {
                return ResourceManager.GetString("PlanNameHeaderNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка в аргументе навигации для плана.
        /// </summary>
        public static string PlanNavigationArgumentException {
            get {
                return ResourceManager.GetString("PlanNavigationArgumentException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка в аргументе навигации для версия.
        /// </summary>
        public static string PlanNavigationArgumentExceptionNetwork {
            get {
                return ResourceManager.GetString("PlanNavigationArgumentExceptionNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полное время.
        /// </summary>
        public static string Planned {
            get {
                return ResourceManager.GetString("Planned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полное време.
        /// </summary>
        public static string Planned2 {
            get {
                return ResourceManager.GetString("Planned2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Трудоемкость.
        /// </summary>
        public static string PlannedEffort {
            get {
                return ResourceManager.GetString("PlannedEffort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Осталось.
        /// </summary>
        public static string PlannedToGive {
            get {
                return ResourceManager.GetString("PlannedToGive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на КР.
        /// </summary>
        public static string PlannedValueHeader {
            get {
                return ResourceManager.GetString("PlannedValueHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия.
        /// </summary>
        public static string PlanNetwork {
            get {
                return ResourceManager.GetString("PlanNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чат плана AllNames.
        /// </summary>
        public static string PlanNetworkChat {
            get {
                return ResourceManager.GetString("PlanNetworkChat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Планирование.
        /// </summary>
        public static string Planning {
            get {
                return ResourceManager.GetString("Planning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Планирование окончено.
        /// </summary>
        public static string PlanningFinished {
            get {
                return ResourceManager.GetString("PlanningFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;raw_html&gt;&lt;br&gt;
        /// Для планирования проекта PILOT-SYRELIN, выполняют следующие шаги:&lt;br&gt;
        /// 1.	PILOT-SYRELIN определяет, проект ли вы планируете (например, работа, взятая вами из проекта или этапа), или шаблон. &lt;br&gt;
        /// 2.	PILOT-SYRELIN по очереди обрабатывает все проекты и шаблоны, работу в них, и назначенных ресурсов. &lt;br&gt;
        /// 3.	PILOT-SYRELIN, проверяет работы начинались ли они в первый день. &lt;br&gt;
        /// 4.	PILOT-SYRELIN — это система SConstraint. С помощью SConstraint PILOT-SYRELIN выстраивает работы подряд. PILOT-SYRELIN ставит работы в порядке старта, пока трудозатраты ресурсов не будут соответствовать ставкам загрузки. После того, как план начат, проверьте возможности вашего ресурса и максимальную единицу, создавая отформатированный отчет об использовании durces, или используя анализатор использования ресурсов. &lt;br&gt;
        /// 5.	PILOT-SYRELIN запланировывает работу, сравнивая время отдельных ресурсов с требованиями критического пути ресурсов. Вы можете выбрать время сравнения в вашем плане, или выборочно выбрать наборы проектов для сравнения. &lt;br&gt;
        /// &lt;br&gt;&lt;/raw_html&gt;.
        /// </summary>
        public static string PlanningModuleHelp {
            get {
                return ResourceManager.GetString("PlanningModuleHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Планирование запущено..
        /// </summary>
        public static string PlanningStarted {
            get {
                return ResourceManager.GetString("PlanningStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Активитис задачи.
        /// </summary>
        public static string PlanningTask {
            get {
                return ResourceManager.GetString("PlanningTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редакт..
        /// </summary>
        public static string PlanProperties {
            get {
                return ResourceManager.GetString("PlanProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редакт..
        /// </summary>
        public static string PlanPropertiesNetwork {
            get {
                return ResourceManager.GetString("PlanPropertiesNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет.
        /// </summary>
        public static string PlanReport {
            get {
                return ResourceManager.GetString("PlanReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет.
        /// </summary>
        public static string PlanReportNetwork {
            get {
                return ResourceManager.GetString("PlanReportNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 
        ///План.
        ///	.
        /// </summary>
        public static string Plans {
            get {
                return ResourceManager.GetString("Plans", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Архивировать.
        /// </summary>
        public static string PlansArchive {
            get {
                return ResourceManager.GetString("PlansArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Архивировать.
        /// </summary>
        public static string PlansArchiveNetwork {
            get {
                return ResourceManager.GetString("PlansArchiveNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить.
        /// </summary>
        public static string PlansDelete {
            get {
                return ResourceManager.GetString("PlansDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить.
        /// </summary>
        public static string PlansDeleteNetwork {
            get {
                return ResourceManager.GetString("PlansDeleteNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диалоговое окно запуска.
        /// </summary>
        public static string PlanSettings {
            get {
                return ResourceManager.GetString("PlanSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диалоговое окно запуска.
        /// </summary>
        public static string PlanSettingsNetwork {
            get {
                return ResourceManager.GetString("PlanSettingsNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка будет удалена.
        /// </summary>
        public static string PlanSettingWillRemoved {
            get {
                return ResourceManager.GetString("PlanSettingWillRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка будет удалена.
        /// </summary>
        public static string PlanSettingWillRemovedNetwork {
            get {
                return ResourceManager.GetString("PlanSettingWillRemovedNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Завершить.
        /// </summary>
        public static string PlansFinish {
            get {
                return ResourceManager.GetString("PlansFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Завершить.
        /// </summary>
        public static string PlansFinishNetwork {
            get {
                return ResourceManager.GetString("PlansFinishNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключить.
        /// </summary>
        public static string PlansLaunch {
            get {
                return ResourceManager.GetString("PlansLaunch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключить.
        /// </summary>
        public static string PlansLaunchNetwork {
            get {
                return ResourceManager.GetString("PlansLaunchNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Б.
        /// </summary>
        public static string PlansListBudgetHeader {
            get {
                return ResourceManager.GetString("PlansListBudgetHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Б.
        /// </summary>
        public static string PlansListBudgetHeaderNetwork {
            get {
                return ResourceManager.GetString("PlansListBudgetHeaderNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 
        ///Версия.
        ///	.
        /// </summary>
        public static string PlansNetwork {
            get {
                return ResourceManager.GetString("PlansNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не найден..
        /// </summary>
        public static string PlansNotFound {
            get {
                return ResourceManager.GetString("PlansNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не найден..
        /// </summary>
        public static string PlansNotFoundNetwork {
            get {
                return ResourceManager.GetString("PlansNotFoundNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет.
        /// </summary>
        public static string PlansReport {
            get {
                return ResourceManager.GetString("PlansReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет.
        /// </summary>
        public static string PlansReportNetwork {
            get {
                return ResourceManager.GetString("PlansReportNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статистика.
        /// </summary>
        public static string PlanStaistics {
            get {
                return ResourceManager.GetString("PlanStaistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статистика.
        /// </summary>
        public static string PlanStaisticsNetwork {
            get {
                return ResourceManager.GetString("PlanStaisticsNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Типы планов.
        /// </summary>
        public static string PlanTypes {
            get {
                return ResourceManager.GetString("PlanTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим загрузки должен быть в пределах 50% - 200%..
        /// </summary>
        public static string PlanWorkModeCantBeZero {
            get {
                return ResourceManager.GetString("PlanWorkModeCantBeZero", resourceCulture);
            }
        }
    }
}
