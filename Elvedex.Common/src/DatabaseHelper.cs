using System;
using System.Data.SqlClient;
using System.IO;

namespace Elvedex.Common
{
    /// <summary>
    /// Работа с базой данных
    /// </summary>
    public static class DatabaseHelper
    {
        /// <summary>
        /// проверка существует ли база данных
        /// </summary>
        /// <param name="sqlConnectionStringBuilder">строка подключения</param>
        /// <returns>true - существует</returns>
        public static bool? CheckIfDatabaseExists(SqlConnectionStringBuilder sqlConnectionStringBuilder)
        {
            // The server is queried through master because the target database may not exist yet.
            // The builder's catalog is restored at once, so the caller's builder is left
            // unchanged.
            var db = sqlConnectionStringBuilder.InitialCatalog;
            sqlConnectionStringBuilder.InitialCatalog = "master";
            using (var con = new SqlConnection(sqlConnectionStringBuilder.ConnectionString))
            {
                sqlConnectionStringBuilder.InitialCatalog = db;
                var cmd = new SqlCommand("SELECT Count(name) FROM sys.databases WHERE [name]=@name", con);
                cmd.Parameters.AddWithValue("@name", db ?? string.Empty);
                con.Open();
                // Always returns true or false, never null, despite the nullable return type.
                return Convert.ToInt32(cmd.ExecuteScalar()) != 0;
            }
        }

        /// <summary>
        /// Создание базы данных
        /// </summary>
        /// <param name="sqlConnectionStringBuilder">строка подключения</param>
        public static void CreateDatabase(SqlConnectionStringBuilder sqlConnectionStringBuilder)
        {
            var db = sqlConnectionStringBuilder.InitialCatalog;
            // Connects through master because the database being created cannot be the initial
            // catalog.
            sqlConnectionStringBuilder.InitialCatalog = "master";
            using (var con = new SqlConnection(sqlConnectionStringBuilder.ConnectionString))
            {
                sqlConnectionStringBuilder.InitialCatalog = db;
                con.Open();
                // The name is bracket-quoted and "]" is doubled, so a name such as "a]b" becomes
                // [a]]b].
                using (var createCmd = new SqlCommand("Create database [" + (db ?? string.Empty).Replace("]", "]]") + "]", con))
                {
                    createCmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Выполнить все запросы из файлов в папке
        /// </summary>
        /// <param name="directoryInfo">Данные о папке</param>
        /// <param name="sqlConnection">Строка подключения</param>
        public static void ExecuteAllQueries(DirectoryInfo directoryInfo, SqlConnection sqlConnection)
        {
            // Files run in the order GetFiles returns them. Every file in the folder is executed,
            // whatever its extension.
            var files = directoryInfo.GetFiles();
            foreach (var fileInf in files)
            {
                ExecuteCommandsFromFile(fileInf, sqlConnection);
            }
        }

        /// <summary>
        /// Выполнить все запросы из файла
        /// </summary>
        /// <param name="fileInfo">данные о файле</param>
        /// <param name="sqlConnection">Строка подключения</param>
        public static void ExecuteCommandsFromFile(FileInfo fileInfo, SqlConnection sqlConnection)
        {
            // Batches are split only on CRLF followed by "GO". A file with LF-only line ends runs
            // as one batch. Text after GO on the same line stays at the start of the next batch.
            var splitter = new string[] { "\r\nGO" };

            var sr = fileInfo.OpenText();
            var data = sr.ReadToEnd().Split(splitter, StringSplitOptions.RemoveEmptyEntries);

            foreach (var query in data)
            {
                new SqlCommand(query, sqlConnection).ExecuteNonQuery();
            }

            sr.Close();
        }


        /// <summary>
        /// Получить версию данных
        /// </summary>
        /// <param name="sqlConnection">соединение с базой</param>
        /// <returns>Версия базы данных</returns>
        public static string GetSettingsVersion(SqlConnection sqlConnection)
        {
            // Requires a row with module 'DB'. Without one ExecuteScalar returns null and ToString
            // throws.
            string dbVersion = new SqlCommand("Select [version] from Settings where module = 'DB'", sqlConnection).ExecuteScalar().ToString();
            return dbVersion;
        }


        /// <summary>
        /// сохранить версию данных
        /// </summary>
        /// <param name="sqlConnection">подключение к бд</param>
        /// <param name="version">версия</param>
        public static void SetSettingsVersion(SqlConnection sqlConnection, string version)
        {
            var cmd = new SqlCommand("Update Settings set [Version] = @version where module = 'DB'", sqlConnection);
            // A null version is stored as an empty string. If no 'DB' row exists, nothing is
            // updated.
            cmd.Parameters.AddWithValue("@version", version ?? string.Empty);
            cmd.ExecuteNonQuery();
        }

    }
}
