using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.PilotIce.Common.Views
{
    /// <summary>
    /// Shows a small window with a running progress bar while a plug-in loads something whose length
    /// it does not know.
    /// </summary>
    public class ProgressBarTrickService
    {
        private Window _window;

        public void Start(string caption)
        {
            Stop();

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = caption, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 16, Width = 240 });

            _window = new Window
            {
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true
            };
            // Not modal: the caller goes on loading while the window is shown.
            _window.Show();
        }

        public void Stop()
        {
            _window?.Close();
            _window = null;
        }
    }
}
