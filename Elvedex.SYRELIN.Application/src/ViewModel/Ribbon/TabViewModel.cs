/*
 * Describes a ribbon tab: its caption, whether it is selected, and the groups shown in it. The two
 * properties notify only when the value actually changes.
 */
using Elvedex.Common.Collection;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.ViewModel.Ribbon
{
    public class TabViewModel : ViewModelBase
    {
        private bool isSelected;
        private string text;
        private ObservableCollection<GroupViewModel> groups;

        public TabViewModel()
        {
            this.groups = new ObservableCollection<GroupViewModel>();
        }

        /// <summary>
        /// The collection is created once in the constructor and has no setter, so groups are
        /// changed by adding to or removing from it.
        /// </summary>
        public ObservableCollection<GroupViewModel> Groups => this.groups;

        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        public string Text
        {
            get => this.text;
            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    this.OnPropertyChanged("Text");
                }
            }
        }
    }
}
