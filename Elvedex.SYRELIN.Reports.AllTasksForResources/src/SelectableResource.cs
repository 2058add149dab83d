/*
 * Pairs a Resource with a selection flag that raises a change notification whenever it is set, so
 * lists of resources can bind checkboxes.
 */
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.WpfTools.Mvvm;

namespace Elvedex.SYRELIN.Reports.AllTasksForResources
{
	public class SelectableResource : BaseViewModel
	{
		public SelectableResource(Resource resource)
		{
			this.Resource = resource;
		}

		public Resource Resource { get; set; }

		private bool _isSelected;

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				// Notifies on every assignment, even when the value is unchanged.
				_isSelected = value;
				OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => IsSelected));
			}
		}
	}
}
