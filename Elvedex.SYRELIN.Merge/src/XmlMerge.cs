/*
 * Performs a three-way merge of a plan XML. It takes the text the client started from (source),
 * the client's edited text (current) and the latest server text, and returns the server tree with
 * the client's changes replayed onto it. MergePlan parses the three texts and runs one section
 * merger after another on the same server root: plan settings, calendar, base plans, tasks, custom
 * fields, payments and acceptance certificates. Most sections first diff source against current
 * into the shared _insert, _update and _delete lists, then apply those entries to the server tree
 * and empty the lists before the next section. Task merging also records reordered tasks in
 * _elementsSortChanged and moves whole task subtrees along their parentid links. It then rebuilds
 * child placement, indent levels and order numbers over the whole server task list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Elvedex.SYRELIN.Common.Extensions;

namespace Elvedex.SYRELIN.Merge
{
    /// <summary>
    /// Класс отвечает за слияние изменений в Texkart-е, уже существующем на сервере
    /// </summary>
    public class XmlMerge
    {
        #region Где нужно искать изменения

        /// <summary>
        /// узел в котором хранятся таски
        /// </summary>
        public const string TaskItems = "items";

        /// <summary>
        /// описание тэга для задач
        /// </summary>
        public const string Work = "w";

        /// <summary>
        /// гуид задач
        /// </summary>
        public const string GuidId = "guidid";

        /// <summary>
        /// порядок сортировки задач
        /// </summary>
        public const string SortOrder = "order";

        /// <summary>
        /// идентификатор родительской задачи
        /// </summary>
        public const string ParentId = "parentid";

        /// <summary>
        /// таг для отступа задачи
        /// </summary>
        public const string IndentLevel = "level";

        /// <summary>
        /// Тэг описывающий пользовательские права
        /// </summary>
        public const string UserRight = "ur"; // юзер права
       
        /// <summary>
        /// Тэг описывающий пользовательские права на план
        /// </summary>
        public const string UserRightPlan = "urp";

        /// <summary>
        /// Тэг отвечающий за "Документацию проекта"
        /// </summary>
        public const string AttachedDocument = "attachdoc";

        /// <summary>
        /// Теги отвечающий за Baseline
        /// </summary>
        public const string Baselines = "bl"; // baseline
        /// <summary>
        /// Attribute names used as matching keys: "id" identifies attached document entries inside
        /// a task and "uid" identifies user right entries, both when tasks are diffed and when a
        /// new entry is inserted into a task that already has one with the same key.
        /// </summary>
        public const string Id = "id";
        public const string Uid = "uid";

        /// <summary>
        /// тег использующийся для описания настроек плана
        /// </summary>
        public const string UserRightsPlan = "urps";

        /// <summary>
        /// тег описывающий календарь
        /// </summary>
        public const string Calendar = "cal";

        /// <summary>
        /// тег описывающий базовый план
        /// </summary>
        public const string BasePlan = "bp";

        /// <summary>
        /// тег описывающий базовые планы
        /// </summary>
        public const string BasePlans = "bps";

        /// <summary>
        /// тег с набором описанных кастомных полей проекта
        /// </summary>
        public const string PlanCustomFields = "customfields";

        /// <summary>
        /// описывает кастомное поле на проекте
        /// </summary>
        public const string PlanCustomField = "fieldname";

        /// <summary>
        /// кастомное поле задачи
        /// </summary>
        public const string WorkCustomField = "cf";

        /// <summary>
        /// предшественники задач
        /// </summary>
        public const string PredecessorGuids = "predind";

        /// <summary>
        /// время начала задачи
        /// </summary>
        public const string StartTime = "st";

        /// <summary>
        /// Предпочитаемое время начала задачи. Если не указано, то равно <see cref="XmlMerge.StartTime"/>.
        /// </summary>
        public const string PreferredStartTime = "pst";

        /// <summary>
        /// тег с гуидом подплана
        /// </summary>
        public const string SubPlanId = "spid";

        /// <summary>
        /// тег с идентификатором задачи
        /// </summary>
        public const string TaskId = "tid";

        /// <summary>
        /// тег направлений затрат
        /// </summary>
        public const string Payments = "payments";

        /// <summary>
        /// тег направления затраты
        /// </summary>
        public const string Payment = "payment";

        /// <summary>
        /// тег актов выполнения работ
        /// </summary>
        public const string Certs = "acceptanceCertificates";

        /// <summary>
        /// тег акта выполнения работ
        /// </summary>
        public const string Cert = "ac";
        #endregion

        #region Поля и свойства

        /// <summary>
        /// текст исходного файла
        /// </summary>
        private readonly string _sourceXml;

        /// <summary>
        /// текст текущего файла
        /// </summary>
        private readonly string _currentXml;

        /// <summary>
        /// текст файла на сервере
        /// </summary>
        private readonly string _serverXml;

        /// <summary>
        /// Exception Attributs Into Elements For Find Changes In Texkart
        /// </summary>
        private readonly List<string> _exceptionAttributes = new List<string>
                                                             {
                                                                 "guidid",
                                                                 "order",
                                                                 "tid",
                                                                 "level"
                                                             };

        #region Работа с изменениями в таблице задач

        /// <summary>
        /// найденные для вставки данные
        /// </summary>
        private readonly List<InsertElement> _insert = new List<InsertElement>();

        /// <summary>
        /// аттрибуты, которые необходимо удалить
        /// </summary>
        private readonly List<ElementValueChanged> _delete = new List<ElementValueChanged>();

        /// <summary>
        /// значения, которые необходимо обновить
        /// </summary>
        private readonly List<ElementValueChanged> _update = new List<ElementValueChanged>();

        /// <summary>
        /// самые верхние элементы, у которых поменялся порядок
        /// </summary>
        private readonly List<XElement> _elementsSortChanged = new List<XElement>();

        #endregion

        #region Изменения календаря

        private bool _isCalendarChanges = false;

        #endregion
        #region Изменения базовых планов
        private bool _isBaseplanChanges;
        #endregion

        #endregion

        #region Конструкторы

        /// <summary>
        /// Empties the three change lists that each section's finder appends to. Without this,
        /// entries found for one section would be replayed onto the next section's group on the
        /// server. _elementsSortChanged is not touched here, so reorder records stay for the
        /// lifetime of the instance.
        /// </summary>
        private void ClearChanges()
        {
            this._update.Clear();
            this._insert.Clear();
            this._delete.Clear();
        }

        /// <summary>
        /// конструктор класса, используется при слиянии треткарта
        /// </summary>
        public XmlMerge(string sourceXml,
                        string currentXml,
                        string serverXml)
        {
            // Only the three texts are kept and nothing is parsed yet. MergePlan parses them, and
            // the FindChangesFor methods parse source and current again from these same strings.
            _sourceXml = sourceXml;
            _currentXml = currentXml;
            _serverXml = serverXml;
        }

        public XmlMerge(string sourceXml,
                        string currentXml,
                        string serverXml,
                        string currentPlanName):this(sourceXml,currentXml,serverXml)
        {
            // CurrentPlanName is set through the Helper type name, so it is a static value seen by
            // every later user of Helper, not only by this merge.
            Helper.CurrentPlanName = currentPlanName;
        }

        #endregion

        #region Основные методы слияния

        /// <summary>
        ///     Запускает сравнение исходной техкарт и текущей
        /// </summary>
        /// <returns></returns>
        public string MergePlan()
        {
            // An exact text match means the server has not changed since the client loaded the
            // plan, so the client's version is returned as is and nothing is parsed. Any
            // difference, even in whitespace alone, takes the full merge path below.
            if (_sourceXml == _serverXml)
            {
                return _currentXml;
            }
            Helper.Log("Merge :: Ищем изменения в файле");

            // PreserveWhitespace keeps the whitespace text nodes, so the result written with
            // DisableFormatting keeps the server file's layout. Those nodes also sit between task
            // elements, which matters wherever code walks PreviousNode.
            XElement serverRoot = XElement.Parse(_serverXml, LoadOptions.PreserveWhitespace);
            XElement currentRoot = XElement.Parse(_currentXml, LoadOptions.PreserveWhitespace);
            XElement sourceRoot = XElement.Parse(_sourceXml, LoadOptions.PreserveWhitespace);

            // The sections run in this order on one server tree, each changing it in place.
            // MergeSettings clears the change lists itself and MergeTasks clears them at its end.
            // The other list-based sections clear them only when they ran, which is also the only
            // time they fill them, so every section starts with empty lists.
            MergeSettings(serverRoot, sourceRoot, currentRoot);
            MergeCalendars(serverRoot, sourceRoot, currentRoot);
            MergeBasePlans(serverRoot, sourceRoot, currentRoot);
            MergeTasks(serverRoot, sourceRoot, currentRoot);
            MergeCustomFields(serverRoot, sourceRoot, currentRoot);
            MergePayments(serverRoot, sourceRoot, currentRoot);
            MergeCertificates(serverRoot, sourceRoot, currentRoot);
            // DisableFormatting writes the preserved whitespace as it is instead of reindenting
            // the whole document.
            return serverRoot.ToString(SaveOptions.DisableFormatting);
        }

        private void MergeCalendars(XElement serverRoot, XElement sourceRoot, XElement currentRoot)
        {
            // The calendar is not merged item by item: as soon as the cal element differs between
            // source and current, the client's whole calendar replaces the server's.
            if (CheckMerginElementOnChanges(sourceRoot, currentRoot, Calendar))
            {
                ReplaceCalendar(serverRoot, currentRoot);
            }
        }

        private void MergeBasePlans(XElement serverRoot, XElement sourceRoot, XElement currentRoot)
        {
            // Base plans are touched only when the bps group text differs between source and
            // current, and then each bp is matched by guidid against the server's group.
            if (CheckMerginElementOnChanges(sourceRoot, currentRoot, BasePlans))
            {
                MergeBaseplans(serverRoot);
                ClearChanges();
            }
        }

        private void MergeCustomFields(XElement serverRoot, XElement sourceRoot, XElement currentRoot)
        {
            // Custom field definitions (fieldname items under customfields) follow the same find,
            // delete, insert and update steps as base plans.
            if (CheckMerginElementOnChanges(sourceRoot, currentRoot, PlanCustomFields))
            {
                MergeCustomfields(serverRoot);
                ClearChanges();
            }
        }

        private void MergePayments(XElement serverRoot, XElement sourceRoot, XElement currentRoot)
        {
            // Payment items under payments are merged only when that group changed on the client,
            // matched by guidid.
            if (CheckMerginElementOnChanges(sourceRoot, currentRoot, Payments))
            {
                MergePaymentsElements(serverRoot);
                ClearChanges();
            }
        }

        private void MergeCertificates(XElement serverRoot, XElement sourceRoot, XElement currentRoot)
        {
            // Acceptance certificates (ac items) are merged only when the certificates group
            // changed on the client, matched by guidid.
            if (CheckMerginElementOnChanges(sourceRoot, currentRoot, Certs))
            {
                MergeCertificatesElements(serverRoot);
                ClearChanges();
            }
        }

        private void MergeTasks(XElement serverRoot, XElement sourceRoot, XElement currentRoot)
        {
            // Fills _insert, _update, _delete and _elementsSortChanged from the source and current
            // task lists. Nested entries such as user rights or attached documents of a task go
            // into the same lists, marked by their ParentGuid or type.
            FindChangesForTasks(sourceRoot, currentRoot);
            // Early return only when the diff found nothing at all; the lists are then already
            // empty, so skipping ClearChanges leaves no entries for the next section.
            if (_update.Count == 0 && _insert.Count == 0 && _delete.Count == 0 && _elementsSortChanged.Count == 0)
            {
                Helper.Log("Merge :: Возвращаем серверную версию, т.к. изменений не найдено");
                return;
            }

            // A deferred query over the server tree: each later enumeration sees the tree as it is
            // at that moment, so tasks inserted, removed or moved by one step are seen by every
            // step after it.
            IEnumerable<XElement> serverWorks = serverRoot.Elements(TaskItems).Elements(XmlMerge.Work);

            // Inserts run before updates. Inserting a user right or attached document that already
            // exists on the server turns it into new _update entries, and a parentid update can
            // only place a task under a parent that is already present. Deletes run last.
            if (_insert.Any())
            {
                Helper.Log("Merge :: start Вставляем найденные элементы");
                InsertXElements(serverRoot, serverWorks);
                Helper.Log("Merge :: stop Вставляем найденные элементы");
            }

            if (_update.Any())
            {
                Helper.Log("Merge :: start Обновляем элементы");
                UpdateXElements(serverWorks);
                Helper.Log("Merge :: stop Обновляем элементы");
            }

            if (_delete.Any())
            {
                Helper.Log("Merge :: start Удаляем удалённые элементы");
                DeleteXElements(serverWorks);
                Helper.Log("Merge :: stop Удаляем удалённые элементы");
            }

            // Client tasks in numeric order. A task without an order attribute, or with a
            // non-numeric one, makes the query throw when it is enumerated. The query is deferred,
            // so it also reflects client tasks that ReorderWork removes from the client tree.
            var currentWorks =
                    currentRoot.Elements(TaskItems).Elements(Work).OrderBy(e => Convert.ToInt32(e.Attribute(SortOrder).Value));
            // Reordering runs only when CompareWorksOrder or a parent move recorded at least one
            // task whose siblings must follow the client's order.
            if (_elementsSortChanged.Count != 0)
            {
                Helper.Log("Merge :: start ReorderWorks");
                ReorderWorks(serverWorks, currentWorks);
                Helper.Log("Merge :: stop ReorderWorks");
            }

            // Any attribute update may have changed predecessors or parents, so every nested task
            // with predecessors is checked against its chain of parents.
            if (_update.Count > 0)
            {
                Helper.Log("Merge :: start CheckPredecessors");
                CheckPredecessors(serverWorks);
                Helper.Log("Merge :: stop CheckPredecessors");
            }
            // These passes run on every merge that reached this point. Children are placed right
            // after their parent, level is recomputed from the parentid depth, and order is
            // renumbered 1, 2, 3 in the final document order; this is why order changes are
            // skipped in UpdateXElements.
            UpdatePositionWorksOnList(serverWorks);
            UpdateIndentLevel(serverWorks);
            Helper.Log("Merge :: start UpdateSortOrderXElements");
            UpdateSortOrderXElements(serverWorks);
            Helper.Log("Merge :: stop UpdateSortOrderXElements");
            ClearChanges();
        }

        private void MergeCertificatesElements(XElement serverRoot)
        {
            // The diff is built from freshly parsed copies of source and current, and the server
            // group is then brought in line with it.
            FindChangesForCertificates();
            // A server plan without the certificates element gets an empty one, since the change
            // check above also reports a change when only one side has the element.
            XElement serverCert = serverRoot.Elements().FirstOrDefault(e => e.Name == Certs);
            if (serverCert == null)
            {
                serverCert = new XElement(Certs);
                serverRoot.Add(serverCert);
            }
            // A deferred child query, re-read by each loop, so items removed by the delete loop
            // are no longer found by the update loop.
            IEnumerable<XElement> certs = serverCert.Elements();
            // Deletes look only among the server's own items; a guid that the server no longer has
            // is ignored.
            foreach (ElementValueChanged element in _delete)
            {
                XElement foundClient = certs.FindByGuid(element.Guid);
                if (foundClient == null)
                {
                    continue;
                }
                foundClient.Remove();
            }
            // Inserted elements still belong to the client tree, so Add puts a copy into the
            // server group and the client tree stays as it was. New items go to the end of the
            // group.
            foreach (InsertElement element in _insert)
            {
                serverCert.Add(element.XElement);
            }
            foreach (ElementValueChanged element in _update)
            {
                // An update with an empty Guid comes from the plan root's own attributes and is
                // set on the server root instead of on an item.
                if (String.IsNullOrEmpty(element.Guid))
                {
                    serverRoot.SetAttributeValue(element.AttributeName, element.AttributeValue);
                    continue;
                }
                XElement updated = certs.FindByGuid(element.Guid);
                if (updated == null)
                {
                    continue;
                }
                updated.SetAttributeValue(element.AttributeName, element.AttributeValue);
            }
        }

        private void MergePaymentsElements(XElement serverRoot)
        {
            // Same steps as for certificates: missing group is created, deletes and updates by
            // guidid, new payment items appended at the end.
            FindChangesForPayments();
            XElement serverPayments = serverRoot.Elements().FirstOrDefault(e => e.Name == Payments);
            if (serverPayments == null)
            {
                serverPayments = new XElement(Payments);
                serverRoot.Add(serverPayments);
            }
            IEnumerable<XElement> payments = serverPayments.Elements();
            foreach (ElementValueChanged element in _delete)
            {
                XElement foundClient = payments.FindByGuid(element.Guid);
                if (foundClient == null)
                {
                    continue;
                }
                foundClient.Remove();
            }
            foreach (InsertElement element in _insert)
            {
                serverPayments.Add(element.XElement);
            }
            foreach (ElementValueChanged element in _update)
            {
                if (String.IsNullOrEmpty(element.Guid))
                {
                    serverRoot.SetAttributeValue(element.AttributeName, element.AttributeValue);
                    continue;
                }
                XElement updatedClient = payments.FindByGuid(element.Guid);
                if (updatedClient == null)
                {
                    continue;
                }
                updatedClient.SetAttributeValue(element.AttributeName, element.AttributeValue);
            }
        }

        private void MergeCustomfields(XElement serverRoot)
        {
            // Custom field definitions are handled like payments; a definition whose guidid is
            // gone on the server receives no attribute updates.
            FindChangesForCustomfields();
            XElement serverCustomFields = serverRoot.Elements().FirstOrDefault(e => e.Name == PlanCustomFields);
            if (serverCustomFields == null)
            {
                serverCustomFields = new XElement(PlanCustomFields);
                serverRoot.Add(serverCustomFields);
            }
            IEnumerable<XElement> customFields = serverCustomFields.Elements();
            foreach (ElementValueChanged element in _delete)
            {
                XElement foundClient = customFields.FindByGuid(element.Guid);
                if (foundClient == null)
                {
                    continue;
                }
                foundClient.Remove();
            }
            foreach (InsertElement element in _insert)
            {
                serverCustomFields.Add(element.XElement);
            }
            foreach (ElementValueChanged element in _update)
            {
                if (String.IsNullOrEmpty(element.Guid))
                {
                    serverRoot.SetAttributeValue(element.AttributeName, element.AttributeValue);
                    continue;
                }
                XElement updatedClient = customFields.FindByGuid(element.Guid);
                if (updatedClient == null)
                {
                    continue;
                }
                updatedClient.SetAttributeValue(element.AttributeName, element.AttributeValue);
            }
        }

        private void MergeBaseplans(XElement serverRoot)
        {
            // Base plans are handled like payments; an update whose guidid the server lacks is
            // skipped.
            FindChangesForBaseplans();
            XElement serverBPs = serverRoot.Elements().FirstOrDefault(e => e.Name == BasePlans);
            if (serverBPs == null)
            {
                serverBPs = new XElement(BasePlans);
                serverRoot.Add(serverBPs);
            }
            IEnumerable<XElement> baseplans = serverBPs.Elements();
            foreach (ElementValueChanged element in _delete)
            {
                XElement foundClient = baseplans.FindByGuid(element.Guid);
                if (foundClient == null)
                {
                    continue;
                }
                foundClient.Remove();
            }
            foreach (InsertElement element in _insert)
            {
                serverBPs.Add(element.XElement);
            }
            foreach (ElementValueChanged element in _update)
            {
                if (String.IsNullOrEmpty(element.Guid))
                {
                    serverRoot.SetAttributeValue(element.AttributeName, element.AttributeValue);
                    continue;
                }
                XElement updatedBp = baseplans.FindByGuid(element.Guid);
                if (updatedBp == null)
                {
                    continue;
                }
                updatedBp.SetAttributeValue(element.AttributeName, element.AttributeValue);
            }
        }

        private void ReplaceCalendar(XElement serverRoot, XElement currentRoot)
        {
            // Only the first cal element on each side is used.
            XElement serverCal = serverRoot.Elements(Calendar).FirstOrDefault();
            XElement currentCal = currentRoot.Elements(Calendar).FirstOrDefault();
            if (serverCal == null && currentCal == null)
            {
                return;
            }
            // When the client has no calendar but the server has one, the server's is removed and
            // the AddAfterSelf call with null adds nothing, so the plan ends up without a
            // calendar.
            serverCal?.Remove();
            // The client calendar is copied in as the last child of the server root, so its
            // position among the root's children can change.
            serverRoot.Elements().Last().AddAfterSelf(currentCal);
        }

        #endregion

        #region Методы для удаления, вставки, обновления элементм таблицы задач из XML

        /// <summary>
        /// Удаляет удалённые задачи из серверной версии плана
        /// </summary>
        /// <param name="serverWorks">задачи с сервера</param>
        private void DeleteXElements(IEnumerable<XElement> serverWorks)
        {
            foreach (ElementValueChanged elementForDelete in _delete)
            {
                // An entry without ParentGuid is a whole task missing from the client; it is
                // removed together with every descendant found through parentid links. An entry is
                // skipped when the server no longer has that task.
                if (string.IsNullOrEmpty(elementForDelete.ParentGuid))
                {
                    XElement source = serverWorks.FindByGuid(elementForDelete.Guid);
                    if (source == null) continue;
                    string taskGuid = source.GetGuid();
                    List<XElement> workWithChild = GetWorkWithChild(serverWorks, taskGuid);
                    foreach (XElement element in workWithChild)
                    {
                        element.Remove();
                    }
                }
                else
                {
                    // An entry with ParentGuid is a child element of a task, such as a user right,
                    // and is looked up only inside that task; if the task or the element is gone,
                    // nothing happens.
                    XElement parent = serverWorks.FindByGuid(elementForDelete.ParentGuid);
                    var source = parent?.Elements().FindByGuid(elementForDelete.Guid);
                    if (source == null) continue;
                    source.Remove();
                }
            }
        }

        /// <summary>
        /// Вставляет новые задачи в сервесную версию плана
        /// </summary>
        /// <param name="serverRoot">Сервесная версия файла</param>
        /// <param name="serverWorks">Серверные задачи</param>
        private void InsertXElements(XElement serverRoot, IEnumerable<XElement> serverWorks)
        {
            // For Work entries ParentElementGuid holds the guid of the task that came just before
            // the new one in the client's document, and it is set only for nested tasks. Top-level
            // new tasks carry null and are appended to the end of the first items element;
            // UpdatePositionWorksOnList later moves every child next to its parent.
            foreach (InsertElement insertElement in _insert)
            {
                switch (insertElement.Type)
                {
                    case XElementType.Work:
                        if (insertElement.ParentElementGuid == null)
                        {
                            //Новый элемент верхнего уровня
                            serverRoot.Elements(TaskItems).First().Add(insertElement.XElement);
                        }
                        else if (serverWorks.SingleOrDefault(w => w.GetGuid() == insertElement.XElement.GetParentId()) != null)
                        {
                            //Вставка в подразделы только если раздел есть.
                            XElement element =
                                    serverWorks.SingleOrDefault(
                                                                w =>
                                                                (string)w.Attribute(GuidId) == insertElement.ParentElementGuid);
                            // A nested task is placed only when its own parent (from its parentid)
                            // is on the server; when it is not, neither branch runs and the task
                            // is not added. SingleOrDefault throws if the server holds two tasks
                            // with the same guid.
                            if (element != null)
                            {
                                element.AddAfterSelf(insertElement.XElement);
                            }
                            else
                            {
                                //Добавляем на верхний уровень. Возможно старый раздел перенесли и новый ещё не сохранили
                                serverRoot.Elements(TaskItems).First().Add(insertElement.XElement);
                            }
                        }

                        break;
                    // User rights are matched inside the owning task by uid and attached documents
                    // by id, so an entry the server already has becomes attribute updates instead
                    // of a second copy.
                    case XElementType.UserRight:
                        UpdateUserRightOrAttachedDocXElement(XmlMerge.Uid, serverWorks, insertElement);
                        break;
                    case XElementType.AttachDoc:
                        UpdateUserRightOrAttachedDocXElement(XmlMerge.Id, serverWorks, insertElement);
                        break;

                    // Any other child element of a task is added inside the task named by
                    // ParentElementGuid, and dropped if that task is no longer on the server.
                    default:
                        if (insertElement.ParentElementGuid == null)
                        {
                            serverRoot.Elements(TaskItems).First().Add(insertElement.XElement);
                        }
                        else
                        {
                            XElement parentElement = serverWorks.FindByGuid(insertElement.ParentElementGuid);
                            if (parentElement != null)
                            {
                                parentElement.Add(insertElement.XElement);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Обновляет задачи в серверной версии
        /// </summary>
        /// <param name="serverWorks">задачи на сервере</param>
        private void UpdateXElements(IEnumerable<XElement> serverWorks)
        {
            // First pass: every attribute change except parentid. Changes to order are skipped
            // here because UpdateSortOrderXElements renumbers all tasks at the end of MergeTasks.
            foreach (ElementValueChanged updateElement in _update.Where(u => u.AttributeName != ParentId))
            {
                XElement source;
                switch (updateElement.AttributeName)
                {
                    case SortOrder:
                        continue;
                    // After the client's predecessor list is copied, each predecessor that in turn
                    // lists this task drops it, so two tasks never wait on each other.
                    case PredecessorGuids:
                        source = serverWorks.FindByGuid(updateElement.Guid);
                        if (source == null)
                        {
                            continue;
                        }
                        source.SetAttributeValue(updateElement.AttributeName, updateElement.AttributeValue);
                        CheckPredecessors(serverWorks, source);
                        continue;

                    default:
                        // With ParentGuid set, the change belongs to a child element of a task,
                        // such as a user right, and is looked up inside that task; otherwise it is
                        // an attribute of the task itself.
                        source = updateElement.ParentGuid == null
                                         ? serverWorks.FindByGuid(updateElement.Guid)
                                         : serverWorks.FindByGuid(updateElement.ParentGuid)?.Elements().
                                                 FindByGuid(updateElement.Guid);

                        if (source != null)
                        {
                            source.SetAttributeValue(updateElement.AttributeName,
                                                     updateElement.AttributeValue);
                        }
                        break;
                }
            }

            // Second pass, after all other attributes are set: parent changes, which also move the
            // task with its whole subtree in the document.
            foreach (ElementValueChanged updateElement in _update.Where(u => u.AttributeName == ParentId))
            {
                XElement source = updateElement.ParentGuid == null
                                          ? serverWorks.FindByGuid(updateElement.Guid)
                                          : serverWorks.FindByGuid(updateElement.ParentGuid).Elements().
                                                  FindByGuid(updateElement.Guid);
                if (source == null)
                {
                    continue;
                }
                source.SetAttributeValue(updateElement.AttributeName, updateElement.AttributeValue);
                // Example: the client moves A under B while the server still has B under A. B's
                // parentid is cleared, so B becomes top-level and the parentid walk in
                // GetWorkWithChild does not go round in a circle.
                PreventRecursiveParentTasks(serverWorks, source);

                // GetParentId now returns the new parent. When that parent is on the server, the
                // task and its descendants are detached and reinserted after the last element that
                // GetWorkWithChild lists for the parent's subtree, which no longer contains the
                // detached ones.
                XElement parent = serverWorks.FindByGuid(source.GetParentId());
                if (parent != null)
                {
                    List<XElement> removedTask = GetWorkWithChild(serverWorks, source.GetGuid());
                    foreach (XElement element in removedTask)
                    {
                        element.Remove();
                    }

                    GetWorkWithChild(serverWorks, parent.GetGuid()).Last().AddAfterSelf(removedTask);
                    // The moved task is recorded so that ReorderWorks later also sorts its new
                    // parent's children into the client's order.
                    if (!_elementsSortChanged.Contains(source))
                    {
                        _elementsSortChanged.Add(source);
                    }
                }
                else
                {
                    // No parent on the server, for example a task moved to the top level. The node
                    // before the task is saved before removal, then the walk goes back to the
                    // nearest earlier task at level 0. A whitespace text node ends that walk at
                    // once, and then the subtree goes before the first task.
                    XNode previousNode = source.PreviousNode;
                    List<XElement> removedTask = GetWorkWithChild(serverWorks, source.GetGuid());
                    foreach (XElement element in removedTask)
                    {
                        element.Remove();
                    }

                    parent = FindPreviousNode(previousNode, 0);
                    if (parent == null)
                    {
                        serverWorks.First().AddBeforeSelf(removedTask);
                    }
                    else
                    {
                        GetWorkWithChild(serverWorks, parent.GetGuid()).Last().AddAfterSelf(removedTask);
                        // The top-level task it now follows is recorded, so the children of its
                        // parent are later sorted into the client's order.
                        if (!_elementsSortChanged.Contains(parent))
                        {
                            _elementsSortChanged.Add(parent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for server tasks that are the new parent of updatedElement and at the same time
        /// have updatedElement as their parent. Their parentid is set to an empty value, which
        /// GetWorkChild treats as top level.
        /// </summary>
        private static void PreventRecursiveParentTasks(IEnumerable<XElement> serverWorks, XElement updatedElement)
        {
            foreach (XElement item in
                     serverWorks.Where(
                                       item =>
                                       item.Attribute(GuidId).Value == updatedElement.Attribute(ParentId).Value &&
                                       (string)item.Attribute(ParentId) == updatedElement.Attribute(GuidId).Value))
            {
                item.SetAttributeValue(ParentId, string.Empty);
            }
        }

        #endregion

        #region Методы описывающие расчет порядка задач (реоодернг - переодоцевание)

        /// <summary>
        ///     Рекурсивный метод проверки порядка задач у серверной и клиентских версий
        /// </summary>
        /// <param name="serverWorks">Задчи с сервера</param>
        /// <param name="currentWorks">Задачи у клиента</param>
        /// <param name="parentGuids"></param>
        public void ReorderWorks(IEnumerable<XElement> serverWorks, IEnumerable<XElement> currentWorks, List<string> parentGuids = null, List<XElement> sortChanged = null)
        {
            // Without explicit parent guids, the parents to sort are the distinct parents of the
            // tasks in _elementsSortChanged. Any sortChanged passed in is added to that field and
            // stays there after this call, so it also affects later calls.
            IEnumerable<string> parentsList = parentGuids ?? GetParentsForOrder();

            if (sortChanged != null)
            {
                this._elementsSortChanged.AddRange(sortChanged);
            }

            foreach (string parentId in parentsList)
            {
                ReorderWork(serverWorks, currentWorks, parentId);
            }
        }

        /// <summary>
        /// Sorts the server children of one parent into the client's order. Children are matched by
        /// guid and each is moved together with all its descendants. parentId null means the top
        /// level.
        /// </summary>
        public void ReorderWork(IEnumerable<XElement> serverWorks, IEnumerable<XElement> currentWorks, string parentId)
        {
            List<XElement> serverChildWork = GetWorkChild(serverWorks, parentId);
            List<XElement> currentChildWork = GetWorkChild(currentWorks, parentId);

            foreach (var element in currentChildWork)
            {
                var elementGuid = element.GetGuid();
                var serverElement = serverChildWork.FindByGuid(elementGuid);
                // Aborts for this parent when a client child is missing on the server and is
                // itself a recorded task.
                if (serverElement == null && _elementsSortChanged.FirstOrDefault(e => e.GetGuid() == element.GetGuid()) != null)
                {
                    return;
                }
            }

            // Client children the server lacks are removed from the client tree itself, so both
            // lists now hold only shared tasks plus any tasks only the server has. With a single
            // child on either side there is nothing to sort.
            currentChildWork = GetClearCurrentChildWork(serverChildWork, currentChildWork, currentWorks, parentId);
            if (serverChildWork.Count == 1 || currentChildWork.Count == 1)
            {
                return;
            }

            // Example: client [C, A, B], server [A, B, C]. At i = 0, C is at server index 2, so
            // C's subtree is detached and put before A, giving [C, A, B]. After the list is
            // rebuilt, A and B are already in place. Since earlier positions already match the
            // client, each client child is found at server index i or later.
            for (var i = 0; i < currentChildWork.Count; i++)
            {
                string guidCurrentElement = currentChildWork[i].GetGuid();
                XElement serverXElement = serverChildWork.FindByGuid(guidCurrentElement);
                int serverIndex = serverChildWork.IndexOf(serverXElement);
                if (i != serverIndex)
                {
                    var workWithChild = this.GetWorkWithChild(serverWorks, serverXElement.GetGuid());
                    Helper.Log("ReorderWork :: удаляем количество задач = " + workWithChild.Count);
                    foreach (var element in workWithChild)
                    {
                        element.Remove();
                    }
                    Helper.Log("ReorderWork :: удалили");
                    Helper.Log("ReorderWork :: вставляем количество задач =" + workWithChild.Count);
                    if (i < serverIndex)
                    {
                        // The moved subtree goes in front of the server child that now stands at
                        // position i.
                        var neededElement =
                                serverWorks.FirstOrDefault(
                                                           w =>
                                                           w.GetGuid() == serverChildWork[i].GetGuid());
                        if (neededElement == null)
                        {
                            Helper.Log("ReorderWork :: не удалось найти задачу до которой необходимо вставить");
                            throw new Exception("не удалось найти задачу до которой необходимо вставить");
                        }
                        neededElement.AddBeforeSelf(workWithChild);
                    }
                    else
                    {
                        var neededElement =
                                serverWorks.FirstOrDefault(
                                                           w => w.GetGuid() == serverChildWork[serverIndex].GetGuid());

                        if (neededElement == null)
                        {
                            Helper.Log("ReorderWork :: не удалось найти задачу после которой необходимо вставить");
                            throw new Exception("не удалось найти задачу до которой необходимо вставить");
                        }
                        neededElement.AddAfterSelf(workWithChild);
                    }
                    Helper.Log("ReorderWork :: вставили");
                    // The snapshot is rebuilt after every move, since the detach and insert shift
                    // the server indexes.
                    serverChildWork = GetWorkChild(serverWorks, parentId);
                }
            }
        }

        /// <summary>
        /// Removes from the client tree each client child that the server does not have, found
        /// again in currentWorks by guid, then returns the rebuilt child list. Only the child
        /// element is removed; its descendants stay in the client tree. This changes currentRoot,
        /// which later sections read only outside the task list.
        /// </summary>
        private List<XElement> GetClearCurrentChildWork(List<XElement> serverChildWork, List<XElement> currentChildWork, IEnumerable<XElement> currentWorks, string parentId)
        {
            foreach (var element in currentChildWork)
            {
                var elementGuid = element.GetGuid();
                var serverElement = serverChildWork.FindByGuid(elementGuid);
                if (serverElement == null)
                {
                    var currentElement = currentWorks.FirstOrDefault(c => c.GetGuid() == elementGuid);
                    currentElement.Remove();
                }
            }
            return this.GetWorkChild(currentWorks, parentId);
        }

        /// <summary>
        /// Distinct parent ids of the recorded tasks, in the order they were first seen; top-level
        /// tasks contribute their GetParentId value once.
        /// </summary>
        public List<string> GetParentsForOrder()
        {
            var parentsList = new List<string>();
            foreach (var xElement in this._elementsSortChanged)
            {
                var parentId = xElement.GetParentId();
                if (!parentsList.Contains(parentId))
                {
                    parentsList.Add(parentId);
                }
            }
            return parentsList;
        }

        /// <summary>
        /// Walks the task tree from the top (both tasks null) or from a given pair of matching
        /// server and client tasks. At each level it moves only the children recorded in
        /// _elementsSortChanged that are out of place, then goes down into each child. Client
        /// children that the server does not have are first removed from the client tree.
        /// </summary>
        public void ReorderWork2(IEnumerable<XElement> serverWorks, IEnumerable<XElement> currentWorks, XElement serverWork = null, XElement currentWork = null)
        {
            List<XElement> serverChildWork = GetWorkChild(serverWorks, serverWork != null ? serverWork.GetGuid() : null);
            List<XElement> currentChildWork = GetWorkChild(currentWorks, currentWork != null ? currentWork.GetGuid() : null);

            foreach (var element in currentChildWork)
            {
                var elementGuid = element.GetGuid();
                var serverElement = serverChildWork.FindByGuid(elementGuid);
                if (serverElement == null)
                {
                    var currentElement = currentWorks.FirstOrDefault(c => c.GetGuid() == elementGuid);
                    currentElement.Remove();
                }
            }

            currentChildWork = GetWorkChild(currentWorks, currentWork != null ? currentWork.GetGuid() : null);

            // A level with a single child on one side cannot be out of order, so the walk only
            // goes down into the matching child, if there is one, and ends.
            if (serverChildWork.Count == 1 && currentChildWork.Count == 1)
            {
                var serverChild = serverChildWork[0];
                var currentChild = currentChildWork[0];
                if (serverChild.GetGuid() == currentChild.GetGuid())
                {
                    this.ReorderWork2(serverWorks, currentWorks, serverChild, currentChild);
                }
                return;
            }

            if (serverChildWork.Count == 1)
            {
                var server = serverChildWork[0];
                var currentElement = currentChildWork.FirstOrDefault(c => c.GetGuid() == server.GetGuid());
                if (currentElement != null)
                {
                    this.ReorderWork2(serverWorks, currentWorks, server, currentElement);
                }
                return;
            }

            if (currentChildWork.Count == 1)
            {
                var current = currentChildWork[0];
                var server = serverChildWork.FirstOrDefault(s => s.GetGuid() == current.GetGuid());
                if (server != null)
                {
                    this.ReorderWork2(serverWorks, currentWorks, server, current);
                }
                return;
            }

            foreach (var element in currentChildWork)
            {
                var elementGuid = element.GetGuid();
                var serverElement = serverChildWork.FindByGuid(elementGuid);
                if (serverElement == null && _elementsSortChanged.FirstOrDefault(e => e.GetGuid() == element.GetGuid()) != null)
                {
                    return;
                }
            }

            for (var i = 0; i < currentChildWork.Count; i++)
            {
                var current = currentChildWork[i];

                string guidCurrentElement = current.GetGuid();
                var xElement = serverChildWork.FindByGuid(guidCurrentElement);

                // A child that is not recorded keeps its server position, and only its own
                // children are visited.
                if (_elementsSortChanged.FirstOrDefault(e => e.GetGuid() == current.GetGuid()) == null)
                {
                    this.ReorderWork2(serverWorks, currentWorks, xElement, current);
                    continue;
                }

                var serverIndex = serverChildWork.IndexOf(xElement);

                if (i == serverIndex)
                {
                    this.ReorderWork2(serverWorks, currentWorks, xElement, current);
                    continue;
                }
                
                // Same move as in ReorderWork: the recorded child is detached with its descendants
                // and put before the server child at position i.
                var workWithChild = this.GetWorkWithChild(serverWorks, xElement.GetGuid());
                Helper.Log("ReorderWork :: удаляем количество задач = " + workWithChild.Count);
                foreach (var element in workWithChild)
                {
                    element.Remove();
                }
                Helper.Log("ReorderWork :: удалили");
                Helper.Log("ReorderWork :: вставляем количество задач =" + workWithChild.Count);
                if (i < serverIndex)
                {
                    var neededElement =
                            serverWorks.FirstOrDefault(
                                                       w =>
                                                       w.GetGuid() == serverChildWork[i].GetGuid());
                    if (neededElement == null)
                    {
                        Helper.Log("ReorderWork :: не удалось найти задачу до которой необходимо вставить");
                        throw new Exception("не удалось найти задачу до которой необходимо вставить");
                    }
                    neededElement.AddBeforeSelf(workWithChild);
                }
                else
                {
                    var neededElement =
                            serverWorks.FirstOrDefault(
                                                       w => w.GetGuid() == serverChildWork[serverIndex].GetGuid());

                    if (neededElement == null)
                    {
                        Helper.Log("ReorderWork :: не удалось найти задачу после которой необходимо вставить");
                        throw new Exception("не удалось найти задачу до которой необходимо вставить");
                    }
                    neededElement.AddAfterSelf(workWithChild);
                }
                Helper.Log("ReorderWork :: вставили");
                // After a move the server list is rebuilt for the same parent, and the walk goes
                // on into the moved child's own children.
                serverChildWork = this.GetWorkChild(serverWorks, serverWork != null ? serverWork.GetGuid() : null);
                this.ReorderWork2(serverWorks, currentWorks, xElement, current);
            }
        }

        /// <summary>
        /// Same tree walk as ReorderWork2, except that every out-of-place child is moved whether or
        /// not it was recorded, and a level with no children on either side ends the walk. Any
        /// exception is written to the log with its stack trace and then thrown again.
        /// </summary>
        public void ReorderWork(IEnumerable<XElement> serverWorks, IEnumerable<XElement> currentWorks, XElement serverWork = null, XElement currentWork = null)
        {
            try
            {
                List<XElement> serverChildWork = GetWorkChild(serverWorks, serverWork != null ? serverWork.GetGuid() : null);
                List<XElement> currentChildWork = GetWorkChild(currentWorks, currentWork != null ? currentWork.GetGuid() : null);

                foreach (var element in currentChildWork)
                {
                    var elementGuid = element.GetGuid();
                    var serverElement = serverChildWork.FindByGuid(elementGuid);
                    if (serverElement == null)
                    {
                        var currentElement = currentWorks.FirstOrDefault(c => c.GetGuid() == elementGuid);
                        currentElement.Remove();
                    }
                }

                currentChildWork = GetWorkChild(currentWorks, currentWork != null ? currentWork.GetGuid() : null);
                // No children on either side: this branch of the tree is finished.
                if (serverChildWork.Count == 0 && currentChildWork.Count == 0)
                {
                    return;
                }
                // Single children are not sorted; the walk only goes down into a pair that has the
                // same guid on both sides.
                if (serverChildWork.Count == 1 && currentChildWork.Count == 1)
                {
                    var serverChild = serverChildWork[0];
                    var currentChild = currentChildWork[0];
                    if (serverChild.GetGuid() == currentChild.GetGuid())
                    {
                        this.ReorderWork(serverWorks, currentWorks, serverChild, currentChild);
                    }
                    return;
                }

                if (serverChildWork.Count == 1)
                {
                    var server = serverChildWork[0];
                    var currentElement = currentChildWork.FirstOrDefault(c => c.GetGuid() == server.GetGuid());
                    if (currentElement != null)
                    {
                        this.ReorderWork(serverWorks, currentWorks, server, currentElement);
                    }
                    return;
                }

                if (currentChildWork.Count == 1)
                {
                    var current = currentChildWork[0];
                    var server = serverChildWork.FirstOrDefault(s => s.GetGuid() == current.GetGuid());
                    if (server != null)
                    {
                        this.ReorderWork(serverWorks, currentWorks, server, current);
                    }
                    return;
                }

                foreach (var element in currentChildWork)
                {
                    var elementGuid = element.GetGuid();
                    var serverElement = serverChildWork.FindByGuid(elementGuid);
                    // Stops this level when a client child is missing on the server and is a
                    // recorded task.
                    if (serverElement == null && _elementsSortChanged.FirstOrDefault(e => e.GetGuid() == element.GetGuid()) != null)
                    {
                        return;
                    }
                }

                for (var i = 0; i < currentChildWork.Count; i++)
                {
                    var current = currentChildWork[i];

                    string guidCurrentElement = current.GetGuid();
                    var xElement = serverChildWork.FindByGuid(guidCurrentElement);

                    if (xElement == null)
                    {
                        currentChildWork.Remove(current);
                        continue;
                    }

                    var serverIndex = serverChildWork.IndexOf(xElement);

                    // A child already at its client position is left in place and only its own
                    // children are visited.
                    if (i == serverIndex)
                    {
                        this.ReorderWork(serverWorks, currentWorks, xElement, current);
                        continue;
                    }

                    // The whole subtree is detached before it is inserted again, so each task
                    // keeps its descendants together.
                    var workWithChild = this.GetWorkWithChild(serverWorks, xElement.GetGuid());
                    Helper.Log("ReorderWork :: удаляем количество задач = " + workWithChild.Count);
                    foreach (var element in workWithChild)
                    {
                        element.Remove();
                    }
                    Helper.Log("ReorderWork :: удалили");
                    Helper.Log("ReorderWork :: вставляем количество задач =" + workWithChild.Count);
                    if (i < serverIndex)
                    {
                        var neededElement =
                                serverWorks.FirstOrDefault(
                                                           w =>
                                                           w.GetGuid() == serverChildWork[i].GetGuid());
                        if (neededElement == null)
                        {
                            Helper.Log("ReorderWork :: не удалось найти задачу до которой необходимо вставить");
                            throw new Exception("не удалось найти задачу до которой необходимо вставить");
                        }
                        neededElement.AddBeforeSelf(workWithChild);
                    }
                    else
                    {
                        var neededElement =
                                serverWorks.FirstOrDefault(
                                                           w => w.GetGuid() == serverChildWork[serverIndex].GetGuid());

                        if (neededElement == null)
                        {
                            Helper.Log("ReorderWork :: не удалось найти задачу после которой необходимо вставить");
                            throw new Exception("не удалось найти задачу до которой необходимо вставить");
                        }
                        neededElement.AddAfterSelf(workWithChild);
                    }
                    Helper.Log("ReorderWork :: вставили");
                    // Indexes have shifted, so the server child list is rebuilt before the next
                    // position is compared.
                    serverChildWork = GetWorkChild(serverWorks, serverWork != null ? serverWork.GetGuid() : null);
                    this.ReorderWork(serverWorks, currentWorks, xElement, current);
                }
            }
            catch (Exception ex)
            {
                // The log entry keeps the stack trace of the failure before the exception leaves
                // this method.
                Helper.Log("ReorderWork :: Reorder ошибка\r\n" + ex.StackTrace);
                throw ex;
            }
            
        }

        /// <summary>
        /// Поиск совпадаю по Уровню отступа, нужно для корректного поиска предыдущей задачи
        /// </summary>
        /// <param name="node">значение текущего элемента</param>
        /// <param name="level">уровень отступа</param>
        /// <returns></returns>
        private XElement FindPreviousNode(XNode node, int level)
        {
            // Walks back through preceding siblings until it meets a task with the given indent
            // level. It returns null at the start of the parent, or at the first node that is not
            // an element, such as a whitespace text node.
            var element = node as XElement;
            if (element == null)
            {
                return null;
            }
            if (element.GetIdentLevel() == level)
            {
                return element;
            }

            return this.FindPreviousNode(element.PreviousNode, level);
        }

        private XElement FindPreviousNodeForChild(XNode node, int level, string guidid)
        {
            // Same backward walk as FindPreviousNode, but the task must also have the given parent
            // id.
            var element = node as XElement;
            if (element == null)
            {
                return null;
            }
            if (element.GetIdentLevel() == level && element.GetParentId() == guidid)
            {
                return element;
            }

            return this.FindPreviousNodeForChild(element.PreviousNode, level, guidid);
        }

        private List<XElement> GetWorkWithChild(IEnumerable<XElement> elements, string guid)
        {
            // Returns the task with this guid, followed by the subtree of each of its children in
            // turn, depth first, with children taken by parentid in enumeration order. Example: A
            // with children B and C, and D under B, gives [A, B, D, C]. The list follows parentid
            // links, not document position, and those links must not form a loop because the
            // recursion follows them.
            var returnedElement = new List<XElement>();
            var source = elements.FindByGuid(guid);
            returnedElement.Add(source);
            var parentElements = elements.Where(e => e.Attribute(ParentId) != null && e.Attribute(ParentId).Value == guid);
            foreach (XElement el in parentElements)
            {
                returnedElement.AddRange(GetWorkWithChild(elements, el.Attribute(GuidId).Value));
            }
            return returnedElement;
        }

        private List<XElement> GetWorkChild(IEnumerable<XElement> elements, string parentGuid)
        {
            // Direct children of parentGuid in enumeration order. A null parentGuid selects the
            // top-level tasks, that is, those whose parent id is null or empty.
            return parentGuid == null
                           ? elements.Where(e => string.IsNullOrEmpty(e.GetParentId())).ToList()
                           : elements.Where(e => e.GetParentId() == parentGuid).ToList();
        }

        private void UpdateSortOrderXElements(IEnumerable<XElement> serverWorks)
        {
            // Renumbers order as 1, 2, 3 and so on in document order; every task must already have
            // an order attribute, since reading Value throws when it is missing.
            int i = 1;
            foreach (XElement work in serverWorks)
            {
                work.Attribute(SortOrder).Value = i.ToString();
                ++i;
            }
        }

        #endregion

        #region Методы, используемые при слиянии серверной и клиентской версии

        /// <summary>
        /// Обновление элементов с потомком
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="works"></param>
        /// <param name="insertElement"></param>
        private void UpdateUserRightOrAttachedDocXElement(string tag, IEnumerable<XElement> works, InsertElement insertElement)
        {
            // Finds the owning task by guidid, then an entry with the same uid or id inside it. A
            // new entry is added to the task. An existing one is diffed against the inserted one,
            // which appends to _update while InsertXElements is still looping over _insert. If the
            // task is not on the server, the entry is dropped.
            XElement parent = works.SingleOrDefault(w => (string)w.Attribute(XmlMerge.GuidId) == insertElement.ParentElementGuid);
            if (parent != null)
            {
                string id = (string)insertElement.XElement.Attribute(tag);
                XElement source = parent.Elements().SingleOrDefault(w => (string)w.Attribute(tag) == id);
                if (source == null)
                {
                    parent.Add(insertElement.XElement);
                    return;
                }
                // The server entry takes the place of source here, so each client attribute that
                // differs from it becomes an update keyed by its guidid inside the task.
                CompareTwoXElementAttributesByParentGuid(source, insertElement.XElement, parent.Attribute(XmlMerge.GuidId).Value);
            }
        }

        /// <summary>
        ///  Находит отличия в задачах
        /// </summary>
        /// <param name="sourceRoot">исходный файл</param>
        /// <param name="currentRoot">текущий файл</param>
        private void FindChangesForTasks(XElement sourceRoot, XElement currentRoot)
        {
            List<XElement> sourceElements = sourceRoot.Elements(TaskItems).Elements("w").ToList();
            List<XElement> currentElements = currentRoot.Elements(TaskItems).Elements("w").ToList();

            // The client added the first tasks to a plan whose source had none: every client task
            // becomes an insert with no neighbour, and no order comparison is needed.
            if (!sourceElements.Any() && currentElements.Any())
            {
                foreach (XElement element in currentElements)
                {
                    _insert.Add(new InsertElement(XElementType.Work, element, null));
                }

                return;
            }

            if (sourceElements.Any() || currentElements.Any())
            {
                XElement previousXElement = null;
                foreach (XElement element in currentElements)
                {
                    string currentElementGuid = element.GetGuid();
                    // SingleOrDefault throws if the source holds two tasks with the same guid.
                    XElement sourceElement = sourceElements.SingleOrDefault(w => w.GetGuid() == currentElementGuid);
                    if (sourceElement == null)
                    {
                        XAttribute parentId = element.Attribute(ParentId);
                        string parent = null;
                        string previous = null;
                        if (parentId != null)
                        {
                            parent = element.GetParentId();
                        }

                        // previousXElement is the task just before this one in the client
                        // document, whatever its level. Only nested new tasks keep it;
                        // InsertXElements then puts them right after that task on the server.
                        if (!string.IsNullOrEmpty(parent) && previousXElement != null)
                        {
                            previous = previousXElement.GetGuid();
                        }

                        _insert.Add(new InsertElement(XElementType.Work, element, previous));
                        
                    }
                    else
                    {
                        // Tasks present on both sides are diffed for attributes and child
                        // elements.
                        CompareTwoWorkXElement(sourceElement, element);                        
                    }
                    previousXElement = element;
                }


                // Source tasks missing in the client become deletes without ParentGuid, which
                // DeleteXElements treats as whole tasks removed with their descendants.
                foreach (XElement element in sourceElements)
                {
                    string guid = (string)element.Attribute(GuidId);
                    if (currentElements.SingleOrDefault(w => w.GetGuid() == guid) == null)
                    {
                        _delete.Add(new ElementValueChanged { Guid = guid });
                    }
                }
            }
            if (currentElements.Any())
            {
                CompareWorksOrder(sourceElements, currentElements);
            }
        }

        /// <summary>
        /// Проверяет блоки на изменение между исходной и текущей версиями
        /// </summary>
        /// <param name="sourceRoot">исходная версия</param>
        /// <param name="currentRoot">текущая версия</param>
        /// <param name="elementDesc">описание элемента (аля <key><string /></key>)</param>
        /// <returns></returns>
        private bool CheckMerginElementOnChanges(XElement sourceRoot, XElement currentRoot, string elementDesc)
        {
            // Compares the first element with the given name in source and in current. Example:
            // source has a cal element and current has none, which gives true; both missing gives
            // false; both present gives true only if their serialized text differs.
            XElement sourceBaseplans = sourceRoot.Elements(elementDesc).FirstOrDefault();
            XElement currentBaseplans = currentRoot.Elements(elementDesc).FirstOrDefault();
            if (sourceBaseplans == null && currentBaseplans == null)
            {
                return false;
            }
            if (sourceBaseplans == null || currentBaseplans == null)
            {
                return true;
            }
            if (sourceBaseplans.ToString() != currentBaseplans.ToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///     Определение сортировки между текущими задачами и задачами из исходника
        /// </summary>
        /// <param name="sourceWorks">Задачи из исходной версии</param>
        /// <param name="currentWorks">Задачи из текущей версии</param>
        private void CompareWorksOrder(IEnumerable<XElement> sourceWorks, IEnumerable<XElement> currentWorks, string parentGuid = null)
        {
            // Walks the client tree level by level from the top. For each client child that also
            // exists in source, it first checks that child's own children. It then compares the
            // child's index in the client child list with its index in the source child list.
            List<XElement> sourceChildWork = GetWorkChild(sourceWorks, parentGuid);
            List<XElement> currentChildWork = GetWorkChild(currentWorks, parentGuid);

            foreach (var element in currentChildWork)
            {
                var currentGuid = element.GetGuid();
                var sourceElement = sourceChildWork.FindByGuid(currentGuid);
                if (sourceElement == null)
                {
                    continue;
                }
                CompareWorksOrder(sourceWorks, currentWorks, sourceElement.GetGuid());
                // Indexes count every child of the level, including added and deleted ones.
                // Example: source [A, B], client [N, A, B]: A is at index 1 in the client and 0 in
                // source, so A is recorded and its parent's children are later reordered.
                var currentElementIndex = currentChildWork.IndexOf(element);
                var sourceIndexOfMatch = sourceChildWork.IndexOf(sourceElement);

                if (currentElementIndex == sourceIndexOfMatch)
                {
                    continue;
                }

                // Only the first mismatch on a level is recorded, because ReorderWork sorts all
                // children of that parent at once.
                _elementsSortChanged.Add(element);
                break;
            }
        }

        /// <summary>
        ///     Получает список аттрибутов, отличия в которых необходимо отловить
        /// </summary>
        /// <param name="source"></param>
        /// <param name="current"></param>
        private void CompareTwoWorkXElement(XElement source, XElement current)
        {
            // Identical serialized tasks have nothing to diff.
            if (source.ToString(SaveOptions.DisableFormatting) == current.ToString(SaveOptions.DisableFormatting))
            {
                return;
            }
            CompareTwoXElementAttributesByParentGuid(source, current);

            // Child elements are matched by uid for user rights, id for attached documents and
            // guidid for everything else. Unmatched client children become inserts with this
            // task's guid as ParentElementGuid; matched ones are diffed with the task's guid as
            // ParentGuid.
            foreach (XElement element in current.Elements())
            {
                XElement foundElement;
                XElementType type;

                if (element.Name == UserRight)
                {
                    type = XElementType.UserRight;
                    string uid = (string)element.Attribute(Uid);
                    // ReSharper disable once PossibleNullReferenceException
                    foundElement = source.Elements().FirstOrDefault(w => (string)w.Attribute(Uid) == uid);
                }
                else if (element.Name == AttachedDocument)
                {
                    type = XElementType.AttachDoc;
                    string id = (string)element.Attribute(Id);
                    foundElement = source.Elements().FirstOrDefault(w => (string)w.Attribute(Id) == id);
                }
                else
                {
                    type = XElementType.Other;
                    string guid = (string)element.Attribute(GuidId);
                    foundElement = source.Elements().FirstOrDefault(w => (string)w.Attribute(GuidId) == guid);
                }

                if (foundElement == null)
                {
                    _insert.Add(new InsertElement(type, element, current.Attribute(GuidId).Value));
                }
                else
                {
                    CompareTwoXElementAttributesByParentGuid(foundElement, element, source.Attribute(GuidId).Value);
                }
            }

            foreach (XElement element in source.Elements())
            {
                // Source children whose guidid no longer appears among the client's children of
                // this task become deletes scoped to this task through ParentGuid.
                string guid = (string)element.Attribute(GuidId);
                if (current.Elements().FirstOrDefault(w => (string)w.Attribute(GuidId) == guid) == null)
                {
                    _delete.Add(new ElementValueChanged { Guid = guid, ParentGuid = source.GetGuid() });
                }
            }
        }

        /// <summary>
        /// Отлавливает изменения в аттрибутах
        /// </summary>
        /// <param name="source"></param>
        /// <param name="current"></param>
        /// <param name="parentGuid">гуид родительской задачи</param>
        private void CompareTwoXElementAttributesByParentGuid(XElement source, XElement current, string parentGuid = null)
        {
            // Only attributes on the client element are checked, so an attribute that exists only
            // in source gives no change. guidid, order, tid and level are skipped; order and level
            // are recomputed at the end of MergeTasks.
            string markedGuid = source.Attribute(GuidId).Value;
            foreach (XAttribute attribute in current.Attributes().Where(attr => !_exceptionAttributes.Contains(attr.Name.ToString())))
            {
                XAttribute sourceAttribute = source.Attribute(attribute.Name);
                // A new attribute with an empty value counts as no change; a new non-empty one is
                // compared against null and becomes an update.
                if (sourceAttribute == null && string.IsNullOrEmpty(attribute.Value))
                {
                    continue;
                }
                // ReSharper disable once PossibleNullReferenceException
                if (attribute.Value != (string)sourceAttribute)
                {
                    // The update is keyed by the source element's guidid, with parentGuid telling
                    // the apply step to look inside that task.
                    _update.Add(new ElementValueChanged { Guid = markedGuid, AttributeName = attribute.Name.ToString(), AttributeValue = attribute.Value, ParentGuid = parentGuid });
                }
            }
        }

        /// <summary>
        /// Проверка предшественников
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="element"></param>
        private void CheckPredecessors(IEnumerable<XElement> elements, XElement element)
        {
            // Example: the client makes A depend on B while B lists A. B's list loses A and is
            // written back comma-joined, so the client's link on A is the one kept.
            foreach (string predcessorsGuid in element.GetPredcessorsList())
            {
                XElement predecessor = elements.FirstOrDefault(e => e.GetGuid() == predcessorsGuid);

                if (predecessor == null)
                {
                    continue;
                }

                List<string> predecessorGuids = predecessor.GetPredcessorsList();
                if (predecessorGuids.Contains(element.GetGuid()))
                {
                    if (predecessorGuids.Remove(element.GetGuid()))
                    {
                        predecessor.SetAttributeValue(PredecessorGuids, GetStringFromList(predecessorGuids));
                    }
                }
            }
        }

        private void CheckPredecessors(IEnumerable<XElement> elements)
        {
            // Only tasks that have a parent and also have predecessors are checked, and each check
            // also climbs from the task to its parent and further up.
            IEnumerable<XElement> children = elements.Where(e => e.GetParentId() != null && e.HasPredcessors());
            foreach (XElement child in children)
            {
                CheckPredecessor(elements, child);
            }
        }

        private void CheckPredecessor(IEnumerable<XElement> elements, XElement element)
        {
            // The climb stops at a null element, which is what the lookup below returns when a
            // parent is not on the server.
            if (element == null)
            {
                return;
            }
            string parentId = element.GetParentId();
            if (parentId == null)
            {
                return;
            }

            // A task must not wait on its own ancestor. If the parent is in the predecessor list
            // it is dropped and the start time falls back to the preferred start time "pst", or
            // stays as it is when there is none.
            List<string> predecessors = element.GetPredcessorsList();
            if (predecessors.Contains(parentId))
            {
                if (predecessors.Remove(parentId))
                {
                    element.SetAttributeValue(PredecessorGuids, GetStringFromList(predecessors));
                    element.SetAttributeValue(StartTime, (string)element.Attribute(PreferredStartTime) ?? (string)element.Attribute(StartTime));
                }
            }
            // The parent is then checked against its own parent, so the whole chain up to a
            // top-level task is visited.
            XElement parent = elements.FirstOrDefault(e => e.GetGuid() == parentId);

            CheckPredecessor(elements, parent);
        }

        private string GetStringFromList(IEnumerable<string> list)
        {
            // Joins the items with commas: [a, b] gives "a,b", and an empty list gives an empty
            // value.
            string value = string.Empty;
            foreach (string guid in list)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value += ",";
                }

                value += guid;
            }
            return value;
        }

        private void UpdatePositionWorksOnList(IEnumerable<XElement> works)
        {
            // Example: [A, B, D, C] with B and C under A and D under B. At A, B and C are detached
            // and put back right after A, giving [A, B, C, D]. At B, D is put right after B,
            // giving [A, B, D, C]. Since a parent is handled before the children placed after it,
            // each subtree in this example ends up directly below its parent.
            foreach (XElement work in works)
            {
                List<XElement> children = GetWorkChild(works, work.GetGuid());

                if (children.Count == 0)
                {
                    continue;
                }

                foreach (XElement child in children)
                {
                    child.Remove();
                }
                work.AddAfterSelf(children);
            }
        }

        private void UpdateIndentLevel(IEnumerable<XElement> works, int level = 0, string guid = null)
        {
            // Depth first from the top level: top-level tasks get level 0, their children 1, and
            // so on. Tasks whose parent is not on the server are never reached and keep their old
            // level.
            foreach (XElement work in GetWorkChild(works, guid))
            {
                work.SetAttributeValue(IndentLevel, level);
                UpdateIndentLevel(works, level + 1, work.GetGuid());
            }
        }

        #endregion

        #region Для работы с различными тэгами

        private void MergeSettings(XElement serverRoot, XElement sourceRoot, XElement currentRoot)
        {
            // Settings (urps) are merged only when that group differs between source and current.
            // CompareTwoPlanXElement fills the lists from the whole roots, and entries are then
            // matched to the server's urps children by uid.
            if (!CheckMerginElementOnChanges(sourceRoot, currentRoot, UserRightsPlan))
            {
                return;
            }

            CompareTwoPlanXElement(sourceRoot, currentRoot);

            // First throws if the server plan has no urps element.
            XElement serverBasePlan = serverRoot.Elements().First(e => e.Name == UserRightsPlan);
            IEnumerable<XElement> files = serverBasePlan.Elements();
            foreach (ElementValueChanged element in _delete)
            {
                XElement foundClient = files.FindByUid(element.Guid);
                if (foundClient != null)
                    foundClient.Remove();
            }
            foreach (InsertElement element in _insert)
            {
                serverBasePlan.Add(element.XElement);
            }
            foreach (ElementValueChanged element in _update)
            {
                // An empty Guid marks a changed attribute of the plan root, which is set on the
                // server root.
                if (string.IsNullOrEmpty(element.Guid))
                {
                    serverRoot.SetAttributeValue(element.AttributeName, element.AttributeValue);
                    continue;
                }
                XElement updatedUserRight = files.FindByUid(element.Guid);
                if (updatedUserRight != null)
                {
                    updatedUserRight.SetAttributeValue(element.AttributeName, element.AttributeValue);
                }
            }
            // This section clears the lists itself, so the calendar and task sections start empty.
            ClearChanges();
        }

        private void FindChangesForBaseplans()
        {
            // Parses source and current again from the stored text, so this diff does not see the
            // client tree edits that task reordering makes in currentRoot.
            XElement sourceRoot = XElement.Parse(_sourceXml, LoadOptions.PreserveWhitespace);
            XElement currentRoot = XElement.Parse(_currentXml, LoadOptions.PreserveWhitespace);
            CompareTwoPlanXElement(sourceRoot, currentRoot, BasePlans, BasePlan, GuidId);
        }

        private void FindChangesForPayments()
        {
            // Fresh parses, as for base plans, compared on the payments group with payment items
            // keyed by guidid.
            XElement sourceRoot = XElement.Parse(_sourceXml, LoadOptions.PreserveWhitespace);
            XElement currentRoot = XElement.Parse(_currentXml, LoadOptions.PreserveWhitespace);
            CompareTwoPlanXElement(sourceRoot, currentRoot, Payments, Payment, GuidId);
        }

        private void FindChangesForCertificates()
        {
            // Fresh parses, compared on the certificates group with ac items keyed by guidid.
            XElement sourceRoot = XElement.Parse(_sourceXml, LoadOptions.PreserveWhitespace);
            XElement currentRoot = XElement.Parse(_currentXml, LoadOptions.PreserveWhitespace);
            CompareTwoPlanXElement(sourceRoot, currentRoot, Certs, Cert, GuidId);
        }

        private void FindChangesForCustomfields()
        {
            // Fresh parses, compared on the customfields group with fieldname items keyed by
            // guidid.
            XElement sourceRoot = XElement.Parse(_sourceXml, LoadOptions.PreserveWhitespace);
            XElement currentRoot = XElement.Parse(_currentXml, LoadOptions.PreserveWhitespace);
            CompareTwoPlanXElement(sourceRoot, currentRoot, PlanCustomFields, PlanCustomField, GuidId);
        }

        private void CompareTwoPlanXElement(XElement source, XElement current, string groupElementName, string singleElementName, string idAttributeName)
        {
            // Called with whole document roots, so equal texts mean nothing to diff. The roots'
            // own attribute changes are recorded first with an empty Guid, so each section that
            // runs records them again; setting the same value again leaves the root as it was.
            if (source.ToString(SaveOptions.DisableFormatting) == current.ToString(SaveOptions.DisableFormatting))
            {
                return;
            }
            CompareTwoPlanXElementAttributes(source, current);
            // A copy without the group element is treated as having no items.
            IEnumerable<XElement> actualBaseplans = current.Elements().FirstOrDefault(e => e.Name == groupElementName)?.Elements() ?? Enumerable.Empty<XElement>();
            foreach (var actualBaseplan in actualBaseplans)
            {
                // Items are matched by idAttributeName inside the named group only. For a matched
                // item only its attributes are compared, not its child content.
                string id = (string)actualBaseplan.Attribute(idAttributeName);
                XElement foundBaseplan = source.Elements().Where(e => e.Name == groupElementName).Elements().FirstOrDefault(w => (string)w.Attribute(idAttributeName) == id);
                XElementType type = XElementType.Other;

                if (foundBaseplan == null)
                {
                    _insert.Add(new InsertElement(type, actualBaseplan, null));
                }
                else
                {
                    if (foundBaseplan.ToString(SaveOptions.DisableFormatting) != actualBaseplan.ToString(SaveOptions.DisableFormatting))
                    {
                        CompareTwoXElementAttributes(foundBaseplan, actualBaseplan, idAttributeName);
                    }
                }
            }

            // список свойств с элементами
            IEnumerable<XElement> sourceBaseplans = source.Elements().FirstOrDefault(e => e.Name == groupElementName)?.Elements() ?? Enumerable.Empty<XElement>();
            foreach (XElement sourceBaseplan in sourceBaseplans)
            {
                // Source items whose id no longer appears in the client group become deletes keyed
                // by that id.
                string id = (string)sourceBaseplan.Attribute(idAttributeName);
                if (actualBaseplans.FirstOrDefault(w => (string)w.Attribute(idAttributeName) == id) == null)
                {
                    _delete.Add(new ElementValueChanged { Guid = id });
                }
            }
        }

        private void CompareTwoPlanXElement(XElement source, XElement current)
        {
            if (source.ToString(SaveOptions.DisableFormatting) == current.ToString(SaveOptions.DisableFormatting))
            {
                return;
            }
            CompareTwoPlanXElementAttributes(source, current);

            // Both roots must contain urps, since First throws otherwise. urp entries are matched
            // by uid inside the source urps; any other child is looked up by guidid among the
            // source root's direct children.
            XElement userRightsPlan = current.Elements().First(e => e.Name == UserRightsPlan);
            foreach (XElement element in userRightsPlan.Elements())
            {
                XElement foundElement;
                XElementType type;

                if (element.Name == UserRightPlan)
                {
                    type = XElementType.UserRight;
                    string uid = (string)element.Attribute(Uid);
                    foundElement = source.Elements().Where(e => e.Name == UserRightsPlan).Elements().FirstOrDefault(w => (string)w.Attribute(Uid) == uid);
                }
                else
                {
                    type = XElementType.Other;
                    string guid = (string)element.Attribute(GuidId);
                    foundElement = source.Elements().FirstOrDefault(w => (string)w.Attribute(GuidId) == guid);
                }

                if (foundElement == null)
                {
                    // New entries are appended to the server urps with no parent guid.
                    _insert.Add(new InsertElement(type, element, null));
                }
                else
                {
                    if (foundElement.ToString(SaveOptions.DisableFormatting) != element.ToString(SaveOptions.DisableFormatting))
                    {
                        CompareTwoUserRightXElementAttributes(foundElement, element);
                    }
                }
            }

            // список свойств с элементами
            IEnumerable<XElement> userRightsPlans = source.Elements().First(e => e.Name == UserRightsPlan).Elements();
            // Source urps entries whose uid is missing from the client urps become deletes keyed
            // by uid, which MergeSettings looks up with FindByUid.
            foreach (XElement userRight in userRightsPlans)
            {
                string uid = (string)userRight.Attribute(Uid);
                if (userRightsPlan.Elements().FindByUid(uid) == null)
                {
                    _delete.Add(new ElementValueChanged { Guid = uid });
                }
            }
        }

        private void CompareTwoPlanXElementAttributes(XElement source, XElement current, string parentGuid = null)
        {
            // Root-level changes: each client attribute except guidid whose value differs from
            // source is stored with an empty Guid, so the apply loops set it on the server root.
            foreach (XAttribute attribute in current.Attributes().Where(at => at.Name != GuidId))
            {
                // ReSharper disable once PossibleNullReferenceException
                if (attribute.Value != (string)source.Attribute(attribute.Name))
                {
                    _update.Add(new ElementValueChanged { Guid = string.Empty, AttributeName = attribute.Name.ToString(), AttributeValue = attribute.Value, ParentGuid = parentGuid });
                }
            }
        }

        private void CompareTwoUserRightXElementAttributes(XElement source, XElement current)
        {
            // Updates are keyed by the source entry's uid; uid and guidid themselves are never
            // reported as changed.
            string markedGuid = source.Attribute(Uid).Value;
            foreach (XAttribute attribute in current.Attributes().Where(at => at.Name != Uid && at.Name != GuidId))
            {
                // ReSharper disable once PossibleNullReferenceException
                if (attribute.Value != (string)source.Attribute(attribute.Name))
                {
                    _update.Add(new ElementValueChanged { Guid = markedGuid, AttributeName = attribute.Name.ToString(), AttributeValue = attribute.Value });
                }
            }
        }

        private void CompareTwoXElementAttributes(XElement source, XElement current, string idAttributeName)
        {
            // Updates are keyed by the value of idAttributeName on the source item; uid and guidid
            // are skipped.
            string markedGuid = source.Attribute(idAttributeName).Value;
            foreach (XAttribute attribute in current.Attributes().Where(at => at.Name != Uid && at.Name != GuidId))
            {
                // ReSharper disable once PossibleNullReferenceException
                if (attribute.Value != (string)source.Attribute(attribute.Name))
                {
                    _update.Add(new ElementValueChanged { Guid = markedGuid, AttributeName = attribute.Name.ToString(), AttributeValue = attribute.Value });
                }
            }
        }

        private void FindUpdateForTasks()
        {
            // Parses source and current again and collects attribute updates for tasks present on
            // both sides, with no inserts, deletes or order checks.
            XElement sourceRoot = XElement.Parse(_sourceXml, LoadOptions.PreserveWhitespace);
            XElement currentRoot = XElement.Parse(_currentXml, LoadOptions.PreserveWhitespace);

            List<XElement> sourceElements = sourceRoot.Elements(TaskItems).Elements(Work).ToList();
            List<XElement> currentElements = currentRoot.Elements(TaskItems).Elements(Work).ToList();

            if (sourceElements.Any() || currentElements.Any())
            {
                foreach (XElement element in currentElements)
                {
                    string guid = element.GetGuid();
                    XElement sourceElement = sourceElements.SingleOrDefault(w => w.GetGuid() == guid);
                    if (sourceElement == null)
                        continue;
                    if (sourceElement.ToString() == currentElements.ToString())
                        return;
                    CompareTwoXElementAttributesByParentGuid(sourceElement, element);
                }
            }
        }

        /// <summary>
        /// Сортирует задачи прежде чем сохранять
        /// </summary>
        /// <param name="data">Данные для сохранения</param>
        /// <returns>XML-ка с упорядоченными задачами</returns>
        public static string OrderTasksBySortOrder(string data)
        {
            // Parsed without PreserveWhitespace, so the returned text has no whitespace nodes
            // between elements.
            XElement root = XElement.Parse(data);
            // OrderBy is stable, so tasks with the same order keep their document order; a task
            // without order or with a non-numeric value makes this throw. Example: orders 3, 1, 2
            // come out as the tasks numbered 1, 2, 3.
            List<XElement> orderedWorks =
                    root.Elements(TaskItems).Elements("w").OrderBy(e => Convert.ToInt32(e.Attribute(SortOrder).Value)).ToList();
            // RemoveAll clears all child nodes of the first items element and also its attributes;
            // the detached tasks are then added back in sorted order.
            root.Elements(TaskItems).First().RemoveAll();
            root.Elements(TaskItems).First().Add(orderedWorks);

            return root.ToString(SaveOptions.DisableFormatting);
        }

        #endregion
    }
}
