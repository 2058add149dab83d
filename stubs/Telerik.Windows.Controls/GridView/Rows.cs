// Stand-in for Telerik UI for WPF: grid rows and cells (Telerik.Windows.Controls.GridView) as 015 finds them in the visual tree.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A row of a grid: its item and the grid that shows it.
    /// </summary>
    public abstract class GridViewRowItem : Control
    {
        public object Item { get; set; }

        public GridViewDataControl GridViewDataControl => this.ParentOfType<GridViewDataControl>();
    }

    public class GridViewRow : GridViewRowItem
    {
        private bool _isSelected;

        public bool IsCurrent { get; set; }

        /// <summary>
        /// Selecting the row selects its item in the grid.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                var grid = GridViewDataControl;
                if (grid == null || Item == null)
                {
                    return;
                }
                if (value && !grid.SelectedItems.Contains(Item))
                {
                    grid.SelectedItems.Add(Item);
                }
                else if (!value)
                {
                    grid.SelectedItems.Remove(Item);
                }
            }
        }

        public IList<GridViewCell> Cells => this.ChildrenOfType<GridViewCell>().ToList();
    }

    /// <summary>
    /// The row for entering a new item.
    /// </summary>
    public class GridViewNewRow : GridViewRowItem
    {
    }

    public class GridViewCell : Control
    {
        public GridViewColumn Column { get; set; }
    }
}
