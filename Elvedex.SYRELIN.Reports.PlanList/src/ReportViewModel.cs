/*
 * Builds one checkable entry per table column, skipping icon columns, and exposes a tri-state
 * summary: true when all are checked or the list is empty, null when only some are, false
 * otherwise. Setting true or false pushes the value to every entry; null changes nothing but still
 * notifies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using MelleRa.Windows.Controls.FlexyGantt;

namespace Elvedex.SYRELIN.Reports.PlanList
{
	public class ReportViewModel : BaseViewModel
	{
		public List<CheckableColumn> CheckableColumns { get; } = new List<CheckableColumn>();

		public ReportViewModel(FlexyTable flexyTable)
		{
			Init(flexyTable);
		}

		private void Init(FlexyTable flexyTable)
		{
			foreach (var column in flexyTable.Columns)
			{
				if (column.GetColumnType() == PlanListColumnType.Icon) continue;
				CheckableColumns.Add(new CheckableColumn(column, OnCheckedColumn));
			}
		}

		public void OnCheckedColumn()
		{
			// Each entry calls this after its own change, so bound views re-read the computed
			// summary.
			OnPropertyChanged(nameof(IsChecked));
		}

		public bool? IsChecked
		{
			get
			{
				if (CheckableColumns.All(c => c.IsChecked))
				{
					return true;
				}
				if (CheckableColumns.Any(c => c.IsChecked))
				{
					return null;
				}
				return false;
			}
			set
			{
				if (value.HasValue)
				{
					foreach (var column in CheckableColumns)
					{
						column.IsChecked = value.Value;
					}
				}
				OnPropertyChanged(nameof(IsChecked));
			}
		}
	}
}
