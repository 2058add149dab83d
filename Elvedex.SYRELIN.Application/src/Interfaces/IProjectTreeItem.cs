using Elvedex.Common.Annotations;
using Elvedex.Common.Collection;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Объект дерева проектов
    /// </summary>
    public interface IProjectTreeItem
    {
        /// <summary>
        /// Полное наименование(Имя + Владелец)
        /// </summary>
        [NotNull]
        string FullName { get; }

        /// <summary>
        /// Дочерние объекты
        /// </summary>
        [NotNull]
        ObservableCollection<IProjectTreeItem> Children { get;  }

        /// <summary>
        /// Имеет дочерние элементы
        /// </summary>
        bool HasChild { get; }

        /// <summary>
        /// Выделен
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Развернут
        /// </summary>
        bool IsExpanded { get; set; }
    }
}
