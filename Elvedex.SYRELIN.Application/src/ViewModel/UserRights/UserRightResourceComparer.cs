/*
 * Treats two user rights as equal when their users are the same employee, so sets and distinct
 * queries keep one right per person.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.UserRights
{
    public class UserRightResourceComparer : IEqualityComparer<UserRight>
    {
        public bool Equals(UserRight x, UserRight y)
        {
            if (ReferenceEquals(x, y))
                return true;
            // A right without a user equals only itself, which GetHashCode matches by falling back
            // to the object's own hash.
            if (x.User == null || y.User == null)
                return false;
            return x.User.IsSameEmployee(y.User);
        }

        public int GetHashCode(UserRight obj)
        {
            if (obj.User == null)
                return obj.GetHashCode();
            return obj.User.GetHashCodeForUserRight();
        }
    }
}
