/*
 * Stores SQL Server connection details next to an application server URL and its in-use flag, and
 * turns them into a login name and a SqlClient connection string. The IsWindowsAuthentication flag
 * steers every credential method: when it is true, the current Windows identity is used and the
 * stored Login and Password are ignored or refused. Settings round-trip as XML through Serialize
 * and Deserialize, and that form leaves out Login and Password because they are marked XmlIgnore.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.Data.Models
{
    [Serializable]
    [XmlRoot("ConnectionSettings")]
    public class ConnectionSettings
    {
        public ConnectionSettings()
        {
            ServerName = string.Empty;
            IsWindowsAuthentication = true;
            Login = string.Empty;
            Password = string.Empty;
            DatabaseName = string.Empty;
        }

        [JsonProperty]
        [XmlElement("ApplicationServerUrl")]
        public string ApplicationServerUrl { get; set; }

        [JsonProperty]
        [XmlElement("IsApplicationServerInUse")]
        public bool IsApplicationServerInUse { get; set; }

        [JsonProperty]
        [XmlElement("ServerName")]
        public string ServerName { get; set; }

        [JsonProperty]
        [XmlElement("IsWindowsAuthentication")]
        public bool IsWindowsAuthentication { get; set; }

        [XmlElement("IsRememberPassword")]
        public bool IsRememberPassword { get; set; }

        [JsonProperty]
        [XmlIgnore]
        public string Login { get; set; }

        [JsonProperty]
        [XmlIgnore]
        public string Password { get; set; }

        [JsonProperty]
        [XmlElement("DatabaseName")]
        public string DatabaseName { get; set; }

        /// <summary>
        /// With SQL authentication this returns the stored Login as is, even if it is empty;
        /// otherwise it asks Windows for the current account name.
        /// </summary>
        public string GetLogin()
        {
            if (!IsWindowsAuthentication)
            {
                return Login;
            }

            return GetLoginFromActiveDirectory();
        }

        public string GetConnectionString()
        {
            // IntegratedSecurity follows the flag, and the stored credentials go into the string
            // only for SQL authentication, so a Windows connection never carries Login or
            // Password.
            var connectionStrBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder
            {
                DataSource = ServerName,
                InitialCatalog = DatabaseName,
                IntegratedSecurity = IsWindowsAuthentication
            };
            if (IsWindowsAuthentication)
            {
                connectionStrBuilder.UserID = string.Empty;
                connectionStrBuilder.Password = string.Empty;
            }
            else
            {
                connectionStrBuilder.UserID = Login;
                connectionStrBuilder.Password = Password;
            }

            return connectionStrBuilder.ConnectionString;
        }

        private static string GetLoginFromActiveDirectory()
        {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            if (windowsIdentity == null)
            {
                throw new Exception("Не удалось получить Логин текущего пользователя из Active Directory");
            }

            return windowsIdentity.Name;
        }

        /// <summary>
        /// Both Try methods refuse under Windows authentication: reads give null and false, and
        /// writes leave Password untouched and return false.
        /// </summary>
        public bool TryGetPassword(out string password)
        {
            if (IsWindowsAuthentication)
            {
                password = null;
                return false;
            }

            password = Password;
            return true;
        }

        public bool TrySetPassword(string password)
        {
            if (IsWindowsAuthentication)
            {
                return false;
            }

            Password = password;
            return true;
        }

        public string Serialize()
        {
            // Only the XmlElement properties are written. Login and Password are dropped, so a
            // deserialized copy needs them set again for SQL authentication.
            var xmlSerializer = new XmlSerializer(typeof(ConnectionSettings));
            var serializerString = new StringBuilder();
            using (var writer = XmlWriter.Create(serializerString))
            {
                xmlSerializer.Serialize(writer, this);
                return serializerString.ToString();
            }
        }

        /// <summary>
        /// Works on the text alone and ignores this instance's data. Null or empty text, text whose
        /// root CanDeserialize rejects, and any exception all yield null; an exception is also
        /// logged.
        /// </summary>
        public ConnectionSettings Deserialize(string serializedString)
        {
            if (string.IsNullOrEmpty(serializedString))
            {
                return null;
            }

            var xmlSerializer = new XmlSerializer(typeof(ConnectionSettings));
            using (var reader = XmlReader.Create(new StringReader(serializedString)))
            {
                try
                {
                    if (xmlSerializer.CanDeserialize(reader))
                    {
                        return (ConnectionSettings)xmlSerializer.Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    FileLogger.Log(string.Format("Ошибка десериализации настроек подключения:\r\n                                     {0}\r\n                                     Возможно данные повреждены или формат устарел. Строка десериализации:\r\n                                     {1}", e, serializedString), null);
                }

                return null;
            }
        }

        /// <summary>
        /// A shallow copy suffices because every field is a string or bool, so changing a property
        /// on the copy leaves the original as it was.
        /// </summary>
        public ConnectionSettings Clone()
        {
            return MemberwiseClone() as ConnectionSettings;
        }
    }
}
