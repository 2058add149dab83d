/*
 * Shows a modal conflict prompt with a title, a message, an optional action button, an optional
 * system icon, Skip and Cancel buttons, and an apply-to-all check box. The constructor decides
 * which of these controls appear. Each button handler stores a ConflictDialogResult in Result and
 * sets DialogResult, which closes the dialog, while IsApplyToAll tracks the check box. Once the
 * native window exists, OnSourceInitialized adds an extended window style through user32. Callers
 * read Result and IsApplyToAll after ShowDialog returns.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Int32Rect = System.Windows.Int32Rect;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for ConflictDialog.xaml
    /// </summary>
    public partial class ConflictDialog : Window
    {
        /// <summary>
        /// These are Win32 values: the extended-style index for GetWindowLong and SetWindowLong,
        /// the dialog-modal-frame style bit, and SetWindowPos flags that keep size, position and
        /// z-order while applying the frame change.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x00000001;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(System.IntPtr hwnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(System.IntPtr hwnd, int index,
          int newStyle);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPos(System.IntPtr hwnd, System.IntPtr hwndInsertAfter, int x,
          int y, int width, int height, uint flags);

        /// <summary>
        /// Only Warning and Question give an image, built from the system icon's handle. Any other
        /// value gives null, and the constructor then collapses the icon.
        /// </summary>
        private static ImageSource GetDialogIcon(ConflictDialogIcon iconType)
        {
            System.Drawing.Icon icon;
            switch (iconType)
            {
                case ConflictDialogIcon.Warning:
                    icon = System.Drawing.SystemIcons.Warning;
                    break;
                case ConflictDialogIcon.Question:
                    icon = System.Drawing.SystemIcons.Question;
                    break;
                default:
                    return null;
            }

            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public ConflictDialog(string title, string message, ConflictDialogIcon iconType) : this(title, message, null, iconType)
        {
            
        }

        public ConflictDialog(string title, string message, string actionButtonText, ConflictDialogIcon iconType, bool showCancel = true)
        {
            InitializeComponent();

            Title = title;
            DialogMessage.Text = message;

            if (actionButtonText == null)
            {
                ActionButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                ActionButton.Content = actionButtonText;
            }

            var icon = GetDialogIcon(iconType);
            if (icon == null)
            {
                DialogIcon.Visibility = Visibility.Collapsed;
            }
            else
            {
                DialogIcon.Source = icon;
            }

            // With Cancel hidden, the Escape key moves to Skip, so pressing it records Skip and
            // returns true instead of Cancel and false.
            if (!showCancel)
            {
                // В диалоге есть только одна кнопка - Skip, ее нельзя сделать невидимой, значит IsCancel = false
                CancelButton.IsCancel = false;
                CancelButton.Visibility = Visibility.Collapsed;
                SkipButton.IsCancel = true;
            }
        }

        public bool IsApplyToAll { get; private set; }
        public ConflictDialogResult Result { get; set; }

        private void ApplyToAllCheckBoxOnStateChanged(object sender, RoutedEventArgs args)
        {
            // IsChecked is a nullable bool, so an indeterminate check box reads as false.
            IsApplyToAll = ApplyToAllCheckBox.IsChecked.GetValueOrDefault();
        }

        private void ActionButtonOnClick(object sender, RoutedEventArgs args)
        {
            Result = ConflictDialogResult.Action;
            // Action and Skip both make ShowDialog return true, so callers must tell them apart by
            // Result.
            DialogResult = true;
        }

        private void SkipButtonOnClick(object sender, RoutedEventArgs args)
        {
            Result = ConflictDialogResult.Skip;
            DialogResult = true;
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs args)
        {
            Result = ConflictDialogResult.Cancel;
            // Closing through the title bar also returns false but leaves Result as it was.
            DialogResult = false;
        }

        protected override void OnSourceInitialized(System.EventArgs args)
        {
            // The window handle exists only from this point, so the style change is made here
            // rather than in the constructor.
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // The new bit is ORed into the current extended style, which keeps the bits already
            // set.
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
            // Update the window's non-client area to reflect the changes
            SetWindowPos(hwnd, System.IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }
    }
}
