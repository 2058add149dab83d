/*
 * A content control whose IsBusy dependency property, false by default, dims the control to half
 * opacity and turns off its hit testing while true.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Ячейка, занятая сохранением значения: пока IsBusy, содержимое приглушено и не принимает
    /// ввод.
    /// </summary>
    public class SimpleBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(SimpleBusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// Called when the effective value changes; the false branch restores full opacity and hit
        /// testing, so the control returns to normal mouse input.
        /// </summary>
        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var indicator = (SimpleBusyIndicator)d;
            bool isBusy = (bool)e.NewValue;
            indicator.Opacity = isBusy ? 0.5 : 1.0;
            indicator.IsHitTestVisible = !isBusy;
        }
    }
}
