using MelleRa.Windows.Controls.Gantt.View;
using System;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// One unit of a time scale: label text, scale type, width and highlight and working-time
    /// state. Tag, Text, Type, IsHighlighted and IsWorkingTime are dependency properties;
    /// TextFormat, ToolTipText and Width are plain properties and raise no change notification.
    /// </summary>
    public class TimeUnit:DependencyObject
    {
        // Using a DependencyProperty as the backing store for Tag.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.Register("Tag", typeof(object), typeof(TimeUnit), new PropertyMetadata(null));

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TimeUnit), new PropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Plain property, so changing it after binding does not update Text or anything bound to
        /// it.
        /// </summary>
        public string TextFormat { get; set; }

        public string ToolTipText { get; set; }

        // Using a DependencyProperty as the backing store for Type.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(TimeScaleType), typeof(TimeUnit), new PropertyMetadata(TimeScaleType.Days));

        public TimeScaleType Type
        {
            get { return (TimeScaleType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Plain CLR property, so a binding or style cannot target it and setting it raises no
        /// layout change.
        /// </summary>
        public double Width { get; set; }

        // Using a DependencyProperty as the backing store for IsHighlighted.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(TimeUnit), new PropertyMetadata(false));

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }


        /// <summary>
        /// Defaults to true, so a unit counts as working time unless something sets it false.
        /// </summary>
        public bool IsWorkingTime
        {
            get { return (bool)GetValue(IsWorkingTimeProperty); }
            set { SetValue(IsWorkingTimeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsWorkingTime.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsWorkingTimeProperty =
            DependencyProperty.Register("IsWorkingTime", typeof(bool), typeof(TimeUnit), new PropertyMetadata(true));
    }
}
