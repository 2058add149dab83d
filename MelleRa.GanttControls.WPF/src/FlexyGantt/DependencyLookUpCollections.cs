/*
 * Pairs a grid parent with the dependencies listed under it, and keeps those pairs in a lookup
 * list keyed by that parent, so the rerouting manager can fetch, test and drop entries per parent.
 */
using System.Collections.Generic;
using System.Windows;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    internal class DepInfosInParent 
    {
        public object Parent { get; private set; }
        public List<IFGDependencyInfo> DepInfos { get; private set; }
        public DepInfosInParent(object parent, List<IFGDependencyInfo> depInfos)
        {
            this.Parent = parent;
            DepInfos = depInfos;
        }
    }

    internal class DepInfosListedByParent : LookUpList<object, DepInfosInParent>
    {
        protected override object GetKeyFromValue(DepInfosInParent value)
        {
            return value.Parent;
        }
    }
}
