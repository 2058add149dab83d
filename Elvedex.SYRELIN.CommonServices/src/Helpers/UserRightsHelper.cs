/*
 * Fills in each user right's User from the resource cache by UserId, removing in place any right
 * whose user isn't found.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;
using System.Windows;
using Microsoft.Win32;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.CommonServices.Helpers
{
    public static class UserRightsHelper
    {
        public static void Update( List<UserRight> userRights )
        {
            for( int i = 0; i < userRights.Count; )
            {
                UserRight userRight = userRights[i];
                userRight.User = ResourceCache.GetResourceById( userRight.UserId );

                // Removing shifts the next entry into index i, so i only advances when the entry
                // is kept.
                if( userRight.User == null )
                    userRights.Remove( userRight );
                else
                    ++i;
            }
        }
    }
}
