// Stand-in for Telerik UI for WPF: the filter descriptors of Telerik.Windows.Data that 015 and 019 set and read back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        IsEqualTo,
        Contains
    }

    /// <summary>
    /// A filter held by a grid's FilterDescriptors.
    /// </summary>
    public interface IFilterDescriptor
    {
    }

    /// <summary>
    /// The grid's active filters. While notifications are suspended, changes are collected and reported once on resume.
    /// </summary>
    public class FilterDescriptorCollection : ObservableCollection<IFilterDescriptor>
    {
        private int _suspendCount;
        private bool _changedWhileSuspended;

        public void SuspendNotifications()
        {
            _suspendCount++;
        }

        public void ResumeNotifications()
        {
            if (_suspendCount == 0)
            {
                return;
            }
            _suspendCount--;
            if (_suspendCount == 0 && _changedWhileSuspended)
            {
                _changedWhileSuspended = false;
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suspendCount > 0)
            {
                _changedWhileSuspended = true;
                return;
            }
            base.OnCollectionChanged(e);
        }
    }

    /// <summary>
    /// One operator-and-value condition.
    /// </summary>
    public class OperatorValueFilterDescriptor
    {
        private FilterOperator _operator;
        private object _value;
        private bool _isCaseSensitive;

        internal event EventHandler Changed;

        public FilterOperator Operator
        {
            get { return _operator; }
            set { _operator = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool IsCaseSensitive
        {
            get { return _isCaseSensitive; }
            set { _isCaseSensitive = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool IsActive => _value != null;
    }

    /// <summary>
    /// The typed-in part of a column filter.
    /// </summary>
    public class FieldFilterDescriptor
    {
        public FieldFilterDescriptor()
        {
            Filter1 = new OperatorValueFilterDescriptor();
        }

        public OperatorValueFilterDescriptor Filter1 { get; }

        public bool IsActive => Filter1.IsActive;
    }

    /// <summary>
    /// The chosen-values part of a column filter.
    /// </summary>
    public class DistinctValuesFilterDescriptor
    {
        private readonly List<object> _distinctValues = new List<object>();

        internal event EventHandler Changed;

        public IEnumerable<object> DistinctValues => _distinctValues;

        public void AddDistinctValue(object value)
        {
            if (_distinctValues.Contains(value))
            {
                return;
            }
            _distinctValues.Add(value);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public bool IsActive => _distinctValues.Count > 0;
    }
}
