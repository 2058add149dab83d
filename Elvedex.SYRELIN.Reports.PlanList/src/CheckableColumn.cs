/*
 * Wraps one grid column as a checkbox item, checked by default; setting the flag notifies
 * listeners and then runs the callback given at construction.
 */
using System;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.View.Extensions;

namespace Elvedex.SYRELIN.Reports.PlanList
{
	public class CheckableColumn : BaseViewModel
	{
		private readonly DataGridColumn _column;
		private readonly Action _onChecked;

		public CheckableColumn(DataGridColumn column, Action onChecked)
		{
			_column = column;
			_onChecked = onChecked;
		}

		private bool _isChecked = true;

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				_isChecked = value;
				OnPropertyChanged(nameof(IsChecked));
				// Runs on every set, even when the value did not change; the callback may be null.
				_onChecked?.Invoke();
			}
		}

		public string Name => _column.Header.ToString();
		public PlanListColumnType PlanListColumnType => _column.GetColumnType();
		public Guid PlanListColumnGuid => _column.GetColumnGuid();
	}
}
