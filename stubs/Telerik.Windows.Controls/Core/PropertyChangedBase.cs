// Stand-in for Telerik UI for WPF: Telerik.Windows.Core.PropertyChangedBase, the change-notifying base of 023's ObjectEditor.
using System.ComponentModel;

namespace Telerik.Windows.Core
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
