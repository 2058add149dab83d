using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using View;

    /// <summary>
    /// Gantt flat list of dependency views.
    /// </summary>
    public class GanttFlatDependenciesList : LookUpList<IActivityDependency, IDependencyView>
    {
        /// <summary>
        /// Views are built against this activity list and chart, so both must be set before
        /// CreateFromModel runs.
        /// </summary>
        private GanttFlatActivitiesList activityViewsList;
        private GanttControl chart;
        /// <summary>
        /// Reference to project model.
        /// </summary>
        private IGanttModel model;

        #region Public

        /// <summary>
        /// Initializes a new instance of the <see cref="GanttFlatDependenciesList"/> class.
        /// </summary>
        /// <param name="model">The project model.</param>
        public GanttFlatDependenciesList(IGanttModel model, GanttFlatActivitiesList activityViewsList, GanttControl chart)
        {
            this.activityViewsList = activityViewsList;
            this.chart = chart;
            this.model = model;
            // Views are built from the current dependencies before subscribing, so changes made
            // from here on arrive through the handler.
            this.CreateFromModel(model);

            this.model.Dependencies.CollectionChanged += this.Dependencies_CollectionChanged;
        }

        /// <summary>
        /// Performs the necessary clean-up.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe first so a late collection change cannot add views to a list that is
            // being cleared.
            this.model.Dependencies.CollectionChanged -= this.Dependencies_CollectionChanged;
            this.model = null;
            // Clear goes through ClearItems, which disposes every view.
            this.Clear();
        }

        #endregion Public

        #region Protected

        /// <summary>
        /// Gets the dictionary key from an IDependencyView value instance.
        /// </summary>
        /// <param name="value">The dependency view.</param>
        /// <returns>The dependency view datasource.</returns>
        protected override IActivityDependency GetKeyFromValue(IDependencyView value)
        {
            // The key is the view's DataSource, so a view whose DataSource is not an
            // IActivityDependency maps to a null key.
            return value.DataSource as IActivityDependency;
        }

        /// <summary>
        /// Clears all elements from the current instance.
        /// </summary>
        protected override void ClearItems()
        {
            // Each view is disposed before the base list drops it.
            foreach (var dep in this)
            {
                dep.Dispose();
            }

            base.ClearItems();
        }

        #endregion Protected

        /// <summary>
        /// Event handler for project's dependency collection changes.
        /// </summary>
        private void Dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.CreateFromModel(this.model);
                return;
            }

            // Removals run before additions, so a Replace event swaps the view for the same key
            // instead of holding two.
            if (e.OldItems != null)
            {
                // Remove old items
                foreach (var olditem in e.OldItems)
                {
                    // Dependencies with no view are skipped, so removing one that was never added
                    // does nothing.
                    if (this.ContainsKey((IActivityDependency)olditem))
                    {
                        var view = this[(IActivityDependency)olditem];
                        this.Remove(view);
                        view.Dispose();
                    }
                }
            }

            if (e.NewItems != null)
            {
                // Create new items.
                foreach (var newitem in e.NewItems)
                {
                    // Every new item gets a new view, with no duplicate check, so the same
                    // dependency added twice gets two views.
                    this.Add(this.CreateNew((IActivityDependency)newitem));
                }
            }
        }

        /// <summary>
        /// Creates the dependency views from the ActivityDependency collection of element type IActivityDependency.
        /// </summary>
        private void CreateFromModel(IGanttModel model)
        {
            // Existing views are cleared and disposed first, so rebuilding never leaves stale
            // views.
            this.Clear();

            // Create dependency views.
            foreach (var dep in model.Dependencies)
            {
                this.Add(this.CreateNew(dep));
            }
        }

        private GanttDependencyView CreateNew(IActivityDependency dep)
        {
            return new GanttDependencyView(dep, this.activityViewsList, this.chart);
        }

    }
}
