using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Common.DeepClone;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Ресурс: сотрудник, должность, отдел или организация. Ресурсы образуют дерево через
    /// <see cref="Resources"/> и <see cref="ParentResourceId"/>.
    /// </summary>
    public abstract class Resource : ICloneable, IDeepCloneable<Resource>
    {
        protected int _roleId;

        private Resource _parentResource;

        protected Resource(ResourceRole role)
        {
            _roleId = (int)role;
            Resources = new List<Resource>();
        }

        #region Идентификация

        public ResourceId ResourceId { get; set; }

        public string ResourceIdString => ResourceId.Serialize();

        public Guid ResourceGuid { get; set; }

        public int RoleId => _roleId;

        public ResourceRole ResourceRole => (ResourceRole)_roleId;

        #endregion

        #region Данные

        public string Name { get; set; }

        public string Login { get; set; }

        /// <summary>
        /// Отдел
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// Должность
        /// </summary>
        public string Description { get; set; }

        public int Order { get; set; }

        [XmlAttribute("wagerate")]
        public virtual double WageRate { get; set; }

        /// <summary>
        /// Графики сотрудника
        /// </summary>
        [XmlIgnore]
        public virtual ResourceShedule Calendar { get; set; }

        /// <summary>
        /// The chief is kept in the resource's calendar settings.
        /// </summary>
        public virtual ResourceId? ChiefId => Calendar?.ChiefSettings?.ChiefId;

        public bool InPool { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsChief { get; set; }

        public bool IsRemoved { get; set; }

        /// <summary>
        /// Дата увольнения. Отличная от DateTime.MinValue дата означает, что сотрудник уволен.
        /// </summary>
        public DateTime DismissalDate { get; private set; }

        public bool IsDismissed => DismissalDate != DateTime.MinValue;

        public bool IsEmployee => ResourceRole == ResourceRole.Resource;

        /// <summary>
        /// Отдел, организация или должность, то есть ресурс, объединяющий других.
        /// </summary>
        public bool IsGroup => ResourceRole == ResourceRole.Department
                               || ResourceRole == ResourceRole.GroupCompany
                               || ResourceRole == ResourceRole.Position;

        #endregion

        #region Иерархия

        public ResourceId? ParentResourceId { get; set; }

        /// <summary>
        /// Read-only, so that copying a resource never walks back up to its parent.
        /// </summary>
        public Resource ParentResource => _parentResource;

        public List<Resource> Resources { get; set; }

        public bool HasChild => Resources != null && Resources.Count > 0;

        public void SetParentResource(Resource parentResource)
        {
            _parentResource = parentResource;
        }

        #endregion

        #region Методы

        public void DismissResource(DateTime dismissalDate)
        {
            DismissalDate = dismissalDate;
        }

        public void RestoreResource()
        {
            DismissalDate = DateTime.MinValue;
        }

        /// <summary>
        /// A department passes its own name to its members; other resources keep their Department.
        /// </summary>
        public string GetDepartment()
        {
            return ResourceRole == ResourceRole.Department ? Name : Department;
        }

        /// <summary>
        /// A position passes its own name to its members; other resources keep their Description.
        /// </summary>
        public string GetDescription()
        {
            return ResourceRole == ResourceRole.Position ? Name : Description;
        }

        /// <summary>
        /// Рабочие часы ресурса в указанный день по его графику
        /// </summary>
        public decimal GetWorkingTimes(DateTime date)
        {
            return (decimal)Calendar.CalculateWorkingTime(date).Duration.TotalHours;
        }

        /// <summary>
        /// The same resource, or two employee resources with the same login.
        /// </summary>
        public bool IsSameEmployee(Resource resource)
        {
            if (resource == null)
                return false;

            if (ResourceId == resource.ResourceId)
                return true;

            return IsEmployee && resource.IsEmployee && !string.IsNullOrEmpty(Login) && Login == resource.Login;
        }

        /// <summary>
        /// Matches <see cref="IsSameEmployee"/>: employees with a login hash by it, others by id.
        /// </summary>
        public int GetHashCodeForUserRight()
        {
            return IsEmployee && !string.IsNullOrEmpty(Login) ? Login.GetHashCode() : ResourceId.GetHashCode();
        }

        public abstract object Clone();

        public abstract Resource DeepClone();

        #endregion
    }
}
