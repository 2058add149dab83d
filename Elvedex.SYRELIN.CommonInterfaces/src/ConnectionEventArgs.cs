/*
 * Event data that carries the database connection which replaced the previous one, set once and
 * marked as never null.
 */
using System;
using System.Data.Common;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs([NotNull] DbConnection newConnection)
        {
            NewConnection = newConnection;
        }

        [NotNull]
        public DbConnection NewConnection { get; private set; }
    }
}
