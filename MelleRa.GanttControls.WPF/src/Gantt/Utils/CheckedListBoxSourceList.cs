/*
 * Wraps each item of a list in a CheckedListItemSource that starts checked when no selection list
 * is given or the item appears in it; SelectedItems reads the checked ones back in list order.
 */
using System;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.Gantt.Utils {
  public class CheckedListBoxSourceList<T> : List<CheckedListItemSource> {
    IList<T> _hdrs;
    public CheckedListBoxSourceList(IList<T> items, IList<T> selItems) {
      _hdrs = items;
      foreach (T tsh in _hdrs) {
        Add(new CheckedListItemSource() { BoundObject = tsh, IsSelected = (selItems == null || selItems.IndexOf(tsh) != -1) });
      }
    }

    public List<T> SelectedItems {
      get {
        List<T> retVal = new List<T>();
        foreach (CheckedListItemSource src in this) {
          if (src.IsSelected)
            retVal.Add((T)src.BoundObject);
        }
        return retVal;
      }
    }
  }
}
