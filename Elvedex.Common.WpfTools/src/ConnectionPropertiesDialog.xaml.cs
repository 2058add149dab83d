/*
 * A dialog edits a SQL Server connection string and keeps it encrypted in settings.xml, in a
 * folder named after ApplicationName under the user's local application data. On load it either
 * writes a default file or decrypts the stored string into a SqlConnectionStringBuilder, which
 * becomes the DataContext the form binds to. When an accepted dialog closes, it copies the
 * password, user and authentication choice back and optionally creates the database. It then opens
 * SqlConnection and saves the re-encrypted string; any failure keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools
{
    public partial class ConnectionPropertiesDialog
    {
        /// <summary>
        /// Shared by load and close: it is both the DataContext and the source of the saved string,
        /// so edits made through bindings reach the file.
        /// </summary>
        private SqlConnectionStringBuilder _sqlConnectionStringBuilder;
        /// <summary>
        /// Defaults to true, matching the integrated-security string written on first run; only
        /// loading an existing file overwrites it.
        /// </summary>
        public static readonly DependencyProperty IsWindowsAuthenticationProperty =
            DependencyProperty.Register("IsWindowsAuthentication", typeof(bool), typeof(ConnectionPropertiesDialog),
                                        new UIPropertyMetadata(true));

        /// <summary>
        /// Held for the dialog's lifetime, so closing updates the same connection element that
        /// loading created or read, then saves it back to _filename.
        /// </summary>
        private readonly XmlDocument xmlDocument = new XmlDocument();
        private string _filename;

        public ConnectionPropertiesDialog(string applicationName)
        {
            CreateDatabase = false;
            InitializeComponent();
            ApplicationName = applicationName;
        }


        public SqlConnection SqlConnection { get; set; }

        public string CryptedConnectionString { get; set; }


        private string _defaultDataSource;

        public string DefaultDataSource
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultDataSource))
                    return "(.)";
                return _defaultDataSource;
            }
            set { _defaultDataSource = value; }
        }

        private string _defaultInitialCatalog;

        public string DefaultInitialCatalog
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultInitialCatalog))
                    return "default";
                return _defaultInitialCatalog;
            }
            set { _defaultInitialCatalog = value; }
        }

        private string _cryptPassword;

        public string CryptPassword
        {
            get
            {
                if (string.IsNullOrEmpty(_cryptPassword))
                    return "CRYPT_PASSWORD_PLACEHOLDER";
                return _cryptPassword;
            }
            set { _cryptPassword = value; }
        }

        public bool IsWindowsAuthentication
        {
            get { return (bool)GetValue(IsWindowsAuthenticationProperty); }
            set { SetValue(IsWindowsAuthenticationProperty, value); }
        }

        public bool CreateDatabase { get; set; }


        private string _applicationName;

        public string ApplicationName
        {
            get
            {
                // Falls back to the simple name of the assembly containing this code, the text
                // before the first comma of its full name.
                if (string.IsNullOrEmpty(_applicationName))
                    return Assembly.GetExecutingAssembly().FullName.Split(',')[0];

                return _applicationName;
            }
            set { _applicationName = value; }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                             "\\" + ApplicationName;

            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            _filename = folderPath + "\\settings.xml";
            // On first run it builds a settings root with one connection element whose string
            // attribute holds the encrypted default (DefaultDataSource, DefaultInitialCatalog,
            // integrated security), then saves it.
            if (!File.Exists(_filename))
            {
                var root = xmlDocument.CreateElement("settings");
                xmlDocument.AppendChild(root);
                var itemElement = xmlDocument.CreateElement("connection");
                itemElement.Attributes.Append(xmlDocument.CreateAttribute("string"));
                _sqlConnectionStringBuilder = new SqlConnectionStringBuilder
                {
                    DataSource = DefaultDataSource,
                    InitialCatalog = DefaultInitialCatalog,
                    IntegratedSecurity = true
                };


                var connectionString = _sqlConnectionStringBuilder.ConnectionString;

                itemElement.Attributes["string"].InnerText = Crypt.Encrypt(connectionString, CryptPassword);
                xmlDocument.ChildNodes[0].AppendChild(itemElement);
                xmlDocument.Save(_filename);
            }
            else
                try
                {
                    xmlDocument.Load(_filename);
                    // Reads the first child of the root element, so the connection element must
                    // stay first in the file.
                    var str = Crypt.Decrypt(xmlDocument.ChildNodes[0].ChildNodes[0].Attributes["string"].InnerText, CryptPassword);
                    _sqlConnectionStringBuilder =
                        new SqlConnectionStringBuilder(str);
                    IsWindowsAuthentication = _sqlConnectionStringBuilder.IntegratedSecurity;
                }
                catch (Exception ex)
                {
                    // On a read or decrypt failure the dialog opens on an empty connection.
                    _sqlConnectionStringBuilder = new SqlConnectionStringBuilder();
                    Dialog.ShowMessage(ex);
                }

            DataContext = _sqlConnectionStringBuilder;
            serverNameTextBox.SelectionStart = serverNameTextBox.Text.Length;
            // PasswordBox.Password is not a dependency property and cannot be bound, so it is
            // copied in by hand here and copied back on closing.
            passwordBox.Password = ((SqlConnectionStringBuilder)DataContext).Password;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Only an accepted dialog is applied; cancelling closes without touching the file.
            if (DialogResult == true)
            {
                // Same object as _sqlConnectionStringBuilder, so the values set here are in the
                // ConnectionString read below.
                var builder = (SqlConnectionStringBuilder)DataContext;
                builder.Password = passwordBox.Password;
                builder.UserID = NameTextBox.Text;
                builder.IntegratedSecurity = IsWindowsAuthentication;
                builder.PersistSecurityInfo = true;

                SqlConnection = new SqlConnection(_sqlConnectionStringBuilder.ConnectionString);
                try
                {
                    // When CreateDatabase is set, a missing database is created before the
                    // connection is opened.
                    if (CreateDatabase)
                    {
                        if (DatabaseHelper.CheckIfDatabaseExists(builder) == false)
                            DatabaseHelper.CreateDatabase(builder);
                    }

                    // The string is encrypted and saved only after Open succeeds; if anything
                    // throws, e.Cancel keeps the dialog open, the file keeps its old string and
                    // CryptedConnectionString is not updated.
                    SqlConnection.Open();
                    var topElements = xmlDocument.ChildNodes[0].ChildNodes;

                    CryptedConnectionString = Crypt.Encrypt(_sqlConnectionStringBuilder.ConnectionString, CryptPassword);
                    topElements[0].Attributes["string"].InnerText = CryptedConnectionString;
                    xmlDocument.Save(_filename);
                }
                catch (Exception ex)
                {
                    e.Cancel = true;
                    Dialog.ShowMessage(ex);
                }
            }
        }
    }
}
