/*
 * Wraps one UserRight for display and editing: it exposes the right's user, a display name, and an
 * access level that is written straight back to the wrapped UserRight and announced through
 * OnPropertyChanged. A static helper turns an enum value into readable text.
 */
using System;
using Elvedex.SYRELIN.Data.Models;
using System.ComponentModel;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class UserRightViewModel: BaseViewModel
    {
        public UserRightViewModel(UserRight userRight)
        {
            UserRight = userRight;
        }

        public UserRight UserRight { get; private set; }

        public Resource User
        {
            get { return UserRight.User; }
        }

        public string UserName
        {
            // Name is preferred; when it is null the login is shown instead.
            get { return this.UserRight.User.Name ?? this.UserRight.User.Login; }
        }

        public AccessLevel? Access
        {
            get { return this.UserRight.Access; }
            set
            {
                this.UserRight.Access = value;
                this.OnPropertyChanged("Access");
            }
        }

        public static string GetEnumDescription(Enum value)
        {
            var fi =value.GetType().GetField(value.ToString());

            var attributes =
                (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Only the first DescriptionAttribute is used; without one the enum member name is
            // returned.
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
    }
}
