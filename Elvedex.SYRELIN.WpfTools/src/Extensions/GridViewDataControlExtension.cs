using System;
using System.Globalization;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Elvedex.SYRELIN.WpfTools.Extensions
{
	/// <summary>
	/// Column widths and order of a grid as text, for saving in the user settings and restoring.
	/// </summary>
	public static class GridViewDataControlExtension
	{
		private const char Separator = ';';

		/// <summary>
		/// "Unit;Name=Width;..." for the columns with a set width, in the given unit: numbers kept as
		/// they are keep their proportions, so pixel widths saved as stars share the width alike.
		/// </summary>
		public static string GetColumnWidth(this GridViewDataControl grid, GridViewLengthUnitType unitType)
		{
			var widths = grid.Columns
				.Where(column => column.UniqueName != null && column.Width.UnitType != GridViewLengthUnitType.Auto)
				.Select(column => column.UniqueName + "=" + column.Width.Value.ToString(CultureInfo.InvariantCulture));
			return string.Join(Separator.ToString(), new[] { unitType.ToString() }.Concat(widths));
		}

		/// <summary>
		/// Sets the widths saved by GetColumnWidth; columns no longer in the grid are skipped, and
		/// empty text changes nothing.
		/// </summary>
		public static void RestoreColumnWidths(this GridViewDataControl grid, string columnWidths)
		{
			if (string.IsNullOrEmpty(columnWidths))
			{
				return;
			}

			var parts = columnWidths.Split(Separator);
			GridViewLengthUnitType unitType;
			if (!Enum.TryParse(parts[0], out unitType))
			{
				return;
			}

			foreach (var pair in parts.Skip(1).Select(part => part.Split('=')).Where(pair => pair.Length == 2))
			{
				double width;
				var column = grid.Columns[pair[0]];
				if (column != null && double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out width))
				{
					column.Width = new GridViewLength(width, unitType);
				}
			}
		}

		/// <summary>
		/// The unique names of the columns in their order, separated by ';'.
		/// </summary>
		public static string GetColumnOrder(this GridViewDataControl grid)
		{
			return string.Join(Separator.ToString(), grid.Columns.Select(column => column.UniqueName));
		}

		/// <summary>
		/// Puts the columns named in the saved order first, in that order; the others follow.
		/// </summary>
		public static void RestoreColumnOrder(this GridViewDataControl grid, string columnOrder)
		{
			if (string.IsNullOrEmpty(columnOrder))
			{
				return;
			}

			var index = 0;
			foreach (var name in columnOrder.Split(Separator))
			{
				var column = grid.Columns[name];
				if (column == null)
				{
					continue;
				}
				grid.Columns.Move(grid.Columns.IndexOf(column), index++);
			}
		}
	}
}
