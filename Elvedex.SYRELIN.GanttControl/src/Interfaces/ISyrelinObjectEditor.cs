/*
 * Extends Telerik's IObjectEditor with change notification and operations to add and remove
 * objects.
 */
using System.ComponentModel;
using Telerik.Windows.Core;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface ISyrelinObjectEditor : IObjectEditor, INotifyPropertyChanged
    {
        void AddObject(object item);
        void RemoveObject();
    }
}
