/*
 * Reads and writes EventMessages rows for a user through Dapper. Each call checks that the
 * holder's settings list the user's database, then opens a fresh connection through the holder.
 * Writes run inside ExecuteTransaction, which commits and closes; reads go through RunSelectQuery,
 * which closes after reading. SetReceived and GetUnreceivedForUser share the IsReceived flag, so a
 * message marked received no longer appears among unreceived ones.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Elvedex.SYRELIN.ApplicationServer.Common.Interfaces;
using Elvedex.SYRELIN.ApplicationServer.Common.Models;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Services
{
    /// <summary>
    /// Stores event messages in the database named by each user. Every operation runs on a pool
    /// thread through Task.Run so the calls don't block the caller.
    /// </summary>
    public class EventMessageService : IEventMessageService
    {
        private readonly IMultiConnectionHolder _connectionHolder;

        public EventMessageService(IMultiConnectionHolder connectionHolder)
        {
            _connectionHolder = connectionHolder;
        }

        /// <summary>
        /// Marks one message received; an Id that matches no row updates nothing and raises no
        /// error.
        /// </summary>
        public Task SetReceived(User user, Guid messageId)
        {
            return Task.Run(() =>
            {
                GetConnection(user).ExecuteTransaction((connection, transaction) =>
                {
                    const string sql = @"
                UPDATE EventMessages
                SET IsReceived = 'TRUE'
                WHERE Id = @Id
            ";
                    connection.Execute(sql, new { Id = messageId }, transaction);
                });
            });
        }

        /// <summary>
        /// Throws before any connection opens if settings are missing or the user's database isn't
        /// listed. The list check is case-sensitive, so "Main" and "main" differ. The returned
        /// connection is already open, as ExecuteTransaction needs.
        /// </summary>
        private DbConnection GetConnection(User user)
        {
            IServerConnectionSettings connectionSettings = _connectionHolder.GetConnectionSettings();

            if (connectionSettings == null)
            {
                throw new Exception("Server connection settings isn't specified");
            }

            string databaseName = user.DatabaseName;

            if (!connectionSettings.DatabaseNames.Contains(databaseName))
            {
                throw new Exception($"Server settings don't contain database name \"{databaseName}\"");
            }

            return _connectionHolder.GetConnection(databaseName);
        }

        /// <summary>
        /// Changes only the Message text; Date, target and flags stay as stored.
        /// </summary>
        public Task Update(User user, EventMessage message)
        {
            return Task.Run(() =>
            {
                GetConnection(user).ExecuteTransaction((connection, transaction) =>
                {
                    const string sql = @"
                UPDATE EventMessages
                SET Message = @Message
                WHERE Id = @Id
            ";
                    connection.Execute(sql, new { message.Id, message.Message }, transaction);
                });
            });
        }

        public Task Delete(User user, Guid messageId)
        {
            return Task.Run(() =>
            {
                GetConnection(user).ExecuteTransaction((connection, transaction) =>
                {
                    const string sql = "DELETE FROM EventMessages WHERE Id = @Id";
                    connection.Execute(sql, new { Id = messageId }, transaction);
                });
            });
        }

        /// <summary>
        /// All inserts share one transaction: if any insert throws, Commit is skipped and none are
        /// committed. An empty sequence commits an empty transaction.
        /// </summary>
        public Task Save(User user, IEnumerable<EventMessage> messages)
        {
            return Task.Run(() =>
            {
                GetConnection(user).ExecuteTransaction((connection, transaction) =>
                {
                    foreach (EventMessage message in messages)
                    {
                        const string sql = @"
                INSERT INTO EventMessages (Id, Date, TargetUserId, Discriminator, Message) VALUES (@Id, @Date, @TargetUserId, @Discriminator, @Message);
                SELECT SCOPE_IDENTITY()";
                        // The SCOPE_IDENTITY scalar is read and discarded; rows are keyed by the
                        // caller-supplied Id.
                        connection.ExecuteScalar<int>(sql, message, transaction);
                    }
                });
            });
        }

        /// <summary>
        /// Returns every message targeted at the user's ResourceId, received or not, as a list.
        /// </summary>
        public Task<List<EventMessage>> GetAllForUser(User user)
        {
            return Task.Run(() =>
            {
                IEnumerable<EventMessage> allMessages = GetConnection(user)
                    .RunSelectQuery<EventMessage>("SELECT * FROM EventMessages WHERE TargetUserId = @TargetUserId",
                        new { TargetUserId = user.ResourceId });
                return allMessages.ToList();
            });
        }

        /// <summary>
        /// Like GetAllForUser, but limited to rows whose IsReceived is false, which are those
        /// SetReceived hasn't marked yet.
        /// </summary>
        public Task<List<EventMessage>> GetUnreceivedForUser(User user)
        {
            return Task.Run(() =>
            {
                IEnumerable<EventMessage> allMessages = GetConnection(user)
                    .RunSelectQuery<EventMessage>("SELECT * FROM EventMessages WHERE TargetUserId = @TargetUserId AND IsReceived = 'FALSE'",
                        new { TargetUserId = user.ResourceId });
                return allMessages.ToList();
            });
        }
    }
}
