/*
 * Adds an attached AutoToolTip flag for TextBlock. When the flag is on, text that does not fit is
 * trimmed with an ellipsis, and the full text is shown as a tooltip only while it is trimmed.
 * Turning the flag on sets the trimming, computes the tooltip once and then recomputes it on every
 * Loaded and SizeChanged event. Turning it off only detaches those handlers, so the trimming and
 * the last tooltip stay in place.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Controls.Extentions
{
    public static class TextBlockBehaviour
    {
        public static readonly DependencyProperty AutoToolTipProperty = DependencyProperty.RegisterAttached(
            "AutoToolTip", typeof(bool), typeof(TextBlockBehaviour),
            new PropertyMetadata(false, OnAutoToolTipPropertyChanged));

        private static void OnAutoToolTipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as TextBlock;

            // Elements other than TextBlock accept the value but get no behavior.
            if (textBlock != null)
            {
                if (e.NewValue.Equals(true))
                {
                    textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    ComputeAutoTooltip(textBlock);
                    textBlock.SizeChanged += OnTextBlockSizeChanged;
                    textBlock.Loaded += OnTextBlockLoaded;
                }
                else
                {
                    textBlock.SizeChanged -= OnTextBlockSizeChanged;
                    textBlock.Loaded -= OnTextBlockLoaded;
                }
            }
        }

        static void OnTextBlockLoaded(object sender, RoutedEventArgs e)
        {
            ComputeAutoTooltip(sender as TextBlock);
        }

        static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ComputeAutoTooltip(sender as TextBlock);
        }

        private static void ComputeAutoTooltip(TextBlock textBlock)
        {
            // Measuring with unbounded space gives the width the whole untrimmed text needs. For
            // example, text needing 120 px in a block 80 px wide gets the tooltip, while a block
            // 120 px or wider clears it. Before the first layout ActualWidth is 0, so non-empty
            // text gets a tooltip until Loaded recomputes it.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var desiredWidth = textBlock.DesiredSize.Width;
            ToolTipService.SetToolTip(textBlock, textBlock.ActualWidth < desiredWidth ? textBlock.Text : null);
        }

        public static void SetAutoToolTip(DependencyObject element, bool value)
        {
            element.SetValue(AutoToolTipProperty, value);
        }

        public static bool GetAutoToolTip(DependencyObject element)
        {
            return (bool)element.GetValue(AutoToolTipProperty);
        }
    }
}
