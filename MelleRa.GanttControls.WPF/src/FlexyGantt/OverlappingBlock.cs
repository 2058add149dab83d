using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Task items of one FlexyGantt row whose times overlap, directly or through each other. The
    /// items are spread over as few sub-rows as their overlaps need, and share the row's height.
    /// </summary>
    public class OverlappingBlock
    {
        private readonly Dictionary<TaskItemControl, int> _rowIndices = new Dictionary<TaskItemControl, int>();
        private int _rowCount = 1;

        public OverlappingBlock(TaskItemControl entity)
        {
            Entities = new List<TaskItemControl>();
            AddEntity(entity);
        }

        public List<TaskItemControl> Entities { get; private set; }

        public void AddEntity(TaskItemControl entity)
        {
            if (!Entities.Contains(entity))
                Entities.Add(entity);
        }

        /// <summary>
        /// Tells whether the item overlaps an item of the block; with touchingCounts, items that
        /// only meet at an end count as overlapping too.
        /// </summary>
        public bool IsOverlapping(TaskItemControl entity, bool touchingCounts)
        {
            foreach (TaskItemControl other in Entities)
            {
                if (other == entity)
                    continue;

                bool overlaps = touchingCounts
                    ? entity.StartTime <= other.EndTime && other.StartTime <= entity.EndTime
                    : entity.StartTime < other.EndTime && other.StartTime < entity.EndTime;
                if (overlaps)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The number of sub-rows the block needs, as found by the last ComputeIndicesAndHeight.
        /// </summary>
        public int GetRowCount()
        {
            return _rowCount;
        }

        /// <summary>
        /// Gives each item, in order of start, the first sub-row whose last item has ended, then
        /// sizes and places the items by their sub-row.
        /// </summary>
        public void ComputeIndicesAndHeight()
        {
            _rowIndices.Clear();
            var rowEnds = new List<System.DateTime>();
            foreach (TaskItemControl entity in Entities.OrderBy(e => e.StartTime))
            {
                int row = rowEnds.FindIndex(end => end <= entity.StartTime);
                if (row < 0)
                {
                    row = rowEnds.Count;
                    rowEnds.Add(entity.EndTime);
                }
                else
                {
                    rowEnds[row] = entity.EndTime;
                }
                _rowIndices[entity] = row;
            }
            _rowCount = rowEnds.Count > 0 ? rowEnds.Count : 1;

            foreach (TaskItemControl entity in Entities)
            {
                var host = entity.Parent as FrameworkElement ?? entity.TemplatedParent as FrameworkElement;
                double rowHeight = host != null ? host.ActualHeight / _rowCount : double.NaN;
                if (double.IsNaN(rowHeight) || rowHeight <= 0)
                    continue;

                entity.Height = rowHeight;
                Canvas.SetTop(entity, rowHeight * _rowIndices[entity]);
            }
        }
    }
}
