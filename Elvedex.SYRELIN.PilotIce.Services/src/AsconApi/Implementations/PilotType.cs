namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Тип Пилота
    /// </summary>
    public class PilotType : IType
    {
        /// <summary>
        /// Deep snapshot of a type; its attributes are copied through PilotAttribute.
        /// </summary>
        public PilotType(IType type)
        {
            this.Id = type.Id;
            this.Name = type.Name;
            this.Title = type.Title;
            this.Sort = type.Sort;
            this.HasFiles = type.HasFiles;
            this.Children = type.Children == null ? null : new ReadOnlyCollection<int>(type.Children);
            this.Attributes = type.Attributes == null
                ? null
                : new ReadOnlyCollection<IAttribute>(new List<IAttribute>(
                      type.Attributes.Select(x => (IAttribute)new PilotAttribute(x))));
            // DisplayAttributes becomes a List behind IEnumerable, so a caller that casts it back
            // could still change it.
            this.DisplayAttributes = type.DisplayAttributes?.Select(x => new PilotAttribute(x)).ToList();
            // ToArray gives a separate byte array, so changes to the source icon do not show up
            // here.
            this.SvgIcon = type.SvgIcon?.ToArray();
            this.IsMountable = type.IsMountable;
            this.Kind = type.Kind;
            this.IsDeleted = type.IsDeleted;
            this.IsService = type.IsService;
            this.IsProject = type.IsProject;
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Имя.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Заголовок.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Номер (сортировка).
        /// </summary>
        public int Sort { get; }

        public bool HasFiles { get; }

        /// <summary>
        /// Список идентификаторов дочерних типов.
        /// </summary>
        public ReadOnlyCollection<int> Children { get; }

        /// <summary>
        /// Атрибуты, заданные вместе с типом.
        /// </summary>
        public ReadOnlyCollection<IAttribute> Attributes { get; }

        /// <summary>
        /// Атрибуты отображения.
        /// </summary>
        public IEnumerable<IAttribute> DisplayAttributes { get; }

        /// <summary>
        /// иконка.
        /// </summary>
        public byte[] SvgIcon { get; }

        /// <summary>
        /// Признак возможности монтирования.
        /// </summary>
        public bool IsMountable { get; }

        /// <summary>
        /// Категория.
        /// </summary>
        public TypeKind Kind { get; }

        /// <summary>
        /// Признак удаленного типа.
        /// </summary>
        public bool IsDeleted { get; }

        /// <summary>
        /// Признак служебного типа.
        /// </summary>
        public bool IsService { get; }

        /// <summary>
        /// Признак типа проекта.
        /// </summary>
        public bool IsProject { get; }


    }
}
