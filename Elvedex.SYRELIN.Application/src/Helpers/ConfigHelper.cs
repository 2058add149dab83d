using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Elvedex.Common;
using Elvedex.SYRELIN.Application.Properties;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.WpfTools.Commands;
using Telerik.Windows.Controls;

using Configuration = Elvedex.SYRELIN.Common.Helpers.Configuration;

namespace Elvedex.SYRELIN.Application.Helpers
{
	/// <summary>
	/// Chooses, applies and saves the interface culture, and opens the settings window.
	/// </summary>
	public static class ConfigHelper
	{
		#region  Fields

		private const string ConfigFileName = "config.xml";

		private static readonly CommandsFactory CommandsFactory = new CommandsFactory();

		/// <summary>
		/// Путь к папке исполняемой сборки.
		/// </summary>
		private static readonly string CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		private static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");
		private static readonly CultureInfo RussianCulture = new CultureInfo("ru-RU");

		private static ICommand _openSettingsCommand;

		#endregion

		/// <summary>
		/// Список доступных культур для интерфейса.
		/// </summary>
		public static IEnumerable<CultureInfo> AvailableCultures => new[] {RussianCulture, DefaultCulture};

		/// <summary>
		/// Текущая культура интерфейса.
		/// </summary>
		public static CultureInfo CurrentCulture => GetCurrentCulture();

		/// <summary>
		/// Возвращает команду для открытия окна настроек.
		/// </summary>
		public static ICommand OpenSettingsCommand => _openSettingsCommand ??
													  (_openSettingsCommand =
													   CommandsFactory.CreateRelayCommand(ShowSyrelinSettings,
																				   param => true));

		/// <summary>
		/// Устанавливает культуру по умолчанию для приложения и ресурсов локализации.
		/// </summary>
		public static void SetCultureInThread()
		{
			// The culture saved in the settings dialog, else the thread UI culture, is limited to the
			// available ones, so anything other than Russian or English becomes en-US.
			var culture = GetCurrentCulture();
			SetDefaultCulture(culture);
			// Localized resources get the culture explicitly so they do not depend on the thread's
			// culture.
			Ru.SYRELIN.Localization.Properties.Resources.Culture = culture;
		}

		/// <summary>
		/// Сохраняет настройки выбранной культуры в конфигурационный файл.
		/// </summary>
		public static void SetCultureSettings(CultureInfo cultureInfo)
		{
			// Only the two-letter language code is stored, for example "ru", which matches how
			// GetCurrentCultureByName reads it back.
			Properties.Settings.Default.CurrentCulture = cultureInfo.TwoLetterISOLanguageName;
			Properties.Settings.Default.Save();
		}

		private static void ShowSyrelinSettings(object owner)
		{
			var currentWindow = owner as Window;

			if (currentWindow == null)
			{
				var window = owner as RadWindow;
				if (window == null) return;

				currentWindow = Window.GetWindow(window);
				if (currentWindow == null) return;
			}
			Helper.ShowSyrelinSettings(currentWindow);
		}

		/// <summary>
		/// Sets private CultureInfo fields by reflection so that threads created later also get
		/// this culture; these are internal framework names, and if they are absent InvokeMember
		/// throws, which is rethrown with the same message.
		/// </summary>
		private static void SetDefaultCulture(CultureInfo culture)
		{
			var type = typeof(CultureInfo);
			try
			{
				type.InvokeMember("s_userDefaultCulture",
								  BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
								  null, culture, new object[] { culture });

				type.InvokeMember("s_userDefaultUICulture",
								  BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
								  null, culture, new object[] { culture });
			}
			catch (Exception e)
			{

				throw new Exception(e.Message, e);
			}
		}

		private static Configuration GetConfiguration()
		{
			var configurationFileName = Path.Combine(CurrentDirectory, ConfigFileName);

			if (!File.Exists(configurationFileName))
			{
				// A missing config file yields null and is not treated as an error.
				return null;
			}

			return XmlFileWorker.Load<Configuration>(configurationFileName);
		}

		/// <summary>
		/// Возвращает текущую культуру интерфейса.
		/// </summary>
		private static CultureInfo GetCurrentCulture()
		{
			return GetCurrentCultureByName((GetCurrentCultureFromSettings() ?? Thread.CurrentThread.CurrentUICulture).TwoLetterISOLanguageName);
		}

		private static CultureInfo GetCurrentCultureFromSettings()
		{
			if (string.IsNullOrWhiteSpace(Properties.Settings.Default.CurrentCulture))
			{
				return null;
			}
			try
			{
				return new CultureInfo(Properties.Settings.Default.CurrentCulture);
			}
			catch (CultureNotFoundException)
			{
				return null;
			}
		}

		private static CultureInfo GetCurrentCultureFromConfig()
		{
			var configuration = GetConfiguration();

			// Both a null configuration and a blank culture yield null; an unknown culture name
			// also yields null rather than throwing.
			if (string.IsNullOrWhiteSpace(configuration?.Culture))
			{
				return null;
			}

			try
			{
				return new CultureInfo(configuration.Culture);
			}
			catch (CultureNotFoundException)
			{
				return null;
			}
		}

		/// <summary>
		/// Возвращает доступную культуру по двухбуквенному имени языка или культуру по умолчанию.
		/// </summary>
		private static CultureInfo GetCurrentCultureByName(string name)
		{
			return AvailableCultures.FirstOrDefault(culture => culture.TwoLetterISOLanguageName == name) ?? DefaultCulture;
		}
	}
}
