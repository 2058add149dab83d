using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Право доступа сотрудника к плану или работе. Stored as "urp" (plan) and "ur" (work) elements
    /// with the attributes guidid, uid, a, da and ma; an unset access level is written as NotSet.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("User={UserId};Access={Access};Default={DefaultAccess};Max={MaxAccess}")]
    public class UserRight : ICloneable
    {
        private Resource _user;

        public UserRight()
        {
            GuidId = Guid.NewGuid();
        }

        public UserRight(Resource user, AccessLevel? access = null, AccessLevel? defaultAccess = null, AccessLevel? maxAccess = null)
            : this()
        {
            User = user;
            Access = access;
            DefaultAccess = defaultAccess;
            MaxAccess = maxAccess;
        }

        [XmlAttribute("guidid")]
        public Guid GuidId { get; set; }

        [XmlIgnore]
        public ResourceId UserId { get; set; }

        [XmlAttribute("uid")]
        public string UserIdString
        {
            get { return UserId.Serialize(); }
            set { UserId = ResourceId.Deserialize(value); }
        }

        /// <summary>
        /// Setting a resource also sets UserId; null leaves UserId as it was, so a user missing from
        /// the cache keeps its id.
        /// </summary>
        [XmlIgnore]
        public Resource User
        {
            get { return _user; }
            set
            {
                _user = value;
                if (value != null)
                {
                    UserId = value.ResourceId;
                }
            }
        }

        /// <summary>
        /// Явно заданный доступ; null — доступ не задан.
        /// </summary>
        [XmlIgnore]
        public AccessLevel? Access { get; set; }

        [XmlIgnore]
        public AccessLevel? DefaultAccess { get; set; }

        [XmlIgnore]
        public AccessLevel? MaxAccess { get; set; }

        [XmlAttribute("a")]
        public AccessLevel AccessSerialized
        {
            get { return ToSerialized(Access); }
            set { Access = FromSerialized(value); }
        }

        [XmlAttribute("da")]
        public AccessLevel DefaultAccessSerialized
        {
            get { return ToSerialized(DefaultAccess); }
            set { DefaultAccess = FromSerialized(value); }
        }

        [XmlAttribute("ma")]
        public AccessLevel MaxAccessSerialized
        {
            get { return ToSerialized(MaxAccess); }
            set { MaxAccess = FromSerialized(value); }
        }

        /// <summary>
        /// Право, унаследованное от плана или родительской работы; такие права не сохраняются.
        /// </summary>
        [XmlIgnore]
        public bool IsAttachedRight { get; set; }

        /// <summary>
        /// Право, которое нельзя удалить.
        /// </summary>
        [XmlIgnore]
        public bool IsNotDeletingRight { get; set; }

        /// <summary>
        /// The explicit access when set, otherwise the default one; NotSet when neither is.
        /// </summary>
        public AccessLevel GetRealAccess()
        {
            return Access ?? DefaultAccess ?? AccessLevel.NotSet;
        }

        public UserRight GetClonedAttachedRight()
        {
            var clone = (UserRight)Clone();
            clone.IsAttachedRight = true;
            return clone;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        private static AccessLevel ToSerialized(AccessLevel? value)
        {
            return value ?? AccessLevel.NotSet;
        }

        private static AccessLevel? FromSerialized(AccessLevel value)
        {
            return value == AccessLevel.NotSet ? (AccessLevel?)null : value;
        }
    }
}
