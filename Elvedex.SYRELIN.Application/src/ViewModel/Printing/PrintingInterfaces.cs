using System.Windows;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Application.ViewModel.TaskInfoEnums;
using Elvedex.SYRELIN.Data.Models;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    /// <summary>
    /// Действия для UIWorker.
    /// </summary>
    public delegate string UiWorkerAction();
}
