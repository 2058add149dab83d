using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// Image that shows the icon resource whose key is IconName. The resource is looked up again
    /// whenever IconName changes and when the image is loaded into a tree that holds it.
    /// </summary>
    public class DpiImage : Image
    {
        public static readonly DependencyProperty IconNameProperty =
            DependencyProperty.Register(nameof(IconName), typeof(string), typeof(DpiImage),
                new PropertyMetadata(null, OnIconNameChanged));

        public DpiImage()
        {
            Loaded += (sender, args) => UpdateSource();
        }

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        private static void OnIconNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DpiImage)d).UpdateSource();
        }

        private void UpdateSource()
        {
            Source = string.IsNullOrEmpty(IconName) ? null : TryFindResource(IconName) as ImageSource;
        }
    }
}
