/*
 * Wraps one base plan model for the base plan list. Name, author, times and service info pass
 * through to the model, while IsChecked and IsSelected are list-only state kept here. The setters
 * of name, modification time and the two flags raise a change only when the value really changes;
 * CreationTime and ServiceInfo raise none.
 */
using System;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class BasePlanViewModel : BaseViewModel
    {
        private bool _isChecked;
        private bool _isSelected;

        /// <summary>
        /// A new base plan gets a fresh model of its own.
        /// </summary>
        public BasePlanViewModel()
            : this(new BasePlan())
        {
        }

        public BasePlanViewModel(BasePlan basePlan)
        {
            Model = basePlan;
        }

        public BasePlan Model { get; private set; }

        public Guid Id => Model.Id;

        public string Name
        {
            get => Model.Name;
            set
            {
                if (Model.Name != value)
                {
                    Model.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public Resource Author
        {
            // The author is stored as an id and looked up in the resource cache on every read.
            get => ResourceCache.GetResourceById(Model.AuthorId);
            set
            {
                // Only the id is kept, so the getter returns whatever the cache holds for that id.
                Model.AuthorId = value.ResourceId;
                OnPropertyChanged(nameof(Author));
            }
        }

        public DateTime CreationTime
        {
            get => Model.CreationTime;
            // No notification is raised here, so bound views do not see a change made through this
            // setter.
            set => Model.CreationTime = value;
        }

        public DateTime ModificationTime
        {
            get => Model.ModificationTime;
            set
            {
                if (Model.ModificationTime != value)
                {
                    Model.ModificationTime = value;
                    OnPropertyChanged(nameof(ModificationTime));
                }
            }
        }

        public string ServiceInfo
        {
            get => Model.ServiceInfo;
            set => Model.ServiceInfo = value;
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
