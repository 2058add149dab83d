using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Фабрика ролей, которая при определенном способе авторизации определяет правильный метод определения роли
    /// </summary>
    public interface IResourcesFactory
    {
        /// <summary>
        /// "пустой" ресурс, нужен для того, если не нашелся другой ресурс
        /// </summary>
        [NotNull]
        Resource CreateFakeResource(ResourceRole role);

        /// <summary>
        /// Создает пустой ресурс, но выставляет ему имя и ID
        /// </summary>
        [NotNull]
        Resource CreateFakeResource(ResourceId id, [NotNull]string name, ResourceRole role);

        /// <summary>
        /// Создает ресурс в зависимости от роли
        /// </summary>
        [NotNull]
        Resource CreateResource(ResourceRole resourceRole);

        /// <summary>
        /// Создает ресурс в зависимости от роли и дает имя и ID новосозданному ресурсу
        /// </summary>
        [NotNull]
        Resource CreateResource(ResourceId id, [NotNull]string name, ResourceRole resourceRole);
    }
}
