// Stand-in for Telerik UI for WPF: grid columns (Telerik.Windows.Controls) and their filter and sort descriptors (Telerik.Windows.Controls.GridView).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public enum GridViewLengthUnitType
    {
        Auto,
        Pixel,
        Star
    }

    /// <summary>
    /// A column width: Auto, a number of pixels ("100") or a share of the free width ("*", "2*").
    /// </summary>
    [TypeConverter(typeof(GridViewLengthConverter))]
    public struct GridViewLength
    {
        public GridViewLength(double value)
            : this(value, GridViewLengthUnitType.Pixel)
        {
        }

        public GridViewLength(double value, GridViewLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }

        public GridViewLengthUnitType UnitType { get; }

        public static GridViewLength Auto => new GridViewLength(1, GridViewLengthUnitType.Auto);
    }

    public class GridViewLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(double) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is double number)
            {
                return new GridViewLength(number);
            }
            if (value is string text)
            {
                text = text.Trim();
                if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
                {
                    return GridViewLength.Auto;
                }
                if (text.EndsWith("*", StringComparison.Ordinal))
                {
                    var share = text.Substring(0, text.Length - 1);
                    return new GridViewLength(share.Length == 0 ? 1 : double.Parse(share, CultureInfo.InvariantCulture), GridViewLengthUnitType.Star);
                }
                // Any other text goes to double.Parse, so "SizeToCells" or "SizeToHeader" throw a
                // FormatException here, unlike Telerik, whose GridViewLength also has those two
                // kinds and accepts them.
                return new GridViewLength(double.Parse(text, CultureInfo.InvariantCulture));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    public class GridViewColumn : FrameworkContentElement
    {
        private string _uniqueName;
        private ColumnFilterDescriptor _columnFilterDescriptor;

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(GridViewColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(GridViewColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(false));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(GridViewLength), typeof(GridViewColumn), new PropertyMetadata(GridViewLength.Auto));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public GridViewLength Width
        {
            get { return (GridViewLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>
        /// The key of the column in its grid's Columns; unless set, the path of the bound member.
        /// </summary>
        public string UniqueName
        {
            get { return _uniqueName ?? GetDefaultUniqueName(); }
            set { _uniqueName = value; }
        }

        public bool ShowFieldFilters { get; set; } = true;

        public IColumnFilterDescriptor ColumnFilterDescriptor => _columnFilterDescriptor ?? (_columnFilterDescriptor = new ColumnFilterDescriptor(this));

        /// <summary>
        /// The grid whose Columns hold this column.
        /// </summary>
        public GridViewDataControl DataControl { get; internal set; }

        protected virtual string GetDefaultUniqueName()
        {
            return null;
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        /// <summary>
        /// The binding of the cell value to the row item.
        /// </summary>
        public Binding DataMemberBinding { get; set; }

        protected override string GetDefaultUniqueName()
        {
            return DataMemberBinding?.Path?.Path;
        }
    }

    /// <summary>
    /// A column whose cell value is chosen among the items of ItemsSource.
    /// </summary>
    public class GridViewComboBoxColumn : GridViewDataColumn
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(GridViewComboBoxColumn), new PropertyMetadata(null));

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string DisplayMemberPath { get; set; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public enum GridViewNewRowPosition
    {
        None,
        Top,
        Bottom
    }

    /// <summary>
    /// A grid's columns, also found by unique name.
    /// </summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        private readonly GridViewDataControl _owner;

        public GridViewColumnCollection(GridViewDataControl owner)
        {
            _owner = owner;
        }

        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(column => column.UniqueName == uniqueName);

        protected override void InsertItem(int index, GridViewColumn item)
        {
            base.InsertItem(index, item);
            item.DataControl = _owner;
        }

        protected override void SetItem(int index, GridViewColumn item)
        {
            this[index].DataControl = null;
            base.SetItem(index, item);
            item.DataControl = _owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].DataControl = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var column in this)
            {
                column.DataControl = null;
            }
            base.ClearItems();
        }
    }

    /// <summary>
    /// The filter of one column: chosen distinct values and a typed-in condition.
    /// </summary>
    public interface IColumnFilterDescriptor : IFilterDescriptor
    {
        GridViewColumn Column { get; }

        DistinctValuesFilterDescriptor DistinctFilter { get; }

        FieldFilterDescriptor FieldFilter { get; }

        void SuspendNotifications();

        void ResumeNotifications();
    }

    /// <summary>
    /// Stands in the column's grid FilterDescriptors while it filters anything.
    /// </summary>
    internal class ColumnFilterDescriptor : IColumnFilterDescriptor
    {
        private int _suspendCount;

        public ColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
            DistinctFilter = new DistinctValuesFilterDescriptor();
            FieldFilter = new FieldFilterDescriptor();
            DistinctFilter.Changed += (sender, args) => Refresh();
            FieldFilter.Filter1.Changed += (sender, args) => Refresh();
        }

        public GridViewColumn Column { get; }

        public DistinctValuesFilterDescriptor DistinctFilter { get; }

        public FieldFilterDescriptor FieldFilter { get; }

        public void SuspendNotifications()
        {
            _suspendCount++;
        }

        public void ResumeNotifications()
        {
            if (_suspendCount > 0 && --_suspendCount == 0)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            var descriptors = Column.DataControl?.FilterDescriptors;
            if (_suspendCount > 0 || descriptors == null)
            {
                return;
            }
            var isActive = DistinctFilter.IsActive || FieldFilter.IsActive;
            if (isActive && !descriptors.Contains(this))
            {
                descriptors.Add(this);
            }
            else if (!isActive)
            {
                descriptors.Remove(this);
            }
        }
    }

    public class ColumnSortDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>
    /// How the child rows of a tree list row are found: ItemsSource binds to the row item's children.
    /// </summary>
    public class TreeListViewTableDefinition
    {
        public Binding ItemsSource { get; set; }
    }
}
