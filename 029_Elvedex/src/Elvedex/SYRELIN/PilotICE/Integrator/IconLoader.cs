/*
 * Reads a WPF resource by relative path and returns its bytes, or null when no such resource
 * exists.
 */
using System;
using System.Reflection;
using System.Windows;
using System.IO;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    class IconLoader
    {
        public static byte[] GetIcon(string relativePath)
        {
            // Sets the application-wide resource assembly to the entry assembly, or to this
            // assembly when there is no entry assembly, so the relative URI resolves there.
            Application.ResourceAssembly = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly());
            var iconStream = Application.GetResourceStream(new Uri(relativePath, UriKind.Relative));
            using (var memotyStream = new MemoryStream())
            {
                if (iconStream == null) return null;
                iconStream.Stream.CopyTo(memotyStream);
                return memotyStream.ToArray();
            }
        }
    }
}
