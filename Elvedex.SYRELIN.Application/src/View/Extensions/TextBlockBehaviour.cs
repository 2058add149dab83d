/*
 * Attached AutoToolTip behaviour for TextBlock. Setting it to true turns on ellipsis trimming and
 * keeps a tooltip that holds the full text only while the text is cut off. The tooltip is
 * recomputed right away, again on Loaded, and on every size change. Setting it to false only
 * detaches those handlers. Trimming and the last tooltip stay as they were. Elements that are not
 * TextBlocks are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
    public static class TextBlockBehaviour
    {
        // Using a DependencyProperty as the backing store for AutoToolTip.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AutoToolTipProperty =
            DependencyProperty.RegisterAttached("AutoToolTip", typeof(bool), typeof(TextBlockBehaviour), new PropertyMetadata(false, OnAutoToolTipPropertyChanged));

        static void OnAutoToolTipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBlock)
            {
                TextBlock textBlock = (TextBlock)d;
                if (e.NewValue.Equals(true))
                {
                    textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    // Computed immediately so that a block that is already laid out gets its
                    // tooltip. The Loaded handler covers blocks that are not yet measured.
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
            // The handlers are only ever attached to TextBlocks, so the cast does not give null
            // here.
            ComputeAutoTooltip(sender as TextBlock);
        }

        static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ComputeAutoTooltip(sender as TextBlock);
        }

        static void ComputeAutoTooltip(TextBlock textBlock)
        {
            // Measuring with unlimited space gives the width of the untrimmed text. For example,
            // text that needs 120 in a block 80 wide gets its full text as a tooltip. At width 150
            // the tooltip is set to null and removed.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var textSize = textBlock.DesiredSize;
            ToolTipService.SetToolTip(textBlock, textBlock.ActualWidth < textSize.Width ? textBlock.Text : null);
        }
        /// <summary>
        /// XAML uses these accessors to set and read the attached property.
        /// </summary>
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
