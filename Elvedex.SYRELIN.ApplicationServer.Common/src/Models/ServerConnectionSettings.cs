/*
 * SQL Server settings using SQL authentication. For server "srv" and database "db",
 * GetConnectionString gives Data Source=srv;Initial Catalog=db;Integrated Security=False plus the
 * user id and password, with values quoted by the builder where needed.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Elvedex.SYRELIN.ApplicationServer.Common.Interfaces;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Models
{
    public class ServerConnectionSettings : IServerConnectionSettings
    {
        public string ServerName { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public List<string> DatabaseNames { get; set; }

        public string GetConnectionString(string databaseName)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = ServerName,
                InitialCatalog = databaseName,
                IntegratedSecurity = false,
                UserID = Login,
                Password = Password
            };

            return builder.ConnectionString;
        }
    }
}
