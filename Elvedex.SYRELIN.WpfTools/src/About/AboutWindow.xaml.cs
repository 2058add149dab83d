using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Elvedex.SYRELIN.WpfTools.Properties;

namespace Elvedex.SYRELIN.WpfTools.About
{
    /// <summary>
    /// Логика взаимодействия для AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        /// <param name="type">Тип организации.</param>
        /// <param name="pathAssembly">Путь к файлу-сборки. Для получения атрибутов.</param>
        public AboutWindow(Organizations type, string pathAssembly = null)
        {
            ControlHelper.InitializeControlDefaults(this);
            // InitializeComponent has to run before LoadBase, because LoadBase and SetLogo set
            // properties on named XAML controls that exist only after it.
            InitializeComponent();
            // The data object has to exist before LoadBase, since SetLogo and
            // LoadAttributeAssembly write into it through the DataAbout property.
            DataAbout = new DataAbout();
            LoadBase(type, pathAssembly);

            // The titles are set after LoadBase, so they are filled only when the organization
            // switch did not throw.
            DataAbout.TitleRegisrgy = Properties.Resources.LicensedTo;
            DataAbout.TitleAutorsForDialog = Properties.Resources.Developers;
        }

        /// <summary>
        /// Организация.
        /// </summary>
        public enum Organizations
        {
            /// <summary>
            /// Компания-разработчик.
            /// </summary>
            Elvedex,

            /// <summary>
            /// Компания-партнёр.
            /// </summary>
            RennoriaIT,

            /// <summary>
            /// Группа компаний партнёра.
            /// </summary>
            GkRennoria,

            /// <summary>
            /// Иная.
            /// </summary>
            Other
        }

        #region Properties

        /// <summary>
        /// Дополнительная информация об окне.
        /// </summary>
        public DataAbout DataAbout
        {
            // The getter casts DataContext, so it returns null if no context is set and throws
            // InvalidCastException if the context holds another type.
            get
            {
                return (DataAbout) DataContext;
            }

            set
            {
                DataContext = value; 
            }
        }

        #endregion

        /// <summary>
        /// Установка авторских прав.
        /// </summary>
        public void SetAutors(System.Collections.Generic.Dictionary<string, string> dictionary)
        {
            // Row definitions are added only for two or more entries. With one or zero entries the
            // grid keeps whatever rows it already has.
            if (dictionary.Count > 1)
            {
                // The Select lambda ignores each entry and yields one new RowDefinition per entry.
                // Three authors, for example, add three rows.
                foreach (var rowDefinition in dictionary.Select(t => new System.Windows.Controls.RowDefinition()))
                {
                    GridGroupAutors.RowDefinitions.Add(rowDefinition);
                }             
            }

            // ReSharper disable once InconsistentNaming
            var i = 0;
            // Rows follow the dictionary's enumeration order. A null dictionary already fails at
            // the Count check above.
            foreach (var pair in dictionary)
            {
                if (i > GridGroupAutors.RowDefinitions.Count)
                    throw new Exception(
                        "Ошибка: количество строк в таблице авторов меньше количества строк в словаре.");

                // Each entry becomes two wrapping labels in the same row: the key in bold in
                // column 0 and the value in column 1.
                var firstContentTextBlock = new System.Windows.Controls.Label
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = new System.Windows.Controls.TextBlock()
                    {
                        Text = pair.Key,
                        FontWeight = System.Windows.FontWeights.Bold,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    }
                };
                var secondContentTextBlock = new System.Windows.Controls.Label
                {
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Content = new System.Windows.Controls.TextBlock()
                    {
                        Text = pair.Value,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    }
                };

                // Row index i advances once per entry, so the first pair lands in row 0, the
                // second in row 1, and so on.
                System.Windows.Controls.Grid.SetRow(firstContentTextBlock, i);
                System.Windows.Controls.Grid.SetColumn(firstContentTextBlock, 0);

                System.Windows.Controls.Grid.SetRow(secondContentTextBlock, i);
                System.Windows.Controls.Grid.SetColumn(secondContentTextBlock, 1);

                GridGroupAutors.Children.Add(firstContentTextBlock);
                GridGroupAutors.Children.Add(secondContentTextBlock);
                i++;
            }
            // Shows the group even if the dictionary was empty. WindowLoaded later collapses it
            // again when the grid has no children.
            SetVisibilityAutors();
        }

        /// <summary>
        /// Native GDI call used by SetLogo to free the bitmap handle that GetHbitmap creates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Установка логотипа.
        /// </summary>
        /// <param name="image">Изображение.</param>
        public void SetLogo(System.Drawing.Image image)
        {
            // The image is copied into a new Bitmap for GetHbitmap. The using declaration disposes
            // this copy when the method returns.
            using var src = new Bitmap(image);
            // GetHbitmap creates a GDI handle, which DeleteObject releases after the copy.
            var hBitmap = src.GetHbitmap();
            // Builds a WPF BitmapSource from the GDI handle with no palette, the full source
            // rectangle and default size options, so the logo can be bound as an ImageSource.
            var imgsrc = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);

            // Stores the converted image in DataAbout.Logo and then makes the logo area visible.
            DataAbout.Logo = imgsrc;
            SetVisibilityLogo();
        }

        /// <summary>
        /// Установка атрибутов.
        /// </summary>
        /// <param name="pathAssembly">Путь к файлу-сборке. Для получения атрибутов.</param>
        private void LoadAttributeAssembly(string pathAssembly)
        {
            // With no path given, version attributes come from the process's entry assembly.
            if (string.IsNullOrEmpty(pathAssembly))
                pathAssembly = Assembly.GetEntryAssembly().Location;
            DataAbout.Location = Properties.Resources.Location + ": " + pathAssembly;

            // The strings come from the file's Win32 version resource: ProductName,
            // ProductVersion, Comments and LegalCopyright. A missing file makes GetVersionInfo
            // throw.
            var info = FileVersionInfo.GetVersionInfo(pathAssembly);
            DataAbout.Name = info.ProductName;
            // The leading space is part of the stored version text, so it is shown as given.
            DataAbout.Version = " " + Properties.Resources.Version + ": " + info.ProductVersion;
            DataAbout.Description = info.Comments;
            DataAbout.Copyright = info.LegalCopyright;

            // Only turns the registration group on here. WindowLoaded collapses it again if
            // Register is still empty.
            SetVisibilityRegister(on: true);
        }

        /// <summary>
        /// Установка базванной информации в зависимости от типа организации.
        /// </summary>
        /// <param name="type">Тип организации.</param>
        /// <param name="pathAssembly">Путь к файлу-сборке. Для получения атрибутов.</param>
        private void LoadBase(Organizations type, string pathAssembly = null)
        {
            // Each known organization sets its own logo, company text, contacts and matching
            // widths for the info panel and the logo. Any other value, including Other, throws,
            // which makes the constructor fail.
            switch (type)
            {
                case Organizations.Elvedex:
                    // Only this case sets the mail text and the window icon. The other cases leave
                    // LinkMailText null and keep the default icon.
                    SetLogo(Properties.Resources.Elvedex);

                    DataAbout.Company = Properties.Resources.GroupOfCompanies + " Elvedex ";
                    DataAbout.LinkMailText = "info@company-a.example";
                    DataAbout.LinkUriText = "www.company-a.example";
                    DataAbout.Phone = Properties.Resources.Phone + ": (000) 555-01-01";
                    StackPanelInfo.Width = 120;
                    ImageLogo.Width = 250;

                    // A pack URI that points at an icon embedded as a resource in this library's
                    // assembly.
                    var icon = new Uri("pack://application:,,,/Elvedex.SYRELIN.WpfTools;component/About/Images/elvedex.ico",
                        UriKind.RelativeOrAbsolute);
                    Icon = BitmapFrame.Create(icon);
                    break;

                case Organizations.RennoriaIT:
                    SetLogo(Properties.Resources.Rennoria);
                    // Both partner cases swap which of the two info text blocks is visible, as
                    // SetVisiblityInfoRennoriaIT does.
                    TextBlockElvedex.Visibility = System.Windows.Visibility.Hidden;
                    TextBlockRennoriaIT.Visibility = System.Windows.Visibility.Visible;

                    DataAbout.Company = "ЗАО \"Северный ключ – \nПрограммные решения\"";
                    DataAbout.LinkUriText = "www.company-b.example";
                    DataAbout.Phone = "тел: (000) 555-01-02";
                    StackPanelInfo.Width = 136;
                    ImageLogo.Width = 276;
                    break;

                case Organizations.GkRennoria:
                    SetLogo(Properties.Resources.RennoriaCompanyGroup);
                    TextBlockElvedex.Visibility = System.Windows.Visibility.Hidden;
                    TextBlockRennoriaIT.Visibility = System.Windows.Visibility.Visible;

                    DataAbout.Company = "Группа компаний\n\"Северный ключ\"";
                    DataAbout.LinkUriText = "www.company-b.example";
                    DataAbout.Phone = "тел: +7 000 555 01 03";
                    StackPanelInfo.Width = 136;
                    ImageLogo.Width = 276;
                    break;

                default:
                    throw new Exception(Properties.Resources.NotDefinedOrganization + ".");
            }

            // Runs only after a successful switch, since every unknown type has thrown by then.
            LoadAttributeAssembly(pathAssembly);
        }

        /// <summary>
        /// Открыть почту или ссылку.
        /// </summary>
        /// <param name="sender">Объект.</param>
        /// <param name="e">Аргументы выбора.</param>
        private void OpenUriOrMail(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Starts nothing for a missing or empty URI and leaves e.Handled false in that
                // case.
                if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString))
                {
                    // UseShellExecute is set to true so the shell opens the URI with its
                    // registered handler (browser or mail client). Without it, .NET Core treats
                    // the URI as an executable name and fails.
                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // A failure to start the handler is shown to the user instead of escaping the
                // event handler.
                ErrorHandling.Dialog.ShowMessage(ex);
            }
        }

        /// <summary>
        /// Установка или скрытие автороских прав.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisibilityAutors(bool on = true)
        {
            // Collapsed, not Hidden, so the hidden group takes up no layout space. The toggles
            // below follow the same pattern.
            GroupBoxGroupAutors.Visibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Установка или скрытие кнопки закрытия окна.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisibilityButtonOk(bool on = true)
        {
            StackPanelButtonOk.Visibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Установка или скрытие описания.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisibilityDescription(bool on = true)
        {
            TextBlockDescription.Visibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Установка или скрытие локализации и кодировки.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisibilityLocale(bool on = true)
        {
            TextBlockLocale.Visibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Установка или скрытие логотипа.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisibilityLogo(bool on = true)
        {
            // The image is Hidden while its container grid is Collapsed, so the whole logo area
            // drops out of the layout.
            ImageLogo.Visibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            LogoGrid.Visibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Установка или скрытие регистрации.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisibilityRegister(bool on = true)
        {
            GroupBoxRegistry.Visibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Отображение информации о компании-разработчике.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisiblityInfoElvedex(bool on = true)
        {
            // Shows the developer text block and hides the partner one.
            TextBlockRennoriaIT.Visibility = System.Windows.Visibility.Hidden;
            TextBlockElvedex.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Отображение информации о компании-партнёре.
        /// </summary>
        /// <param name="on">Включить.</param>
        public void SetVisiblityInfoRennoriaIT(bool on = true)
        {
            // Shows the partner text block and hides the developer one.
            TextBlockElvedex.Visibility = System.Windows.Visibility.Hidden;
            TextBlockRennoriaIT.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Обработчик загрузки окна.
        /// </summary>
        /// <param name="sender">Объект.</param>
        /// <param name="e">Аргументы.</param>
        private void WindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // At load, each section's visibility follows its data: no description hides the
            // description text, no Register value hides the registration group, and an authors
            // grid with no children hides the authors group. This overrides earlier SetVisibility
            // calls for these three sections.
            TextBlockDescription.Visibility = string.IsNullOrEmpty(DataAbout.Description)
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
            GroupBoxRegistry.Visibility = string.IsNullOrEmpty(DataAbout.Register)
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
            GroupBoxGroupAutors.Visibility = GridGroupAutors.Children.Count > 0
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }
    }
}
