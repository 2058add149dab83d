// Stand-in for Telerik UI for WPF: RadGanttView table columns (Telerik.Windows.Controls.GanttView) and the length type they use.
using System.Globalization;
using System.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The width of a Gantt table column in pixels.
    /// </summary>
    public struct ColumnLength
    {
        public ColumnLength(double value)
        {
            Value = value;
        }

        public double Value { get; }

        public static ColumnLength FromDouble(double value)
        {
            return new ColumnLength(value);
        }

        public static bool operator ==(ColumnLength left, ColumnLength right)
        {
            return left.Value.Equals(right.Value);
        }

        public static bool operator !=(ColumnLength left, ColumnLength right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is ColumnLength other && this == other;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace Telerik.Windows.Controls.GanttView
{
    public abstract class ColumnDefinitionBase : DependencyObject
    {
        /// <summary>
        /// Header, Width and IsFrozenColumn are plain properties in this stub, so XAML bindings and
        /// styles cannot set them, unlike Telerik, where they are dependency properties.
        /// </summary>
        public object Header { get; set; }

        public ColumnLength Width { get; set; }

        public bool IsFrozenColumn { get; set; }
    }

    public class ColumnDefinition : ColumnDefinitionBase
    {
        public bool IsResizable { get; set; } = true;

        public DataTemplate CellTemplate { get; set; }

        public DataTemplate CellEditTemplate { get; set; }
    }
}
