using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Elvedex.SYRELIN.ErrorHandling
{
    /// <summary>
    /// The product whose error is reported: name, version, location and bitness.
    /// </summary>
    public class Product
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Location { get; set; }

        public Capacity Capacity { get; set; }

        /// <summary>
        /// The Description text of <see cref="Capacity"/>.
        /// </summary>
        public string CapacityDescription
        {
            get
            {
                var enumField = typeof(Capacity).GetField(Capacity.ToString());
                var description = enumField?.GetCustomAttribute<DescriptionAttribute>();
                return description?.Description ?? Capacity.ToString();
            }
        }

        /// <summary>
        /// Reads the name and version of the assembly file at the given path, without loading it.
        /// The bitness is that of the running process.
        /// </summary>
        public static Product LoadAssemblyInfo(string path)
        {
            var assemblyName = AssemblyName.GetAssemblyName(path);
            return new Product
            {
                Name = assemblyName.Name,
                Version = assemblyName.Version?.ToString(),
                Location = Path.GetDirectoryName(Path.GetFullPath(path)),
                Capacity = Environment.Is64BitProcess ? Capacity.x64 : Capacity.x32
            };
        }
    }
}
