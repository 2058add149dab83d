/*
 * Appends timestamped lines to a text file in the directory from FileLogger.GetLogPath, creating
 * that directory first when it is absent. The file is named from the static CurrentPlanName, so
 * callers set it before logging; if it is null or empty, lines go to Other Logs.txt.
 */
using System;
using System.IO;
using System.Linq;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.Merge
{
    public class Helper
    {
        public static void Log(string message)
        {
            string logPath = FileLogger.GetLogPath();
            DirectoryInfo directory = new DirectoryInfo(logPath);
            if (!directory.Exists)
            {
                directory.Create();
            }

            // FileMode.Append creates the file when missing, and each call opens and closes it.
            using (FileStream fileStream = new FileStream(Path.Combine(logPath, GetFileNameForSave()), FileMode.Append, FileAccess.Write))
            using (StreamWriter streamWriter = new StreamWriter(fileStream))
            {
                streamWriter.WriteLine("{0:dd.MM.yy HH:mm:ss} {1}", DateTime.Now, message);
            }
        }

        public static string CurrentPlanName { get; set; }

        private static string GetFileNameForSave()
        {
            if (string.IsNullOrEmpty(CurrentPlanName))
            {
                return "Other Logs.txt";
            }

            return GetCorrectedPlanName(CurrentPlanName) + ".txt";
        }

        private static string GetCorrectedPlanName(string currentPlanName)
        {
            string correctedName = currentPlanName;
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                // Each character invalid in a file name becomes an underscore, so "A/B" turns into
                // "A_B".
                correctedName = correctedName.Replace(invalidChar, '_');
            }

            // Names over 100 characters are cut to their first 99, so a 150-character name gives
            // 99 characters plus ".txt"; a name of exactly 100 stays whole.
            if (correctedName.Length > 100)
            {
                correctedName = correctedName.Substring(0, 99);
            }

            return correctedName;
        }
    }
}
