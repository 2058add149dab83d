/*
 * Checks that server connection settings become a SQL Server connection string, and that
 * MultiConnectionHolder and EventMessageService refuse requests when settings are missing or the
 * database is not listed. Each test gets new settings from Settings(), so no state carries between
 * tests. A holder must receive SetConnection before it can hand out connections, and the service
 * is built on top of that holder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Elvedex.SYRELIN.ApplicationServer.Common.Models;
using Elvedex.SYRELIN.ApplicationServer.Common.Services;
using Xunit;

namespace SYRELIN.Tests.ApplicationServer
{
    public class ConnectionTests
    {
        /// <summary>
        /// Returns new settings on each call, with a SQL login and password and "Db1" as the only
        /// listed database.
        /// </summary>
        private static ServerConnectionSettings Settings()
        {
            return new ServerConnectionSettings
            {
                ServerName = "sql01\\SYRELIN",
                Login = "syrelin",
                Password = "secret",
                DatabaseNames = new List<string> { "Db1" }
            };
        }

        [Fact]
        public void ConnectionStringNamesTheDatabaseWithTheServerLogin()
        {
            // Parsing the text back with SqlConnectionStringBuilder lets each key be checked
            // regardless of key order or spelling in the generated string.
            var builder = new SqlConnectionStringBuilder(Settings().GetConnectionString("Db1"));

            Assert.Equal("sql01\\SYRELIN", builder.DataSource);
            Assert.Equal("Db1", builder.InitialCatalog);
            // A login and password are given, so Windows authentication must be off.
            Assert.False(builder.IntegratedSecurity);
            Assert.Equal("syrelin", builder.UserID);
            Assert.Equal("secret", builder.Password);
        }

        [Fact]
        public void HolderRefusesConnectionBeforeSettingsAreSet()
        {
            var holder = new MultiConnectionHolder();

            // A new holder has no settings yet, so both calls must throw a plain Exception, and
            // the first one's message mentions the connection settings.
            var error = Assert.Throws<Exception>(() => holder.GetConnection("Db1"));
            Assert.Contains("connection settings", error.Message);
            Assert.Throws<Exception>(() => holder.GetConnectionSettings());
        }

        [Fact]
        public async Task EventMessagesRefuseADatabaseNotInTheSettings()
        {
            var holder = new MultiConnectionHolder();
            holder.SetConnection(Settings());
            var service = new EventMessageService(holder);
            // "Other" is not in DatabaseNames, which holds only "Db1", so the service must refuse
            // it and quote the name in the message.
            var user = new User { ResourceId = Guid.NewGuid(), DatabaseName = "Other" };

            var error = await Assert.ThrowsAsync<Exception>(() => service.GetAllForUser(user));
            Assert.Contains("\"Other\"", error.Message);
        }
    }
}
