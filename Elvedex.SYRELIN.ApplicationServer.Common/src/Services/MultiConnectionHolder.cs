/*
 * Keeps one settings object, replaced by SetConnection, and opens a new SqlConnection with it on
 * each GetConnection call. Callers own the returned connection, which the DbConnectionExtension
 * helpers close. Until settings are set, both getters throw.
 */
using System;
using System.Data.Common;
using Elvedex.SYRELIN.ApplicationServer.Common.Interfaces;
using System.Data.SqlClient;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Services
{
    public class MultiConnectionHolder : IMultiConnectionHolder
    {
        private IServerConnectionSettings _serverConnectionSettings;

        /// <summary>
        /// Opens the connection before returning it, so a bad server or bad credentials fail here
        /// rather than at the first command; GetConnection("db") uses the string built for database
        /// "db".
        /// </summary>
        public DbConnection GetConnection(string databaseName)
        {
            IServerConnectionSettings connectionSettings = GetConnectionSettings();

            if (connectionSettings == null)
            {
                throw new Exception("Internal error. Need setup connection settings.");
            }

            string connectionString = connectionSettings.GetConnectionString(databaseName);
            var connection = new SqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        public void SetConnection(IServerConnectionSettings connectionSettings)
        {
            _serverConnectionSettings = connectionSettings;
        }

        public IServerConnectionSettings GetConnectionSettings()
        {
            if (_serverConnectionSettings == null)
            {
                throw new Exception("Internal error. Need setup connection settings.");
            }

            return _serverConnectionSettings;
        }
    }
}
