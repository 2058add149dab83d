using System;
using System.IO;

namespace Elvedex.SYRELIN.PilotIce.Common
{
    /// <summary>
    /// Reads the icons of the plug-in buttons, which are resources of this assembly.
    /// </summary>
    public static class IconLoader
    {
        /// <summary>
        /// Returns the bytes of the resource at <paramref name="relativePath"/> (for example
        /// "/Resources/plugin_icon.svg"), or null when there is none.
        /// </summary>
        public static byte[] GetIcon(string relativePath)
        {
            // The path is taken inside this assembly, because a relative path alone resolves against
            // the host program's assembly.
            var uri = new Uri($"/{typeof(IconLoader).Assembly.GetName().Name};component{relativePath}", UriKind.Relative);
            var iconStream = System.Windows.Application.GetResourceStream(uri);
            if (iconStream == null)
            {
                return null;
            }

            using (var memoryStream = new MemoryStream())
            {
                iconStream.Stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
