using System;
using System.IO;

namespace Elvedex.SYRELIN.Common.Helpers
{
    /// <summary>
    /// Folders of the product under the user's roaming application data, beside the logs of
    /// FileLogger.
    /// </summary>
    public static class AppDataHelper
    {
        /// <summary>
        /// Returns the path of the named subfolder; with create set, the folder is made when it is
        /// missing.
        /// </summary>
        public static string GetAppDataSubFolder(string subFolderName, bool create)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Elvedex", "SYRELIN 5.0", subFolderName);
            if (create && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
