using System;
using System.IO;

namespace Elvedex.Common
{
    /// <summary>
    /// расширения для путей для файлов
    /// </summary>
    public static class PathWorker
    {
        /// <summary>
        /// Выбирает шаблон записи номера в выбираемом имени файла
        /// </summary>
        private static string _numberPattern = "({0})";

        /// <summary>
        /// Выбирает шаблон записи номера в выбираемом имени файла
        /// </summary>
        private static string NumberPattern
        {
            get { return _numberPattern; }
            set { _numberPattern = value; }
        }

        /// <summary>
        /// получить расширение без точки в начале
        /// </summary>
        /// <param name="extension">расширение</param>
        /// <returns>строка</returns>
        public static string GetExtensionWithoutDot(this String extension)
        {
            // A null argument throws NullReferenceException on the indexer below.
            if (extension == String.Empty)
                return String.Empty;
            if (extension[0] == '.')
                return extension.Substring(1, extension.Length - 1);
            return extension;
        }

        /// <summary>
        /// Проверка, что пути совпадают
        /// </summary>
        /// <param name="path">путь сравниваемый</param>
        /// <param name="otherPath">путь для сравнения</param>
        /// <returns>true - если пути одинаковы без учета регистра и слешей на конце имени папки</returns>
        public static bool IsPathEquals(this string path, string otherPath)
        {
            // Only trailing backslashes are trimmed, and the comparison ignores case. Both paths
            // are resolved against the current directory.
            return String.Compare(Path.GetFullPath(path).TrimEnd('\\'), Path.GetFullPath(otherPath).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Возвращает следующее доступное имя файла
        /// </summary>
        /// <param name="filePath">Полный путь к файлу</param>
        /// <returns>Следующее доступное имя файла</returns>
        public static string NextAvailableFileName(string filePath)
        {
            // Example: if "a.txt" exists, the result is "a(1).txt" or the next free number.
            if (!File.Exists(filePath)) return filePath;
            if (Path.HasExtension(filePath))
                return GetNextFilename(Path.Combine(Path.GetDirectoryName(filePath) ?? String.Empty,
                                                    Path.GetFileNameWithoutExtension(filePath) +
                                                    NumberPattern + Path.GetExtension(filePath)));

            // The pattern is built from the path, so a "{" or "}" in the name makes string.Format
            // throw FormatException.
            return GetNextFilename(filePath + NumberPattern);
        }

        /// <summary>
        /// возвращает следующее доступное имя файла
        /// </summary>
        /// <param name="pattern">шаблон имени</param>
        /// <returns>следующее доступное имя файла</returns>
        /// <remarks>http://stackoverflow.com/questions/4003033/c-how-do-you-auto-suffix-a-file-name-to-prevent-overwrite</remarks>
        private static string GetNextFilename(string pattern)
        {
            var tmp = string.Format(pattern, 1);
            // The pattern must contain {0}; otherwise formatting leaves it unchanged.
            if (tmp == pattern)
                throw new ArgumentException("В шаблоне не присутствует указание на аргумент", "pattern");

            if (!File.Exists(tmp))
                return tmp;
            int min = 1, max = 2;

            // The upper bound doubles until a free number is found, then a binary search narrows
            // it. Existing numbers are assumed to run without gaps from 1, so a gap may be
            // returned instead of the highest free number.
            for (; File.Exists(string.Format(pattern, max)); max *= 2)
                min = max;
            while (max != min + 1)
            {
                // Example with (1)..(5) present: max grows to 8 with min 4, pivot 6 is free, pivot
                // 5 exists, and the result is (6).
                var pivot = (max + min) / 2;
                if (File.Exists(string.Format(pattern, pivot)))
                    min = pivot;
                else
                    max = pivot;
            }

            return string.Format(pattern, max);
        }
    }
}
