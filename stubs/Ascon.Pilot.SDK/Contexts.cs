// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System.Collections.Generic;
using System.Linq;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Context of the client's main menu.
    /// </summary>
    public class MainViewContext
    {
    }

    /// <summary>
    /// Context of the objects view's menu: the selected objects.
    /// </summary>
    public class ObjectsViewContext
    {
        public ObjectsViewContext(IEnumerable<IDataObject> selectedObjects)
        {
            SelectedObjects = selectedObjects.ToList().AsReadOnly();
        }

        public IEnumerable<IDataObject> SelectedObjects { get; }
    }

    /// <summary>
    /// Context of the task list's menu: the selected tasks (the task journal menus act on one task).
    /// </summary>
    public class TasksViewContext2
    {
        public TasksViewContext2(IEnumerable<IDataObject> selectedTasks)
        {
            SelectedTasks = selectedTasks.ToList().AsReadOnly();
        }

        public IEnumerable<IDataObject> SelectedTasks { get; }
    }

    /// <summary>
    /// Context of the linked-tasks view's menu: the selected tasks.
    /// </summary>
    public class LinkedTasksContext2
    {
        public LinkedTasksContext2(IEnumerable<IDataObject> selectedTasks)
        {
            SelectedTasks = selectedTasks.ToList().AsReadOnly();
        }

        public IEnumerable<IDataObject> SelectedTasks { get; }
    }
}
