/*
 * Keeps three attached values on each DataGrid column and uses the plan-list column type to split
 * columns into two groups for saving and restoring layout. Ordinary columns go into three parallel
 * string collections and are read back by position. Custom-field columns are written as
 * "guid|value" and read back by identifier, so their entries do not depend on position. Both
 * restore paths share RestoreColumn, which skips any value that is missing or fails to parse.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.GanttControl.Tools;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
    /// <summary>
    /// Сведения о колонке таблицы (DataGrid): тип колонки списка планов, тип колонки плана и
    /// идентификатор (у настраиваемых полей), хранимые в присоединённых свойствах колонки.
    /// </summary>
    public static class DataGridExtension
    {
        /// <summary>
        /// Defaults to None; only columns set to CustomFields take the identifier-based path, and
        /// every other value takes the positional one.
        /// </summary>
        public static readonly DependencyProperty ColumnTypeProperty =
            DependencyProperty.RegisterAttached("ColumnType", typeof(PlanListColumnType), typeof(DataGridExtension), new PropertyMetadata(PlanListColumnType.None));

        public static readonly DependencyProperty PlanColumnTypeProperty =
            DependencyProperty.RegisterAttached("PlanColumnType", typeof(PlanColumnType), typeof(DataGridExtension), new PropertyMetadata(PlanColumnType.None));

        public static readonly DependencyProperty ColumnGuidProperty =
            DependencyProperty.RegisterAttached("ColumnGuid", typeof(Guid), typeof(DataGridExtension), new PropertyMetadata(Guid.Empty));

        public static PlanListColumnType GetColumnType(this DataGridColumn column)
        {
            return (PlanListColumnType)column.GetValue(ColumnTypeProperty);
        }

        public static void SetColumnType(this DataGridColumn column, PlanListColumnType value)
        {
            column.SetValue(ColumnTypeProperty, value);
        }

        public static PlanColumnType GetPlanColumnType(this DataGridColumn column)
        {
            return (PlanColumnType)column.GetValue(PlanColumnTypeProperty);
        }

        public static void SetPlanColumnType(this DataGridColumn column, PlanColumnType value)
        {
            column.SetValue(PlanColumnTypeProperty, value);
        }

        public static Guid GetColumnGuid(this DataGridColumn column)
        {
            return (Guid)column.GetValue(ColumnGuidProperty);
        }

        public static void SetColumnGuid(this DataGridColumn column, Guid value)
        {
            column.SetValue(ColumnGuidProperty, value);
        }

        /// <summary>
        /// Запоминает ширину, порядок и видимость обычных колонок (по их номеру в таблице).
        /// </summary>
        public static void SaveTableSettings(this DataGrid table, StringCollection widths, StringCollection order, StringCollection visibility)
        {
            // Entries are appended to whatever the collections already hold; the nth entry of each
            // collection belongs to the nth non-custom column in Columns order, not in display
            // order.
            foreach (DataGridColumn column in table.Columns.Where(column => column.GetColumnType() != PlanListColumnType.CustomFields))
            {
                // ActualWidth is the rendered pixel width, so a star or auto width comes back as a
                // fixed pixel width; the invariant culture keeps "120.5" parseable under any
                // locale.
                widths.Add(column.ActualWidth.ToString(CultureInfo.InvariantCulture));
                order.Add(column.DisplayIndex.ToString(CultureInfo.InvariantCulture));
                visibility.Add(column.Visibility.ToString());
            }
        }

        public static void RestoreTableSettings(this DataGrid table, StringCollection widths, StringCollection order, StringCollection visibility)
        {
            // Uses the same filter as saving, so positions line up only while the set and order of
            // non-custom columns stays the same; columns beyond the saved entries get null and
            // keep their settings.
            var columns = table.Columns.Where(column => column.GetColumnType() != PlanListColumnType.CustomFields).ToList();
            for (int index = 0; index < columns.Count; index++)
            {
                RestoreColumn(table, columns[index], Get(widths, index), Get(order, index), Get(visibility, index));
            }
        }

        /// <summary>
        /// Запоминает ширину, порядок и видимость колонок настраиваемых полей (по их
        /// идентификатору: «guid|значение»).
        /// </summary>
        public static void SaveCustomFieldTableSettings(this DataGrid table, StringCollection widths, StringCollection order, StringCollection visibility)
        {
            foreach (DataGridColumn column in table.Columns.Where(column => column.GetColumnType() == PlanListColumnType.CustomFields))
            {
                // Example: a column with identifier G, width 150 and display index 3 yields
                // "G|150", "G|3" and "G|Visible".
                string guid = column.GetColumnGuid().ToString();
                widths.Add(guid + "|" + column.ActualWidth.ToString(CultureInfo.InvariantCulture));
                order.Add(guid + "|" + column.DisplayIndex.ToString(CultureInfo.InvariantCulture));
                visibility.Add(guid + "|" + column.Visibility);
            }
        }

        public static void RestoreCustomFieldTableSettings(this DataGrid table, StringCollection widths, StringCollection order, StringCollection visibility)
        {
            foreach (DataGridColumn column in table.Columns.Where(column => column.GetColumnType() == PlanListColumnType.CustomFields).ToList())
            {
                // With no entry for this identifier, Find returns null and the column keeps its
                // current settings.
                string prefix = column.GetColumnGuid() + "|";
                RestoreColumn(table, column, Find(widths, prefix), Find(order, prefix), Find(visibility, prefix));
            }
        }

        /// <summary>
        /// Each setting is applied on its own: a width that is not positive, an index outside
        /// 0..Columns.Count-1, or an unknown visibility name leaves only that property unchanged.
        /// </summary>
        private static void RestoreColumn(DataGrid table, DataGridColumn column, string width, string displayIndex, string visibility)
        {
            if (double.TryParse(width, NumberStyles.Float, CultureInfo.InvariantCulture, out double widthValue) && widthValue > 0)
            {
                column.Width = new DataGridLength(widthValue);
            }

            if (int.TryParse(displayIndex, NumberStyles.Integer, CultureInfo.InvariantCulture, out int indexValue)
                && indexValue >= 0 && indexValue < table.Columns.Count)
            {
                column.DisplayIndex = indexValue;
            }

            if (Enum.TryParse(visibility, out Visibility visibilityValue))
            {
                column.Visibility = visibilityValue;
            }
        }

        private static string Get(StringCollection values, int index)
        {
            // Returns null for a missing collection or an index past its end, and RestoreColumn's
            // parsing then rejects it.
            return values != null && index < values.Count ? values[index] : null;
        }

        private static string Find(StringCollection values, string prefix)
        {
            // Takes the first entry starting with the prefix, compared ordinally, and returns what
            // follows; for example, "G|150" with the prefix "G|" gives "150", and no match gives
            // null.
            string value = values?.Cast<string>().FirstOrDefault(item => item.StartsWith(prefix, StringComparison.Ordinal));
            return value?.Substring(prefix.Length);
        }
    }
}
