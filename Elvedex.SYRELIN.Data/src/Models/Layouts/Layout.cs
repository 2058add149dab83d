using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Data.Models.Layouts
{
    /// <summary>
    /// Представляет внешний вид окон, в которых отображаются данные
    /// </summary>
    public class Layout
    {
        #region Constants

        /// <summary>
        /// Максимальная длина наименования представления
        /// </summary>
        public const int MaxNameLength = 160;

        #endregion // Constants

        #region Private fields

        /// <summary>
        /// Информация о представлении
        /// </summary>
        private LayoutInfo _layoutInfo;

        #endregion // Private fields

        #region Private methods

        /// <summary>
        /// Регистрирует представление только для внутренней работы программы
        /// </summary>
        /// <param name="layoutType">Тип представления</param>
        /// <param name="isDefault">Признак того,
        /// является ли представление стандартным</param>
        private Layout(LayoutType layoutType, bool isDefault)
        {
            // The type is fixed for the life of the object, and it chooses both the settings class
            // that is read and written and the serializer that Data uses.
            LayoutType = layoutType;
            IsDefault = isDefault;

            // Only default layouts get a display name here; the public constructors overwrite Name
            // right after this call.
            if (isDefault)
            {
                Name = Resources.DefaultLayout;
            }
        }

        #endregion // Private methods

        #region Constructors

        /// <summary>
        /// Создаёт локальное представление
        /// </summary>
        /// <param name="layoutType">Тип представления</param>
        /// <param name="name">Наименование представления</param>
        /// <param name="creationTime">Дата создания представления</param>
        /// <param name="modificationTime">Дата изменения представления</param>
        public Layout(LayoutType layoutType, string name,
            DateTime creationTime, DateTime modificationTime)
            : this(layoutType, false)
        {
            Name = name;
            CreationTime = creationTime;
            ModificationTime = modificationTime;
            // A local layout has no stored identity, so it always gets the empty identifier and
            // IsLocal is set to true.
            Id = Id.Empty;
            // This repeats what the chained constructor already set, so a local layout is never a
            // default one.
            IsDefault = false;
            IsLocal = true;
        }

        /// <summary>
        /// Создаёт представление с указанным идентификатором
        /// </summary>
        /// <param name="id">Идентификатор представления</param>
        /// <param name="layoutType">Тип представления</param>
        /// <param name="name">Наименование представления</param>
        /// <param name="creationTime">Дата создания представления</param>
        /// <param name="modificationTime">Дата изменения представления</param>
        public Layout(Id id, LayoutType layoutType, string name,
            DateTime creationTime, DateTime modificationTime)
            : this(layoutType, false)
        {
            // IsLocal stays false on this path, which separates layouts with an identifier from
            // local ones.
            Id = id;
            Name = name;
            CreationTime = creationTime;
            ModificationTime = modificationTime;
            IsDefault = false;
        }

        #endregion // Constructors

        #region Public methods

        /// <summary>
        /// Получает стандартное представление указанного типа
        /// </summary>
        /// <param name="layoutType">Тип представления</param>
        /// <returns>Стандартное представление указанного типа</returns>
        public static Layout GetDefaultLayout(LayoutType layoutType)
        {
            // The private constructor is the only way to get IsDefault set to true, so this
            // factory is the one source of default layouts.
            return new Layout(layoutType, true);
        }

        /// <summary>
        /// Выполняет сброс настроек на стандарнтый вариант
        /// </summary>
        public void ApplyDefault()
        {
            // Only default layouts may reset the shared settings; on any other layout this call
            // does nothing.
            if (!IsDefault)
            {
                return;
            }

            // Each branch resets and saves the global settings for its view, not data held by this
            // object.
            switch (LayoutType)
            {
                case LayoutType.Plan:
                    PlanLayoutInfo.ApplyDefault();
                    break;

                case LayoutType.PlanList:
                    PlanListLayoutInfo.ApplyDefault();
                    break;

                // A layout type with no settings class would leave nothing to reset, so it fails
                // loudly instead of doing nothing.
                default:
                    // Если указан нереальный формат, возбуждаем исключение
                    throw new InvalidEnumArgumentException("LayoutType",
                        (int)LayoutType,
                        typeof(LayoutType));
            }
        }

        /// <summary>
        /// Получает текущие настройки
        /// </summary>
        public void UpdateCurrent()
        {
            // A default layout never captures a snapshot, so its data stays null and Data returns
            // null for it.
            if (IsDefault)
            {
                return;
            }

            switch (LayoutType)
            {
                case LayoutType.Plan:
                    // This replaces any data loaded earlier with a fresh snapshot of the current
                    // settings.
                    _layoutInfo = PlanLayoutInfo.GetCurrent();
                    break;

                case LayoutType.PlanList:
                    _layoutInfo = PlanListLayoutInfo.GetCurrent();
                    break;

                default:
                    // Если указан нереальный формат, возбуждаем исключение
                    throw new InvalidEnumArgumentException("LayoutType",
                        (int)LayoutType,
                        typeof(LayoutType));
            }
        }

        /// <summary>
        /// Применяет сохранённые настройки
        /// </summary>
        public void ApplyCurrent()
        {
            // A default layout or one with no loaded data leaves the current settings as they are.
            if (IsDefault || !IsLoaded)
            {
                return;
            }

            // Writes every stored value back to the shared settings and saves them.
            _layoutInfo.ApplyCurrent();
        }

        #endregion // Public methods

        #region Properties

        /// <summary>
        /// Получает тип представления
        /// </summary>
        public LayoutType LayoutType { get; }

        /// <summary>
        /// Идентификатор представления
        /// </summary>
        public Id Id { get; }

        /// <summary>
        /// Является ли представление стандартным
        /// </summary>
        public bool IsDefault { get; }

        /// <summary>
        /// Признак того, что для использование представления
        /// нужно только внутренним настройкам
        /// </summary>
        public bool IsLocal { get; }

        /// <summary>
        /// Получает наименование представления
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Получает дату создания представления
        /// </summary>
        public DateTime? CreationTime { get; }

        /// <summary>
        /// Получает или задает дату изменения представления
        /// </summary>
        public DateTime? ModificationTime { get; set; }

        /// <summary>
        /// Получает значение, указывающее, загружены ли данные
        /// </summary>
        public bool IsLoaded => _layoutInfo != null;

        /// <summary>
        /// Получает или задает данные представления
        /// </summary>
        public string Data
        {
            get
            {
                // A layout with nothing loaded serializes to null, not to an empty XML document.
                if (_layoutInfo == null)
                {
                    return null;
                }

                using (StringWriter writer = new StringWriter())
                {
                    // The serializer is chosen by LayoutType, not by the runtime type of the
                    // stored data; both classes share the root name LayoutInfo, so the type alone
                    // settles which one is used.
                    XmlSerializer serializer =
                        GetLayoutSerializer(LayoutType);

                    // The result is XML text that can be stored and later given back to the
                    // setter.
                    serializer.Serialize(writer, _layoutInfo);
                    return writer.ToString();
                }
            }
            set
            {
                // Если строка с данными пуста, выходим
                if (string.IsNullOrEmpty(value))
                {
                    // A null or empty string clears the loaded data, so IsLoaded becomes false.
                    _layoutInfo = null;
                    return;
                }

                // Malformed XML, or XML for the other layout type, throws from Deserialize, and
                // the earlier data is then left unchanged.
                using (StringReader reader = new StringReader(value))
                {
                    XmlSerializer serializer =
                        GetLayoutSerializer(LayoutType);

                    // The cast always succeeds, because both serializable classes derive from
                    // LayoutInfo.
                    _layoutInfo =
                        (LayoutInfo)serializer.Deserialize(reader);
                }
            }
        }

        #endregion // Properties

        #region Private static methods

        /// <summary>
        /// Получает сериализатор для указанного типа представления
        /// </summary>
        /// <param name="layoutType">Тип представления</param>
        /// <returns>Сериализатор для указанного типе представления</returns>
        private static XmlSerializer GetLayoutSerializer(LayoutType layoutType)
        {
            // A new serializer is built on every call; nothing is cached here.
            switch (layoutType)
            {
                case LayoutType.Plan:
                    return new XmlSerializer(typeof(PlanLayoutInfo));

                case LayoutType.PlanList:
                    return new XmlSerializer(typeof(PlanListLayoutInfo));

                // Only Plan and PlanList have a serializable form; any other value throws.
                default:
                    // При каких-либо других значениях, возбуждаем исключение
                    throw new InvalidEnumArgumentException("layoutType",
                        (int)layoutType,
                        typeof(LayoutType));
            }
        }

        #endregion // Private static methods
    }
}
