namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Аттрибуты Пилота
    /// </summary>
    public class PilotAttribute : IAttribute
    {
        /// <summary>
        /// Copies the attribute definition field by field; every member is a string, bool, int or
        /// enum, so the snapshot shares no mutable state.
        /// </summary>
        public PilotAttribute(IAttribute attribute)
        {
            this.Name = attribute.Name;
            this.Title = attribute.Title;
            this.IsObligatory = attribute.IsObligatory;
            this.DisplaySortOrder = attribute.DisplaySortOrder;
            this.ShowInObjectsExplorer = attribute.ShowInObjectsExplorer;
            this.IsService = attribute.IsService;
            // Configuration is kept as a raw string and is not parsed here; its format belongs to
            // the attribute type.
            this.Configuration = attribute.Configuration;
            this.DisplayHeight = attribute.DisplayHeight;
            this.Type = attribute.Type;
            this.InGroup = attribute.InGroup;
            this.IsUnique = attribute.IsUnique;
            this.UniquenessType = attribute.UniquenessType;
        }

        /// <summary>
        /// Имя аттрибута
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Обязательность заполнения
        /// </summary>
        public bool IsObligatory { get; }

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        public int DisplaySortOrder { get; }

        /// <summary>
        /// Признак отображения в автономном обозревателе
        /// </summary>
        public bool ShowInObjectsExplorer { get; }

        /// <summary>
        /// Признак сервисного атрибута
        /// </summary>
        public bool IsService { get; }

        /// <summary>
        /// Конфигурация атрибута
        /// </summary>
        public string Configuration { get; }

        /// <summary>
        /// Высота отображения в атрибутивном справочнике
        /// </summary>
        public int DisplayHeight { get; }

        /// <summary>
        /// Тип атрибута
        /// </summary>
        public AttributeType Type { get; }

        /// <summary>
        /// Принадлежит группе
        /// </summary>
        public bool InGroup { get; }

        /// <summary>
        /// Признак уникальности атрибута
        /// </summary>
        public bool IsUnique { get; }

        /// <summary>
        /// Тип уникальности
        /// </summary>
        public AttributeUniquenessType UniquenessType { get; }
    }
}
