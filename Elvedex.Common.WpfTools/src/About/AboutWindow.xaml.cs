using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Elvedex.Common.ErrorHandling;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Image = System.Drawing.Image;

namespace Elvedex.Common.WpfTools.About
{
    public partial class AboutWindow
	{
		#region Подготовка

		/// <summary>
		/// Инициализация.
		/// </summary>
		/// <param name="type">Тип компании разработчика программного модуля.</param>
		/// <param name="pathAssembly">Путь к модулю.</param>
		public AboutWindow(Organizations type, string pathAssembly = null)
		{
			// Control defaults are applied before InitializeComponent, so values set in the XAML
			// can still override them.
			ControlHelper.InitializeControlDefaults(this);
			InitializeComponent();

			// DataAbout is the DataContext, so LoadBase must run after this or its writes would
			// fail on a null context.
			DataAbout = new DataAbout();

			// LoadBase throws for Organizations.Other and any undefined value, so the window
			// cannot be built for them.
			LoadBase(type, pathAssembly);

			// The titles are set after LoadBase, and DataAbout raises no change events, so these
			// values only show because bindings read them when the window loads.
			DataAbout.TitleRegisrgy = Properties.Resources.LicensedTo;
			DataAbout.TitleAutorsForDialog = Properties.Resources.Developers;
		}

		#region Enums

		/// <summary>
		/// Организации.
		/// </summary>
        public enum Organizations
		{
			/// <summary>
			/// Основная компания-разработчик.
			/// </summary>
			Elvedex,

			/// <summary>
			/// Компания-партнёр.
			/// </summary>
			RennoriaIT,

			/// <summary>
			/// Группа компаний-партнёров.
			/// </summary>
			GkRennoria,

			/// <summary>
			/// Другая программа.
			/// </summary>
			Other
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Данные из файлы сборки.
		/// </summary>
		public DataAbout DataAbout
		{
			get { return (DataAbout) DataContext; }
			set { DataContext = value; }
		}

		#endregion

		#region SetVisibility

		/// <summary>
		/// Вывод списка авторов.
		/// </summary>
		/// <param name="dictionary">Авторы и их описания.</param>
		public void SetAutors(Dictionary<string, string> dictionary)
        {
            // A Grid with no row definitions still places every child in one implicit row, so a
            // single author needs none added. Two authors add two rows.
            if (dictionary.Count > 1)
                foreach (var rowDefinition in dictionary.Select((t) => new RowDefinition()))
                    GridGroupAutors.RowDefinitions.Add(rowDefinition);

            int count = 0;
            foreach (var author in dictionary)
            {
                // With one author the grid has no defined rows, so the index is allowed to reach
                // the row count.
                if (count > GridGroupAutors.RowDefinitions.Count)
                    throw new Exception("Ошибка: количество строк в таблице авторов меньше количества строк в словаре.");

                var lblName = new Label { VerticalAlignment = VerticalAlignment.Top, Content = new TextBlock { Text = author.Key, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap } };
                var lblValue = new Label { VerticalAlignment = VerticalAlignment.Top, Content = new TextBlock { Text = author.Value, TextWrapping = TextWrapping.Wrap } };

                Grid.SetRow(lblName, count);
                Grid.SetColumn(lblName, 0);

                Grid.SetRow(lblValue, count);
                Grid.SetColumn(lblValue, 1);

                GridGroupAutors.Children.Add(lblName);
                GridGroupAutors.Children.Add(lblValue);

                count++;
            }
            // The group is shown even for an empty dictionary, but WindowLoaded hides it again
            // when the grid has no children.
            SetVisibilityAutors();
		}

		/// <summary>
		/// Вывод изображения логотипа.
		/// </summary>
		/// <param name="image">Изображение.</param>
		public void SetLogo(Image image)
		{
			// The GDI+ image is copied into a Bitmap so its HBITMAP can be turned into a WPF
			// source; IconWorker releases the HBITMAP after the copy.
			using var bmp = new System.Drawing.Bitmap(image);
			var source = IconWorker.ToImage(bmp);
			DataAbout.Logo = source;
			SetVisibilityLogo();
		}

		/// <summary>
		/// Видимость группы "Авторы".
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisibilityAutors(bool on = true)
		{
			GroupBoxGroupAutors.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Видимость кнопки ввода.
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisibilityButtonOk(bool on = true)
		{
			StackPanelButtonOk.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Видимость описания.
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisibilityDescription(bool on = true)
		{
			TextBlockDescription.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Видимость локал поинтов.
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisibilityLocale(bool on = true)
		{
			TextBlockLocale.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Видимость логотипа.
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisibilityLogo(bool on = true)
		{
			// Hidden keeps the logo's space, while the enclosing grid is collapsed.
			ImageLogo.Visibility = on ? Visibility.Visible : Visibility.Hidden;
			LogoGrid.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Видимость группы "Регистрация".
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisibilityRegister(bool on = true)
		{
			GroupBoxRegistry.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Видимость групп об информации об основной компании.
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisiblityInfoElvedex(bool on = true)
		{
			// The parameter is ignored, so this always shows the main company's contacts.
			TextBlockRennoriaIT.Visibility = Visibility.Collapsed;
			TextBlockElvedex.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Видимость групп об информации о компании-партнёре.
		/// </summary>
		/// <param name="on">True - видимость включена.</param>
		public void SetVisiblityInfoRennoriaIT(bool on = true)
		{
			// The parameter is ignored, so this always shows the partner's contacts.
			TextBlockElvedex.Visibility = Visibility.Collapsed;
			TextBlockRennoriaIT.Visibility = Visibility.Visible;
		}

		#endregion

		#region Функции

		/// <summary>
		/// Загрузка аттрибутов сборки.
		/// </summary>
		/// <param name="pathAssembly">Путь к файлу сборки.</param>
		private void LoadAttributeAssembly(string pathAssembly)
		{
			// Without a path the entry assembly is described. This needs a managed entry assembly,
			// since GetEntryAssembly can return null.
			if (string.IsNullOrEmpty(pathAssembly))
				pathAssembly = Assembly.GetEntryAssembly().Location;

			DataAbout.Location = Properties.Resources.Location + ": " + pathAssembly;

			var versionInfo = FileVersionInfo.GetVersionInfo(pathAssembly);
			DataAbout.Name = versionInfo.ProductName;
			// The leading space is part of the displayed text.
			DataAbout.Version = " " + Properties.Resources.Version + ": " + versionInfo.ProductVersion;
			DataAbout.Description = versionInfo.Comments;
			DataAbout.Copyright = versionInfo.LegalCopyright;

			// The group is shown here, but WindowLoaded collapses it again while Register is
			// empty.
			SetVisibilityRegister();
		}

		/// <summary>
		/// Загрузка базы,
		/// </summary>
		/// <param name="type">Тип компании разработчика программного модуля.</param>
		/// <param name="pathAssembly">Путь к модулю.</param>
		private void LoadBase(Organizations type, string pathAssembly = null)
		{
			switch (type)
			{
				case Organizations.Elvedex:
					SetLogo(Properties.Resources.Elvedex);
					DataAbout.Company = Properties.Resources.GroupOfCompanies + " Elvedex ";
					DataAbout.LinkMailText = "info@elvedex.example";
					DataAbout.LinkUriText = "www.elvedex.example";
					DataAbout.Phone = Properties.Resources.Phone + ": (000) 0-0000-0";
					StackPanelInfo.Width = 120;
					ImageLogo.Width = 250;

					// The pack URI points to an icon resource compiled into this library, so the
					// file must keep this path and its Resource build action.
					var uri = new Uri("pack://application:,,,/Elvedex.Common.WpfTools;component/About/Images/elvedex.ico", UriKind.RelativeOrAbsolute);
					Icon = BitmapFrame.Create(uri);
					break;

				case Organizations.RennoriaIT:
					SetLogo(Properties.Resources.Rennoria);
					// The partner variants set no mail text, so only the site link is shown.
					TextBlockElvedex.Visibility = Visibility.Collapsed;
					TextBlockRennoriaIT.Visibility = Visibility.Visible;
					DataAbout.Company = "ЗАО \"Пример – \nПрограммные решения\"";
					DataAbout.LinkUriText = "www.rennoria.example";
					DataAbout.Phone = "тел: (000) 00-00-00";
					StackPanelInfo.Width = 136;
					ImageLogo.Width = 276;
					break;
				case Organizations.GkRennoria:
					SetLogo(Properties.Resources.RennoriaCompanyGroup);
					TextBlockElvedex.Visibility = Visibility.Collapsed;
					TextBlockRennoriaIT.Visibility = Visibility.Visible;
					DataAbout.Company = "Группа компаний\n\"Пример\"";
					DataAbout.LinkUriText = "www.rennoria.example";
					DataAbout.Phone = "тел: +7 000 000 00 00";
					StackPanelInfo.Width = 136;
					ImageLogo.Width = 276;
					break;
				default: throw new Exception(Properties.Resources.NotDefinedOrganization + ".");
			}
			// Assembly attributes load after the company details, so the product name, and with it
			// the window title, comes from the module file.
			LoadAttributeAssembly(pathAssembly);
		}

		#endregion

		#region Методы интерфейса

		/// <summary>
		/// Открытие сайта или почтового клиента.
		/// </summary>
		private void OpenUriOrMail(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// A hyperlink with an empty address is ignored and the event is left unhandled.
				if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString))
				{
					Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
					e.Handled = true;
				}
			}
			catch (Exception exception)
			{
				// A failure to start the browser or mail client is shown to the user instead of
				// closing the window.
				Dialog.ShowMessage(exception);
			}
		}

		/// <summary>
		/// Загрузка информации о сборке.
		/// </summary>
		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			// This runs after all setters, so empty data overrides earlier SetVisibility calls
			// that showed these parts.
			TextBlockDescription.Visibility = string.IsNullOrEmpty(DataAbout.Description)
				? Visibility.Collapsed
				: Visibility.Visible;

			GroupBoxRegistry.Visibility = string.IsNullOrEmpty(DataAbout.Register)
				? Visibility.Collapsed
				: Visibility.Visible;

			GroupBoxGroupAutors.Visibility = GridGroupAutors.Children.Count > 0
				? Visibility.Visible
				: Visibility.Collapsed;
		}

		#endregion
	}
}
