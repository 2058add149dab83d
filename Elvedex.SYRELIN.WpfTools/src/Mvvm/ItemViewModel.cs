using System.Collections.Generic;
using System.Reflection;

namespace Elvedex.SYRELIN.WpfTools.Mvvm
{
	/// <summary>
	/// View model of one item of a CollectionViewModel. With DirectChange a value set through
	/// SetValue goes straight to the model; otherwise it waits until SaveChanges, and
	/// RollbackChanges drops it.
	/// </summary>
	public class ItemViewModel<TModel> : BaseViewModel
	{
		private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

		public bool DirectChange { get; set; }

		public TModel Model { get; private set; }

		public virtual void SetModel(TModel model)
		{
			Model = model;
			_changes.Clear();
			OnPropertyChanged(string.Empty);
		}

		/// <summary>
		/// The pending value of the model property, or the model's own one.
		/// </summary>
		protected T GetValue<T>(string propertyName)
		{
			object value;
			if (_changes.TryGetValue(propertyName, out value))
			{
				return (T)value;
			}
			return (T)GetModelProperty(propertyName).GetValue(Model, null);
		}

		protected void SetValue(string propertyName, object value)
		{
			if (DirectChange)
			{
				GetModelProperty(propertyName).SetValue(Model, value, null);
			}
			else
			{
				_changes[propertyName] = value;
			}
			OnPropertyChanged(propertyName);
		}

		public virtual void SaveChanges()
		{
			foreach (var change in _changes)
			{
				GetModelProperty(change.Key).SetValue(Model, change.Value, null);
			}
			_changes.Clear();
		}

		public virtual void RollbackChanges()
		{
			_changes.Clear();
			OnPropertyChanged(string.Empty);
		}

		private static PropertyInfo GetModelProperty(string propertyName)
		{
			return typeof(TModel).GetProperty(propertyName);
		}
	}
}
