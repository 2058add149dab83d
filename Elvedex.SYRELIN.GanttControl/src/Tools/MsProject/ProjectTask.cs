/*
 * Adapts a Task element of the project XML to the Gantt task model, with project-specific
 * behaviour layered on the base wrapper. Setting StartDate or Effort recomputes EndDate through
 * the owning project's base calendar. Predecessors are translated between PredecessorLink children
 * and a text form, and the outline level is shifted by one. The owning Project also supplies the
 * task lookup used when writing predecessors and the WBS reading mode. AssignedResources lives
 * only in a field, not in the element.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Elvedex.SYRELIN.GanttControl.Models;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class ProjectTask : XElementTask
    {
        private string _predIndices;
        private string _assignedResources = string.Empty;

        public ProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project) : base(element, names, ns, doc)
        {
            Project = project;
            // Every wrapper, loaded or new, starts with IsInit false and Type FixedUnits; Project
            // sets IsInit once loading or creation is done.
            IsInit = false;
            Type = ProjectTaskType.FixedUnits;
        }

        public Project Project { get; }

        internal bool IsInit { get; set; }

        public override DateTime StartDate
        {
            get => base.StartDate;
            set
            {
                // Returning early on an unchanged value avoids recomputing EndDate.
                if (value == base.StartDate)
                {
                    return;
                }
                base.StartDate = value;

                UpdateFinish();
            }
        }

        public override TimeSpan Effort
        {
            get => base.Effort;
            set
            {
                if (value == base.Effort)
                {
                    return;
                }
                base.Effort = value;

                UpdateFinish();
            }
        }

        /// <summary>
        /// With a base calendar, EndDate is the end of Effort's worth of working time; without one
        /// it is plain addition, for example a 9:00 start with 8h effort ending at 17:00.
        /// </summary>
        public void UpdateFinish()
        {
            if (Project.BaseCalendar == null)
            {
                EndDate = StartDate + Effort;
            }
            else
            {
                EndDate = Project.BaseCalendar.Schedule.GetEnd(StartDate, Effort);
            }
        }

        /// <summary>
        /// The getter always returns 0, so any non-zero value raises SortOrderChanged: setting 3
        /// raises it with 3, and setting 0 raises nothing.
        /// </summary>
        public override int SortOrder
        {
            get => 0;
            set
            {
                if (SortOrder != value)
                {
                    OnSortOrderChanged(value);
                }
            }
        }

        public override string AssignedResources
        {
            get => _assignedResources;
            set
            {
                if (AssignedResources == value)
                {
                    return;
                }

                // When the element holds no effort of its own, Effort is seeded from Duration
                // before the text is stored, which also recomputes EndDate.
                if (GetEffortInSource() == TimeSpan.Zero)
                {
                    Effort = Duration;
                }
                _assignedResources = value;
                OnPropertyChanged("AssignedResources");
            }
        }

        public override DateTime PreferredStartTime
        {
            // The stored constraint date is returned only when ConstraintType is 4; otherwise the
            // result is today's date tagged as UTC. The setter writes that type, so a value that
            // was set reads back.
            get => GetIntDescendantValue("ConstraintType", 0) != 4 ? new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc) : base.PreferredStartTime;
            set
            {
                base.PreferredStartTime = value;
                SetIntDescendantValue("ConstraintType", 4);
            }
        }

        public override int IndentLevel
        {
            // OutlineLevel 1 in the XML reads as IndentLevel 0, and setting 0 writes 1.
            get => base.IndentLevel - 1;
            set => base.IndentLevel = value + 1;
        }

        /// <summary>
        /// Remaining work is effort minus the completed share, truncated to ticks; for example, 10h
        /// at 25% leaves 7.5h.
        /// </summary>
        public TimeSpan RemainingWork => Effort - TimeSpan.FromTicks((long)(Effort.Ticks * (ProgressPercent / 100.0)));

        public event SortOrderChangedEventHandler SortOrderChanged;
        private void OnSortOrderChanged(int newOrder)
        {
            SortOrderChanged?.Invoke(this, new SortOrderChangedEventArgs(newOrder));
        }

        public override string PredecessorIndices
        {
            // The text is built from the XML on first read and cached; the setter replaces the
            // cache and rewrites the links.
            get => _predIndices ?? (_predIndices = PreparePredIndicesString());
            set
            {
                if (_predIndices == value)
                {
                    return;
                }
                _predIndices = value;
                UpdatePredIndicesString(value);
            }
        }

        public override string WBS
        {
            // With ReadWBSIDsAsManual on, a stored "1.2" reads as "*1.2". The setter strips
            // leading asterisks, so writing back "*1.2" stores "1.2" again.
            get => Project.ReadWBSIDsAsManual ? "*" + base.WBS : base.WBS;
            set
            {
                var v = value.TrimStart('*');

                base.WBS = v;
            }
        }

        /// <summary>
        /// Each link becomes the predecessor UID, then a type suffix, then a signed lag from
        /// Utils.TenthOfAMinuteToHours, and entries are comma-joined. FinishStart, which is also
        /// the default when Type is absent, adds no suffix. For example, UID 5, StartStart and a
        /// converted lag of 2 give "5SS+ 2"; a second link to UID 7 makes "5SS+ 2,7".
        /// </summary>
        private string PreparePredIndicesString()
        {
            var preds = XElement.Elements(Namespace + SubElemNames.PredecessorIndicesField);
            string val = string.Empty;

            foreach (var pd in preds)
            {
                val += (string)pd.Elements(Namespace + "PredecessorUID").First();

                DependencyType depType = DependencyType.FinishStart;
                foreach (XElement dT in pd.Elements(Namespace + "Type"))
                {
                    depType = Utils.ToDepType((string)dT);
                    break;
                }

                switch (depType)
                {
                    case DependencyType.FinishFinish:
                        val += "FF";
                        break;
                    case DependencyType.StartFinish:
                        val += "SF";
                        break;
                    case DependencyType.StartStart:
                        val += "SS";
                        break;

                    case DependencyType.FinishStart:
                        break;
                }


                double lag = 0;
                foreach (XElement leT in pd.Elements(Namespace + "LinkLag"))
                {
                    lag = Utils.TenthOfAMinuteToHours((string)leT);
                    break;
                }

                if (lag > 0)
                {
                    val += FormattableString.Invariant($"+ {lag}");
                }

                else if (lag < 0)
                {
                    val += FormattableString.Invariant($"- {-lag}");
                }

                val += ",";
            }

            return val.Trim(',');
        }

        private void UpdatePredIndicesString(string predString)
        {
            // The links are materialised with ToList before removal, so removing them doesn't
            // disturb the enumeration; an empty string leaves the task with no links.
            var relations = XElement.Elements(Namespace + "PredecessorLink").ToList();

            foreach (var pr in relations)
            {
                pr.Remove();
            }

            if (string.IsNullOrEmpty(predString))
            {
                return;
            }

            DataBoundPlanGantt.ProcessPredecessorString(predString, 1.0, out var indices,
                out var types, out var lags, out var rawtext);

            for (int i = 0; i < indices.Length; i++)
            {
                int taskID = indices[i];
                // When Tasks knows the parsed index, the UID written is that task's ID; otherwise
                // the number is written as parsed.
                if (Project.Tasks.ContainsTask(taskID))
                {
                    taskID = Project.Tasks.GetTaskByID(indices[i]).ID;
                }

                var pr = new XElement(Namespace + "PredecessorLink", new XElement(Namespace + "PredecessorUID", taskID),
                    new XElement(Namespace + "Type", Utils.ToString(types[i])),
                    new XElement(Namespace + "LinkLag", Utils.ToLagString(lags[i])));

                XElement.Add(pr);
            }
        }
        
        public override string ToString()
        {
            return string.Format("TaskName: {0}, ID: {1}, Start: {2}, End: {3}", TaskName, ID, StartDate, EndDate);
        }

    }
}
