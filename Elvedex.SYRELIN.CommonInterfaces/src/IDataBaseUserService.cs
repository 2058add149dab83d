/*
 * Contract for database login accounts: create an SQL or Active Directory user, change a password,
 * delete a user, and check that a name exists.
 */
namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Сервис работы с пользователями базы данных
    /// </summary>
    public interface IDataBaseUserService
    {
        void CreateSqlUser(string userName, string userPassword);

        void CreateActiveDirectorySqlUser(string userName);

        /// <summary>
        /// isReconnected defaults to false when callers omit it.
        /// </summary>
        void ChangeSqlUserPassword(string userName, string newUserPassword, bool isReconnected = false);

        void DeleteUser(string userName);

        bool CheckExistingUser(string userName);
    }
}
