using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Elvedex.Common.WpfTools
{
    /// <summary>
    /// Класс работы с иконками
    /// </summary>
    public static class IconWorker
    {
        /// <summary>
        /// Загрузка изображения
        /// </summary>
        /// <param name="iconUri"></param>
        /// <returns></returns>
        public static BitmapImage LoadBitmapImage(System.Uri iconUri)
        {
            // Decoding is started from the Uri between BeginInit and EndInit.
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = iconUri;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Layout mirrors the Win32 SHFILEINFO structure; the 260 and 80 sizes must match the
        /// native buffers.
        /// </summary>
        public struct ShFileInfo
        {
            public nint hIcon;
            public nint iIcon;
            public uint dwAttributes;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Получение иконки по имени файла
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static ImageSource? GetFileIcon(string filePath)
        {
            var info = new ShFileInfo();

            // Использование флагов для получения маленьких иконок
            if (Win32.SHGetFileInfo(filePath, 0, ref info, (uint)Marshal.SizeOf(info),
                    Win32.SHGFI_ICON | Win32.SHGFI_SMALLICON) == System.IntPtr.Zero)
                return null;

            // The icon handle from SHGetFileInfo is freed after the copy.
            try
            {
                using var icon = Icon.FromHandle(info.hIcon);
                using var bitmap = icon.ToBitmap();
                return ToImage(bitmap);
            }
            finally
            {
                Win32.DestroyIcon(info.hIcon);
            }
        }

        /// <summary>
        /// Получение картинки из иконки
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static ImageSource ToImage(Bitmap bitmap)
        {
            // The GDI bitmap from GetHbitmap is released after the copy.
            var hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                Win32.DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Внешние DLL
        /// </summary>
        private class Win32
        {
            public const uint SHGFI_ICON = 0x100;
            public const uint SHGFI_LARGEICON = 0x0; // Большие иконки
            public const uint SHGFI_SMALLICON = 0x1; // маленькие иконки

            [DllImport("shell32.dll")]
            public static extern nint SHGetFileInfo(string pszPath, uint dwFileAttributes, ref ShFileInfo psfi,
                uint cbSizeFileInfo, uint uFlags);

            [DllImport("user32.dll")]
            public static extern bool DestroyIcon(nint hIcon);

            [DllImport("gdi32.dll")]
            public static extern bool DeleteObject(nint hObject);
        }
    }
}
