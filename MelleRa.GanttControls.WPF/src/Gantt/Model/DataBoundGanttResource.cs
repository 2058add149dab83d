/*
 * Presents a data object as a Gantt resource through up to three optional binders, for name, ID
 * and schedule. A missing binding leaves its binder null, and the getters fall back in turn. The
 * name falls back to the ID and then to the object's ToString. The ID falls back to the name, and
 * the schedule to null. Name and schedule changes in the data are re-raised as property change
 * notifications, and setting ID or Schedule throws.
 */
using MelleRa.GanttControls.HierarchicalModel;
using System;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class DataBoundGanttResource : BaseGanttResource
    {
        private ValueBinder<string> _resNamebinder;
        private ValueBinder<string> _resIDbinder;
        private ValueBinder<WorkTimeSchedule> _resScheduleBinder;
        private object _boundObj;

        /// <summary>
        /// Each binding may be null. Only name and schedule get change handlers, so an ID change in
        /// the data raises no notification.
        /// </summary>
        public DataBoundGanttResource(object boundObject, Binding resourceNameBinding, Binding resourceIDBinding, Binding resourceScheduleBinding)
        {
            _boundObj = boundObject;
            if (resourceIDBinding != null)
            {
                _resIDbinder = new ValueBinder<string>(boundObject, resourceIDBinding);
            }

            if (resourceNameBinding != null)
            {
                _resNamebinder = new ValueBinder<string>(boundObject, resourceNameBinding);

                _resNamebinder.ValueChanged += new EventHandler(_resNamebinder_ValueChanged);
            }

            if (resourceScheduleBinding != null)
            {
                _resScheduleBinder = new ValueBinder<WorkTimeSchedule>(boundObject, resourceScheduleBinding);

                _resScheduleBinder.ValueChanged += new EventHandler(_resScheduleBinder_ValueChanged);
            }
        }

        void _resScheduleBinder_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Schedule");
        }

        void _resNamebinder_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ResourceName");
        }

        public override string ToString()
        {
            return this.ResourceName;
        }

        /// <summary>
        /// For example, with only an ID binding whose value is "R1", the name is "R1". The setter
        /// writes only when a name binding exists and the value differs; otherwise the assignment
        /// is silently ignored.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                if (_resNamebinder != null)
                {
                    return _resNamebinder.Value;
                }

                if (_resIDbinder != null)
                {
                    return _resIDbinder.Value;
                }

                return _boundObj.ToString();
            }
            set
            {
                if (ResourceName != value)
                {
                    if (_resNamebinder != null)
                    {
                        _resNamebinder.Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Without an ID binding, the ID equals ResourceName, which may itself be the object's
        /// ToString.
        /// </summary>
        public override string ResourceID
        {
            get
            {
                if (_resIDbinder != null)
                {
                    return _resIDbinder.Value;
                }

                return ResourceName;
            }
            set
            {
                throw new Exception( "Chaging the bound resource's ID via DataBoundGanttResource.ResourceID property is not supported." );
            }
        }

        /// <summary>
        /// Schedule is null when no schedule binding was given.
        /// </summary>
        public override WorkTimeSchedule Schedule
        {
            get
            {
                if (_resScheduleBinder != null)
                {
                    return _resScheduleBinder.Value;
                }

                return null;
            }
            set
            {
                throw new Exception("Chaging the bound resource's schedule via DataBoundGanttResource.Schedule property is not supported.");
            }
        }
    }
}
