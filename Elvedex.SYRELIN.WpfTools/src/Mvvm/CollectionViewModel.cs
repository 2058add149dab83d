/*
 * Wraps each model of a list in an item view model and keeps the list in step with adds and
 * removes made through this collection. With directChange the list is edited at once. Otherwise
 * adds and removes wait in queues until SaveChanges applies them, or until RollbackChanges drops
 * them and rebuilds the wrappers from the list. The init flag controls tracking: while it is
 * false, as during construction and rebuild, changes only raise the usual notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Elvedex.SYRELIN.WpfTools.Mvvm
{
	public class CollectionViewModel<TViewModel, TModel> : ObservableCollection<TViewModel>
		where TViewModel : ItemViewModel<TModel>, new()
		where TModel : new()
	{
		#region Fields

		private readonly IList<TModel> _list;

		private readonly bool _directChange;

		private IList<TModel> _addedItems = new List<TModel>();

		private IList<TModel> _deletedItems = new List<TModel>();

		#endregion

		#region Constructors

		public CollectionViewModel(IList<TModel> list, bool directChange = false)
		{
			_list = list;
			_directChange = directChange;

			// The query is lazy, so GetViewModel runs for each item only as the loop below
			// enumerates it.
			var viewModels = from item in list select GetViewModel(item);
			// Tracking is off here so that loading the existing models does not add them to the
			// list or the queue a second time.
			init = false;
			foreach (var viewModel in viewModels)
			{
				Add(viewModel);
			}
			init = true;
		}

		#endregion

		#region Fields

		private bool init = true;

		#endregion

		public virtual TViewModel GetViewModel(TModel model)
		{
			var viewModel = new TViewModel { DirectChange = _directChange };
			viewModel.SetModel(model);
			return viewModel;
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (init)
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						foreach (TViewModel model in e.NewItems)
						{
							if (_directChange)
							{
								_list.Add(model.Model);
							}
							else
							{
								_addedItems.Add(model.Model);
							}
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						foreach (TViewModel viewModel in e.OldItems)
						{
							if (_directChange)
							{
								_list.Remove(viewModel.Model);
							}
							else
							{
								// Removing an item that is still queued as added cancels the add;
								// only models not in that queue are queued for deletion.
								if (!_addedItems.Remove(viewModel.Model))
								{
									_deletedItems.Add(viewModel.Model);
								}
							}
						}
						break;
					case NotifyCollectionChangedAction.Replace:
						break;
					case NotifyCollectionChangedAction.Move:
						break;
					case NotifyCollectionChangedAction.Reset:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			base.OnCollectionChanged(e);
		}

		public void SaveChanges()
		{
			// Deletions are applied before additions; an item both added and removed before saving
			// is dropped from the queue and never reaches the list.
			foreach (var deletedItem in _deletedItems)
			{
				_list.Remove(deletedItem);
			}
			_deletedItems.Clear();

			foreach (var addedItem in _addedItems)
			{
				_list.Add(addedItem);
			}
			_addedItems.Clear();

			foreach (var item in Items)
			{
				item.SaveChanges();
			}
		}

		public void RollbackChanges()
		{
			_deletedItems.Clear();
			_addedItems.Clear();

			foreach (var item in Items)
			{
				item.RollbackChanges();
			}

			// Rebuilding with tracking off keeps Clear and Add from queuing anything.
			init = false;
			Clear();
			foreach (var model in _list)
			{
				Add(GetViewModel(model));
			}
			init = true;
		}
	}

}
