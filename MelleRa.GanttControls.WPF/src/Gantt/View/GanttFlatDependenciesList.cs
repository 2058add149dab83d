/*
 * Keeps one dependency view per model dependency, keyed by the dependency, and mirrors changes to
 * the model's Dependencies collection. The constructor builds the views and then subscribes to
 * collection changes, and Dispose unsubscribes, drops the model and clears the list. Views that
 * leave the list through removal or clearing are disposed, and new ones are built with the shared
 * activity views list and chart.
 */
using System.Collections.Generic;

using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Collections.Specialized;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttFlatDependenciesList : LookUpList<IActivityDependency, IDependencyView>
    {
        GanttFlatActivitiesList activityViewsList;
        GanttControl chart;

        IGanttModel model;

        public GanttFlatDependenciesList(IGanttModel model, GanttFlatActivitiesList activityViewsList, GanttControl chart)
        {
            this.activityViewsList = activityViewsList;
            this.chart = chart;
            this.model = model;
            CreateFromModel(model);

            this.model.Dependencies.CollectionChanged += new NotifyCollectionChangedEventHandler(Dependencies_CollectionChanged);
        }

        public void Dispose()
        {
            // A new delegate instance still unsubscribes the handler, because delegates compare
            // equal by target and method.
            this.model.Dependencies.CollectionChanged -= new NotifyCollectionChangedEventHandler(Dependencies_CollectionChanged);
            this.model = null;
            this.Clear();
        }

        /// <summary>
        /// The key is the view's data source, so a source that is not an IActivityDependency gives
        /// a null key.
        /// </summary>
        protected override IActivityDependency GetKeyFromValue(IDependencyView value)
        {
            return value.DataSource as IActivityDependency;
        }

        protected override void ClearItems()
        {
            foreach (var i in this)
            {
                i.Dispose();
            }
            base.ClearItems();
        }

        void Dependencies_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no item lists, so the whole list is rebuilt from the model.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                CreateFromModel(this.model);
                return;
            }
            if (e.OldItems != null)
            {
                foreach (IActivityDependency v in e.OldItems)
                {
                    // Old items without a view are skipped. A Replace is handled as removal of the
                    // old items followed by creation of views for the new ones.
                    if (this.ContainsKey(v))
                    {
                        var view = this[v];
                        this.Remove(view);
                        view.Dispose();
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivityDependency v in e.NewItems)
                {
                    this.Add(this.CreateNew(v));
                }
            }
        }

        private void CreateFromModel(IGanttModel model)
        {
            this.Clear();
            foreach (IActivityDependency c in model.Dependencies)
            {
                this.Add(this.CreateNew(c));
            }
        }

        GanttDependencyView CreateNew(IActivityDependency dep)
        {
            return new GanttDependencyView(dep, this.activityViewsList, this.chart);
        }
    }
}
