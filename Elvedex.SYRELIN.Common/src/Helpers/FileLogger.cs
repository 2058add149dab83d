/*
 * Appends timestamped lines to per-plan text files in a log folder under the user's application
 * data folder. Log and PluginLoadLog each create the folder if needed and append one line; if
 * writing fails, the message and the error text are queued in a shared dictionary keyed by plan
 * name. Every call then ends with BadRecordsLog, which under a lock writes any queued records into
 * BadRecordsLog.txt and empties the queue. A failure there goes to the console, and the queue is
 * left for the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Common.Helpers
{
    public static class FileLogger
    {
        /// <summary>
        /// Queued records, keyed by plan name, by "bad log record" when Log got no name, or by
        /// "Main log" from PluginLoadLog; only touched under _logDictionaryLocker.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _logDictionary =
            new Dictionary<string, List<string>>();

        private static readonly object _logDictionaryLocker = new object();

        public static void Log(string message, string currentPlanName = null)
        {
            try
            {
                var path = GetLogPath();

                var dirInfo = new DirectoryInfo(path);

                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }

                // Append mode creates a missing file and writes at its end, so earlier lines are
                // kept.
                using (var fs = new FileStream(Path.Combine(path, GetFileNameForSave(currentPlanName)), FileMode.Append,
                    FileAccess.Write))
                using (var sw = new StreamWriter(fs))
                {
                    // Day.month.two-digit year and 24-hour time, then the message.
                    sw.WriteLine("{0:dd.MM.yy HH:mm:ss} {1}", DateTime.Now, message);
                }
            }
            catch (Exception ex)
            {
                // The error text follows the message on a new line in parentheses, so a flushed
                // record shows why it missed its own file.
                AddToLogDictionary(currentPlanName ?? "bad log record",
                    message + " \r\n(" + ex.Message + ")");
            }
            finally
            {
                // The flush runs after a successful write too, so records queued by an earlier
                // failure go out on the next call.
                BadRecordsLog();
            }
        }

        [NotNull]
        public static string GetLogPath()
        {
            // Three fixed subfolders below the ApplicationData folder.
            return Path.Combine(GetAppDataPath(), "Elvedex", "SYRELIN 5.0", "Logs");
        }

        private static string GetFileNameForSave(string currentPlanName)
        {
            // Null and empty names share one file; whitespace-only names pass on to become their
            // own file name.
            if (string.IsNullOrEmpty(currentPlanName))
            {
                return "Other Logs.txt";
            }

            return GetCorrectedPlanName(currentPlanName) + ".txt";
        }

        private static string GetCorrectedPlanName(string currentPlanName)
        {
            string planName = currentPlanName;
            // Each character invalid in a file name becomes an underscore, so "A/B" becomes "A_B".
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                planName = planName.Replace(invalidChar, '_');
            }

            // A name of 101 or more characters is cut to its first 99.
            if (planName.Length > 100)
            {
                planName = planName.Substring(0, 99);
            }

            return planName;
        }

        [NotNull]
        private static string GetAppDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Логгирует инициализацию плагинов
        /// </summary>
        public static void PluginLoadLog(string message)
        {
            try
            {
                var path = GetLogPath();

                var dirInfo = new DirectoryInfo(path);

                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }

                // Plugin messages go to "Main log.txt" and, on failure, are queued under the "Main
                // log" key.
                using (var fs = new FileStream(Path.Combine(path, GetFileNameForSave("Main log")), FileMode.Append,
                    FileAccess.Write))
                using (var sw = new StreamWriter(fs))
                {
                    sw.WriteLine("{0:dd.MM.yy HH:mm:ss} {1}", DateTime.Now, message);
                }
            }
            catch (Exception ex)
            {
                AddToLogDictionary("Main log", message + " \r\n(" + ex.Message + ")");
            }
            finally
            {
                BadRecordsLog();
            }
        }

        private static void BadRecordsLog()
        {
            try
            {
                lock (_logDictionaryLocker)
                {
                    if (!_logDictionary.Any())
                    {
                        return;
                    }

                    var path = GetLogPath();
                    var dirInfo = new DirectoryInfo(path);
                    if (!dirInfo.Exists)
                    {
                        dirInfo.Create();
                    }

                    using (var fs = new FileStream(Path.Combine(path, GetFileNameForSave("BadRecordsLog")),
                        FileMode.Append,
                        FileAccess.Write))
                    using (var sw = new StreamWriter(fs))
                    {
                        foreach (var keyValue in _logDictionary)
                        {
                            if (!keyValue.Value.Any())
                            {
                                continue;
                            }

                            // Every record is stamped with the time of this flush, not the time of
                            // its failure, and ends with " - " and its key.
                            sw.WriteLine(string.Join("\r\n",
                                keyValue.Value.Select(
                                    x => string.Format("{0:dd.MM.yy HH:mm:ss} {1} - {2}", DateTime.Now, x,
                                        keyValue.Key))));
                        }
                    }

                    // It is reached only after every line is written, so an exception above keeps
                    // the queue for a later flush.
                    _logDictionary.Clear();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private static void AddToLogDictionary(string filename, string logRecord)
        {
            lock (_logDictionaryLocker)
            {
                List<string> logRecords;
                if (_logDictionary.TryGetValue(filename, out logRecords))
                {
                    if (logRecords == null)
                    {
                        logRecords = new List<string>();
                    }

                    logRecords.Add(logRecord);
                }
                else
                {
                    // The first record for a key creates its list.
                    _logDictionary.Add(filename, new List<string>());
                    _logDictionary[filename].Add(logRecord);
                }
            }
        }
    }
}
