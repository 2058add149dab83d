/*
 * Wraps one tree item as a row node. It keeps the item's DataContext, taken once in the
 * constructor, as its Data. It forwards change notifications: a change in the item's generated
 * children re-raises IsParentType and IsExpandable, and any property change on the data re-raises
 * Data. DisplayIndex starts at -2, and Dispose sets it back to -2 and detaches the data handler. A
 * converter turns a node's Level and parent status into an indent width.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlexyNodeData : INotifyPropertyChanged, IFlexyNodeData, IParentData, IHasDisplayIndexInfo, IDisposable
    {
        /// <summary>
        /// Set only in the constructor, and the Data setter does nothing, so the node reports this
        /// object for its whole life.
        /// </summary>
        object _data;
        int _maxOverlappingBlocksRowCount;
        /// <summary>
        /// -2 marks a node that has no display position yet, or has been disposed.
        /// </summary>
        private int _displayIndex = -2;

        public FlexyNodeData(FlexyTreeViewItem item)
        {
            this._data = item.DataContext;
            // Each row starts with room for one row of overlapping blocks.
            this.MaxOverlappingBlocksRowCount = 1;//Default;
            this.TreeViewItem = item;
            this.TreeViewItem.ItemContainerGenerator.ItemsChanged += new ItemsChangedEventHandler(ItemContainerGenerator_ItemsChanged);

            // Only data that raises change notifications is watched; other data gets no "Data"
            // refresh.
            if (_data is INotifyPropertyChanged)
                ((INotifyPropertyChanged)_data).PropertyChanged += FlexyNodeData_PropertyChanged;
        }

        /// <summary>
        /// Setting DisplayIndex here raises a DisplayIndex change only if the node had a real
        /// index, because the setter skips equal values.
        /// </summary>
        public void Dispose()
        {
            this.DisplayIndex = -2;
            if (_data is INotifyPropertyChanged)
               ((INotifyPropertyChanged)_data).PropertyChanged -= FlexyNodeData_PropertyChanged;
        }

        void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            this.OnPropertyChanged("IsParentType");
            this.OnPropertyChanged("IsExpandable");
        }

        void FlexyNodeData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged("Data");
        }

        /// <summary>
        /// True only when ItemsSource is non-null and either yields at least one element (checked
        /// with a fresh enumerator) or the gantt forces the parent template. A null ItemsSource
        /// gives false even when parents are forced.
        /// </summary>
        public bool IsParentType
        {
            get
            {
                return this.TreeViewItem.ItemsSource != null    //there is something
                                && (this.TreeViewItem.ItemsSource.GetEnumerator().MoveNext()    //there are children
                                || this.TreeViewItem.FlexyTree.FlexyGantt.ForceParentTemplateEvenIfChildless); //or force parents
            }
        }


        /// <summary>
        /// AlwaysShowExpander on the data wins. Otherwise the node is expandable only when the tree
        /// item currently holds at least one item.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                if (this.Data is IHasHierarchyViewInfo && ((IHasHierarchyViewInfo)this.Data).AlwaysShowExpander)
                    return true;
                else
                {
                    if (this.TreeViewItem.Items != null && this.TreeViewItem.Items.Count > 0)
                        return true;
                    else
                        return false;
                }
            }
        }

        public FlexyTreeViewItem TreeViewItem { get; private set; }


        /// <summary>
        /// Raises DisplayIndex only on a real change, so assigning the same index again does not
        /// notify listeners.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return _displayIndex;
            }
            set
            {
                if (this._displayIndex != value)
                {
                    this._displayIndex = value;
                    this.OnPropertyChanged("DisplayIndex");
                }
            }
        }

        protected void OnIsVisibleInTreeChanged()
        {
            if (this.IsVisibleInTreeChanged != null)
                this.IsVisibleInTreeChanged(this, EventArgs.Empty);
        }

        public event EventHandler IsVisibleInTreeChanged;

        #region IParentData Members

        bool IParentData.HasParent
        {
            // Depends only on the tree item's Level, so roots at level 0 and detached items at
            // level -1 both report no parent.
            get { return Level > 0; }
        }

        object IParentData.Parent
        {
            // Always null; callers can learn that a parent exists, but not which one.
            get { return null; }
        }

        #endregion

        public object Data
        {
            get
            {
                return this._data;
            }
            set
            {
            }
        }

        public int MaxOverlappingBlocksRowCount
        {
            get
            {
                return this._maxOverlappingBlocksRowCount;
            }
            set
            {
                if (this._maxOverlappingBlocksRowCount != value)
                {
                    this._maxOverlappingBlocksRowCount = value;
                    this.OnPropertyChanged("MaxOverlappingBlocksRowCount");
                }
            }
        }

        public int Level
        {
            get
            {
                // Read live from the tree item, so the node holds no copy of the depth.
                return this.TreeViewItem.Level;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised synchronously on the calling thread, with the name given as a string.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A plain value; the owning list renumbers it whenever rows are inserted or removed.
        /// </summary>
        public int SortOrder { get; set; }
    }

    /// <summary>
    /// Expects the bound value to be a FlexyNodeData; the result depends on both its depth and
    /// whether it counts as a parent.
    /// </summary>
    class LevelToIndentWidthConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
          System.Globalization.CultureInfo culture)
        {
            FlexyNodeData node = value as FlexyNodeData;
            return GanttTableBase.LevelToIndentWidth(node.Level, node.IsParentType);
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: an indent width cannot be turned back into a node.
            throw new NotSupportedException();
        }

        #endregion
    }



}
