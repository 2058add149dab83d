using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Elvedex.SYRELIN.Common
{
    /// <summary>
    /// Prepares the plug-in before its services start.
    /// </summary>
    public static class CommonInitializer
    {
        /// <summary>
        /// Loads every assembly that lies beside this one and is not loaded yet, so that types
        /// and resources named by assembly are found when the host loaded the plug-in from its
        /// own folder. Files that are not .NET assemblies are skipped.
        /// </summary>
        public static void LoadAssemblies()
        {
            string directory = Path.GetDirectoryName(typeof(CommonInitializer).Assembly.Location);
            var loadedNames = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetName().Name)
                .ToList();
            foreach (string file in Directory.GetFiles(directory, "*.dll"))
            {
                if (loadedNames.Contains(Path.GetFileNameWithoutExtension(file), StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                try
                {
                    Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                }
            }
        }
    }
}
