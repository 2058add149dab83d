/*
 * Dapper helpers that run commands on an already open connection and close it afterwards, so each
 * connection serves one call. The transaction helpers wrap one callback in a transaction, commit
 * when it returns, and always close the connection. The other helpers close after one command
 * unless a transaction is passed, which leaves the connection open for that transaction's later
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace Elvedex.SYRELIN.ApplicationServer.Common
{
    public static class DbConnectionExtension
    {
        /// <summary>
        /// The connection must already be open, since BeginTransaction needs it. If the action
        /// throws, Commit is skipped and the transaction is disposed uncommitted before the
        /// connection closes.
        /// </summary>
        public static void ExecuteTransaction(this IDbConnection connection,
            Action<IDbConnection, IDbTransaction> action)
        {
            try
            {
                using (IDbTransaction tr = connection.BeginTransaction())
                {
                    action(connection, tr);
                    tr.Commit();
                }
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Same as the void overload, but the function's result is returned only after Commit
        /// succeeds.
        /// </summary>
        public static T ExecuteTransaction<T>(this IDbConnection connection,
            Func<IDbConnection, IDbTransaction, T> function)
        {
            try
            {
                using (IDbTransaction tr = connection.BeginTransaction())
                {
                    T result = function(connection, tr);
                    tr.Commit();
                    return result;
                }
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Dapper buffers rows by default, so the sequence is fully read before the finally block
        /// closes the connection.
        /// </summary>
        public static IEnumerable<T> RunSelectQuery<T>(this IDbConnection connection, string query, object param = null)
        {
            try
            {
                return connection.Query<T>(query, param);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// SingleOrDefault gives default(T) for no rows and throws for two or more; the connection
        /// closes in both cases.
        /// </summary>
        public static T RunSelectQuerySingle<T>(this IDbConnection connection, string query, object param = null)
        {
            try
            {
                return connection.Query<T>(query, param).SingleOrDefault();
            }
            finally
            {
                connection.Close();
            }
        }

        public static void RunUpdateQuery(this IDbConnection con,
            string updateQuery,
            object param = null,
            IDbTransaction transaction = null)
        {
            con.RunSetQuery(updateQuery, param, transaction);
        }

        /// <summary>
        /// Passes no transaction, so the connection is always closed afterwards.
        /// </summary>
        public static void RunDeleteQuery(this IDbConnection con,
            string deleteQuery,
            object param = null)
        {
            con.RunSetQuery(deleteQuery, param);
        }

        /// <summary>
        /// The connection is closed after a single command unless a transaction is passed, in which
        /// case it stays open for further commands in that transaction.
        /// </summary>
        static void RunSetQuery(this IDbConnection con,
            string query,
            object param = null,
            IDbTransaction transaction = null)
        {
            try
            {
                con.Execute(query, param, transaction);
            }
            finally
            {
                if (transaction == null)
                    con.Close();
            }
        }

        /// <summary>
        /// Returns the new identity value and then closes the connection unless a transaction is
        /// passed, even when the insert fails.
        /// </summary>
        public static int RunInsertQuery(this IDbConnection con,
            string insertQuery,
            object param,
            IDbTransaction transaction = null)
        {
            try
            {
                return con.RunInsertQueryWithoutCloseConnection(insertQuery, param, transaction);
            }
            finally
            {
                if (transaction == null)
                    con.Close();
            }
        }

        public static int RunInsertQueryWithoutCloseConnection(this IDbConnection con,
            string insertQuery,
            object param = null,
            IDbTransaction transaction = null)
        {
            string query = $"{insertQuery};{"SELECT SCOPE_IDENTITY()"}";
            return con.Query<int>(query, param, transaction).First();
        }

        /// <summary>
        /// Returns Execute's affected-row count; with an enumerable param, Dapper runs the insert
        /// once per element and sums the counts.
        /// </summary>
        public static int RunMultipleInsertQuery(this IDbConnection con,
            string insertQuery,
            object param = null,
            IDbTransaction transaction = null)
        {
            try
            {
                return con.Execute(insertQuery, param, transaction);
            }
            finally
            {
                if (transaction == null)
                    con.Close();
            }
        }
    }
}
