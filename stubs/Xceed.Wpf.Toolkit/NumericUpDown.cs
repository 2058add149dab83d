// Stand-in for Xceed.Wpf.Toolkit (numeric up-down fields): plain controls with the format and bounds properties; no look or behaviour.
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public abstract class NumericUpDown<T> : UpDownBase<T>
    {
        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string), typeof(NumericUpDown<T>), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Minimum and Maximum default to null in this stub and limit nothing, unlike Xceed, where
        /// they default to the type's smallest and largest values.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T)));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T)));

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    public class DoubleUpDown : NumericUpDown<double?>
    {
    }

    public class DecimalUpDown : NumericUpDown<decimal?>
    {
    }

    public class IntegerUpDown : NumericUpDown<int?>
    {
    }
}
