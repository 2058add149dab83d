/*
 * Resolves the application's language and two numeric codes from config.xml, which sits in the
 * directory of the executing assembly. Every public call reloads the file through
 * GetConfiguration, which returns null when the file is absent, so callers fall back to defaults.
 * SetCultureInThread picks Russian or US English, from the configured culture name or else the
 * thread's UI culture. It then writes that culture into CultureInfo's non-public default fields
 * and the localization resource class. GetFirmCode and GetProductCode parse their configured
 * strings as unsigned integers.
 */
namespace Elvedex.SYRELIN.Common.Helpers
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using Elvedex.Common;

    public static class ConfigHelper
    {
        /// <summary>
        /// Computed once, so config.xml is looked up beside this assembly rather than in the
        /// process's working directory.
        /// </summary>
        private static readonly string CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private const string ConfigFileName = "config.xml";
        private static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");
        private static readonly CultureInfo RussianCulture = new CultureInfo("ru-RU");

        static void SetDefaultCulture(CultureInfo culture)
        {
            var type = typeof(CultureInfo);

            try
            {
                // Sets CultureInfo's non-public static default fields by reflection, with the
                // culture passed as both target and value; any failure is rethrown as a plain
                // Exception wrapping the original.
                type.InvokeMember(
                    "s_userDefaultCulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null,
                    culture, new object[] { culture });
                type.InvokeMember(
                    "s_userDefaultUICulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null,
                    culture, new object[] { culture });
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        public static void SetCultureInThread()
        {
            var culture = GetCurrentCulture();

            SetDefaultCulture(culture);
            Ru.SYRELIN.Localization.Properties.Resources.Culture = culture;
        }

        public static uint GetFirmCode()
        {
            var configuration = GetConfiguration();
            // A missing file or a blank value yields 0, while a non-numeric value makes uint.Parse
            // throw.
            if (string.IsNullOrWhiteSpace(configuration?.FirmCode))
                return 0;

            return uint.Parse(configuration.FirmCode);
        }

        public static uint GetProductCode()
        {
            var configuration = GetConfiguration();
            if (string.IsNullOrWhiteSpace(configuration?.ProductCode))
                return 0;

            return uint.Parse(configuration.ProductCode);
        }


        private static Configuration GetConfiguration()
        {
            string fileName = Path.Combine(CurrentDirectory, ConfigFileName);
            bool fileExists = File.Exists(fileName);

            // Returning null lets callers use ?. and fall back to their defaults.
            if (!fileExists)
                return null;

            return XmlFileWorker.Load<Configuration>(fileName);
        }

        private static CultureInfo GetCurrentCulture()
        {
            var configuration = GetConfiguration();

            CultureInfo culture;
            if (string.IsNullOrWhiteSpace(configuration?.Culture))
            {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
            else
            {
                culture = new CultureInfo(configuration.Culture);
            }

            // Only the language part counts, so "ru-RU" or "ru-KZ" give ru-RU, while "de-DE", or a
            // blank setting on an English thread, give en-US.
            if (culture.TwoLetterISOLanguageName == RussianCulture.TwoLetterISOLanguageName)
                return RussianCulture;

            return DefaultCulture;
        }
    }
}
