/*
 * Keeps a Gantt activity and an arbitrary data object in step through one ValueBinder per mapped
 * property, copying values in both directions. Changes in the data arrive in
 * BoundData_ValueChanged, which sets the matching activity property while IgnoreSelfUpdates is
 * raised. Changes to the activity's own properties reach OnPropertyChanged, which writes them into
 * the binders while IgnoreBDUpdates is raised. Together the two flags stop each direction from
 * echoing back into the other. CreateNewChildActivity builds children from this activity's
 * bindings and loads them in a fixed order: ID and WBS first, then insertion into ChildActivities,
 * then all remaining data through TransferDataFromBoundToSelf.
 */
using System;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Data;
using System.ComponentModel;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.FlexyGantt;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Activity whose values come from a bound data object; the ISupportsOverlapInfo part is served
    /// by the IsOverlapping property at the end of the class.
    /// </summary>
    public class DataBoundActivity : BaseActivity, ISupportsOverlapInfo
    {
        /// <summary>
        /// The data item, cast to IActivityBoundObject in the constructor and returned unchanged by
        /// DataSource.
        /// </summary>
        private IActivityBoundObject _boundObject;
        /// <summary>
        /// One binder per mapped property, each built from the Binding passed to the constructor;
        /// the constructor hooks every one of them to BoundData_ValueChanged, and Dispose releases
        /// them all.
        /// </summary>
        private ValueBinder<int> _idBinder;
        private ValueBinder<int> _indentBinder;
        private ValueBinder<int> _sortOrderBinder;
        private ValueBinder<string> _nameBinder;
        private ValueBinder<string> _descBinder;
        private ValueBinder<string> _predIndexBinder;
        private ValueBinder<string> _assignedResourcesBinder;
        private ValueBinder<string> _wbsIdBinder;
        private ValueBinder<DateTime> _startTimeBinder;
        private ValueBinder<DateTime> _prefStartTimeBinder;
        private ValueBinder<DateTime> _endTimeBinder;
        private ValueBinder<TimeSpan> _effortBinder;
        private ValueBinder<double> _progressPercentBinder;
        private ValueBinder<WorkTimeSchedule> _scheduleBinder;
        private ValueBinder<bool> _isReadOnlyBinder;
        private ValueBinder<bool> _isStartTimeBlockedForCorrectionBinder;
        private ValueBinder<bool> _isEndTimeBlockedForCorrectionBinder;
        private ValueBinder<TimeSpan> _durationBinder;
        /// <summary>
        /// Starts at -1 so that the first real level, including 0, differs from the stored one and
        /// reaches the child collection through the IndentLevel setter.
        /// </summary>
        private int _indentLevel = -1;
        private bool isOverlapping;

        /// <summary>
        /// The bindings are kept on the binders, so CreateNewChildActivity can later pass the same
        /// set to each child.
        /// </summary>
        public DataBoundActivity( IGanttModel model, 
            object boundObject, 
            Binding idBinding, Binding sortOrderBinding, Binding nameBinding, 
            Binding indentLevelBinding, 
            Binding startTimeBinding, 
            Binding prefStartTimeBinding,
            Binding effortBinding, 
            Binding endTimeBinding, 
            Binding predecessorIndexBinding, 
            Binding progressPercentBinding, 
            Binding scheduleBinding, 
            Binding descriptionBinding, 
            Binding assignedResourcesBinding, 
            Binding wbsIDBinding, 
            Binding isReadOnlyBinding, 
            Binding isStartTimeBlockedForCorrectionBinding,
            Binding isEndTimeBlockedForCorrectionBinding,
            Binding durationBinding )
            : base( model )
        {
            // Throws InvalidCastException if the data object does not implement
            // IActivityBoundObject; SetBoundActivity then links the data back to this activity.
            _boundObject = (IActivityBoundObject)boundObject;
            _boundObject.SetBoundActivity( this );
            IgnoreBDUpdates = false;
            IgnoreSelfUpdates = false;

            _idBinder =  new ValueBinder<int>(_boundObject, idBinding);

            _nameBinder = new ValueBinder<string>(_boundObject, nameBinding);

            _sortOrderBinder = new ValueBinder<int>(_boundObject, sortOrderBinding);

            _indentBinder = new ValueBinder<int>(_boundObject, indentLevelBinding);

            _startTimeBinder = new ValueBinder<DateTime>(_boundObject, startTimeBinding);

            _prefStartTimeBinder = new ValueBinder<DateTime>(_boundObject, prefStartTimeBinding);

            _effortBinder = new ValueBinder<TimeSpan>(_boundObject, effortBinding);

            _endTimeBinder = new ValueBinder<DateTime>(_boundObject, endTimeBinding);

            _predIndexBinder = new ValueBinder<string>(_boundObject, predecessorIndexBinding);

            _progressPercentBinder = new ValueBinder<double>(_boundObject, progressPercentBinding);

            _scheduleBinder = new ValueBinder<WorkTimeSchedule>(_boundObject, scheduleBinding);

            _descBinder = new ValueBinder<string>(_boundObject, descriptionBinding);

            _assignedResourcesBinder = new ValueBinder<string>(_boundObject, assignedResourcesBinding);

            _wbsIdBinder = new ValueBinder<string>(_boundObject, wbsIDBinding);

            _isReadOnlyBinder = new ValueBinder<bool>(_boundObject, isReadOnlyBinding);

            // Read-only state is copied directly because no ValueChanged handler is attached yet
            // at this point.
            IsReadOnly = _isReadOnlyBinder.Value;

            _isStartTimeBlockedForCorrectionBinder = new ValueBinder<bool>(_boundObject, isStartTimeBlockedForCorrectionBinding);

            IsStartTimeBlockedForCorrection = _isStartTimeBlockedForCorrectionBinder.Value;

            // With start-time correction blocked, the start time and preferred start time are both
            // taken from the data during construction instead of waiting for
            // TransferDataFromBoundToSelf.
            if (IsStartTimeBlockedForCorrection)
            {
                StartTime = _startTimeBinder.Value;

                PreferredStartTime = StartTime;
            }

            _isEndTimeBlockedForCorrectionBinder = new ValueBinder<bool>( _boundObject, isEndTimeBlockedForCorrectionBinding );

            IsEndTimeBlockedForCorrection = _isEndTimeBlockedForCorrectionBinder.Value;

            // The first six handlers are attached before the end-time block below; the rest are
            // attached after it.
            _idBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _nameBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _sortOrderBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _indentBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _startTimeBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            _prefStartTimeBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);

            // Assigns the _startTime field directly rather than through the StartTime property.
            // When start-time correction is blocked as well, the child collection is also seeded
            // with the same start time and the preferred start time from the data.
            if(IsEndTimeBlockedForCorrection)
            {
                this._startTime = _startTimeBinder.Value;
                if (IsStartTimeBlockedForCorrection)
                {
                    ChildActivities.StartTime = _startTime;

                    ChildActivities.PreferredStartTime = _prefStartTimeBinder.Value;
                }
            }

            // The duration binder is created only here, after the blocked-time setup.
            _durationBinder = new ValueBinder<TimeSpan>( _boundObject, durationBinding );

            _durationBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);

            _effortBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);

            _endTimeBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            
            _predIndexBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
          
            _progressPercentBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
           
            _scheduleBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
          
            _descBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            
            _assignedResourcesBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
           
            _wbsIdBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);

            _isReadOnlyBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);
            
            _isStartTimeBlockedForCorrectionBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);

            // This is the last binder subscription. The child collection's
            // ConvertResourceListFromResourceString event is then routed through
            // ChildActivity_ConvertResourceListFromResourceString.
            _isEndTimeBlockedForCorrectionBinder.ValueChanged += new EventHandler(BoundData_ValueChanged);

            ((DataBoundActivitiesCollection)ChildActivities).ConvertResourceListFromResourceString +=new ConvertResourceListFromResourceStringHandler(ChildActivity_ConvertResourceListFromResourceString);
        }

        /// <summary>
        /// The base activity is disposed first. All binders are nulled together, so the _idBinder
        /// null check makes a second Dispose call return after base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_idBinder == null)
            {
                return;
            }

            _idBinder.Dispose();
            _idBinder = null;

            _nameBinder.Dispose();
            _nameBinder = null;

            _sortOrderBinder.Dispose();
            _sortOrderBinder = null;

            _indentBinder.Dispose();
            _indentBinder = null;

            _startTimeBinder.Dispose();
            _startTimeBinder = null;

            _prefStartTimeBinder.Dispose();
            _prefStartTimeBinder = null;

            _effortBinder.Dispose();
            _effortBinder = null;
            
            _endTimeBinder.Dispose();
            _endTimeBinder = null;
           
            _predIndexBinder.Dispose();
            _predIndexBinder = null;
          
            _progressPercentBinder.Dispose();
            _progressPercentBinder = null;
           
            _scheduleBinder.Dispose();
            _scheduleBinder = null;
          
            _descBinder.Dispose();
            _descBinder = null;
            
            _assignedResourcesBinder.Dispose();
            _assignedResourcesBinder = null;
           
            _wbsIdBinder.Dispose();
            _wbsIdBinder = null;

            _isReadOnlyBinder.Dispose();
            _isReadOnlyBinder = null;
            
            _isStartTimeBlockedForCorrectionBinder.Dispose();
            _isStartTimeBlockedForCorrectionBinder = null;

            _isEndTimeBlockedForCorrectionBinder.Dispose();
            _isEndTimeBlockedForCorrectionBinder = null;

            _durationBinder.Dispose();
            _durationBinder = null;
        }

        /// <summary>
        /// Supplies a start time when the data holds DateTime.MinValue. When scheduling from the
        /// start date it returns the project start date. Otherwise it asks the model's work-time
        /// schedule for the start that ends at the project end date after Effort. Model must be a
        /// DataBoundGanttModel, or the cast throws.
        /// </summary>
        protected override DateTime GetDefaultStartTime()
        {
            if( ((DataBoundGanttModel)Model).ScheduleFrom == ScheduleFrom.StartDate )
            {
                return ((DataBoundGanttModel)Model).ProjectStartDate;
            }

            return Model.WorkTimeSchedule.GetStart( ((DataBoundGanttModel)Model).ProjectEndDate, Effort );
        }

        public object DataSource
        {
            get
            {
                return _boundObject;
            }
        }

        /// <summary>
        /// Forwards the child collection's resource-string conversion request through this
        /// activity's own OnConvertResourceListFromResourceString.
        /// </summary>
        void ChildActivity_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            OnConvertResourceListFromResourceString( args );
        }

        /// <summary>
        /// Replays the ID from the data as if it had just changed; it does nothing when no ID
        /// binding exists.
        /// </summary>
        internal void TransferIDFromBoundToSelf()
        {
            if (_idBinder.IsBound)
            {
                BoundData_ValueChanged(_idBinder, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Replays the WBS text from the data, so a leading '*' is turned into a manual WBSID by
        /// ProcessWBSIDInData.
        /// </summary>
        internal void TransferWBSFromBoundToSelf()
        {
            if ( _wbsIdBinder.IsBound )
            {
                BoundData_ValueChanged(_wbsIdBinder, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Re-reads selected values from the data and pushes them into the activity. Each bound
        /// binder gets its own Binding set again, then the change handler is replayed. Only name,
        /// schedule, effort, start, end, preferred start, progress, predecessors, resources and WBS
        /// are refreshed here.
        /// </summary>
        public void RefreshFromData()
        {
            if (_nameBinder.IsBound)
            {
                // Setting the binder's own Binding again on its ValueProperty makes WPF evaluate
                // the source path anew before the value is copied.
                _nameBinder.SetBinding(ValueBinder<string>.ValueProperty, _nameBinder.Binding);

                BoundData_ValueChanged(_nameBinder, EventArgs.Empty);
            }

            if (_scheduleBinder.IsBound)
            {
                _scheduleBinder.SetBinding(ValueBinder<WorkTimeSchedule>.ValueProperty, _scheduleBinder.Binding);

                BoundData_ValueChanged(_scheduleBinder, EventArgs.Empty);
            }

            // Effort, start and end are re-read only when summary times are not auto-calculated or
            // the activity has no children. They are applied in that order: effort, then start,
            // then end.
            if( !Model.AutoCalculateSummaryTaskTimes || ChildActivities.Count == 0 )
            {
                if (_effortBinder.IsBound)
                {
                    _effortBinder.SetBinding(ValueBinder<TimeSpan>.ValueProperty, _effortBinder.Binding);

                    BoundData_ValueChanged(_effortBinder, EventArgs.Empty);
                }

                if (_startTimeBinder.IsBound)
                {
                    _startTimeBinder.SetBinding(ValueBinder<DateTime>.ValueProperty, _startTimeBinder.Binding);

                    BoundData_ValueChanged(_startTimeBinder, EventArgs.Empty);
                }

                if (_endTimeBinder.IsBound)
                {
                    _endTimeBinder.SetBinding(ValueBinder<DateTime>.ValueProperty, _endTimeBinder.Binding);

                    BoundData_ValueChanged(_endTimeBinder, EventArgs.Empty);
                }
            }

            if (_prefStartTimeBinder.IsBound)
            {
                _prefStartTimeBinder.SetBinding(ValueBinder<DateTime>.ValueProperty, _prefStartTimeBinder.Binding);

                BoundData_ValueChanged(_prefStartTimeBinder, EventArgs.Empty);
            }

            if (_progressPercentBinder.IsBound)
            {
                _progressPercentBinder.SetBinding(ValueBinder<double>.ValueProperty, _progressPercentBinder.Binding);

                BoundData_ValueChanged(_progressPercentBinder, EventArgs.Empty);
            }

            if (_predIndexBinder.IsBound)
            {
                _predIndexBinder.SetBinding(ValueBinder<string>.ValueProperty, _predIndexBinder.Binding);

                BoundData_ValueChanged(_predIndexBinder, EventArgs.Empty);
            }

            if (_assignedResourcesBinder.IsBound)
            {
                _assignedResourcesBinder.SetBinding(ValueBinder<string>.ValueProperty, _assignedResourcesBinder.Binding);

                BoundData_ValueChanged(_assignedResourcesBinder, EventArgs.Empty);
                
            }

            if (_wbsIdBinder.IsBound)
            {
                _wbsIdBinder.SetBinding(ValueBinder<string>.ValueProperty, _wbsIdBinder.Binding);

                BoundData_ValueChanged(_wbsIdBinder, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Initial load of all data into the activity. Scalars come first. Then end time and
        /// effort, then start time, then the milestone flag, then the remaining fields. Schedule is
        /// applied both before the times and again after them.
        /// </summary>
        internal virtual void TransferDataFromBoundToSelf()
        {
            if (_sortOrderBinder.IsBound)
            {
                BoundData_ValueChanged(_sortOrderBinder, EventArgs.Empty);
            }

            if (_nameBinder.IsBound)
            {
                BoundData_ValueChanged(_nameBinder, EventArgs.Empty);
            }

            if (_descBinder.IsBound)
            {
                BoundData_ValueChanged(_descBinder, EventArgs.Empty);
            }

            if (_scheduleBinder.IsBound)
            {
                BoundData_ValueChanged(_scheduleBinder, EventArgs.Empty);
            }

            if (_assignedResourcesBinder.IsBound)
            {
                BoundData_ValueChanged(_assignedResourcesBinder, EventArgs.Empty);
            }

            // A bound, non-MinValue end time is applied together with the effort through
            // SetPreCalculatedEndTime. The effort is TimeSpan.Zero when it is unbound; for
            // example, with end time set and no effort binding, SetPreCalculatedEndTime(end,
            // TimeSpan.Zero) is called. IgnoreSelfUpdates is raised for this step, so the changes
            // it causes are not written back to the data.
            bool preCalculatedEndTimeSet = false;
            if (_endTimeBinder.IsBound)
            {
                IgnoreSelfUpdates = true;
                DateTime endTime = _endTimeBinder.Value;
                if (endTime != DateTime.MinValue)
                {
                    TimeSpan effort = TimeSpan.Zero;
                    if (_effortBinder.IsBound)
                    {
                        effort = _effortBinder.Value;
                    }

                    preCalculatedEndTimeSet = true;

                    SetPreCalculatedEndTime(endTime, effort);
                }
                IgnoreSelfUpdates = false;
            }

            // Effort is replayed on its own only when no pre-calculated end time was set above.
            if (_effortBinder.IsBound && !preCalculatedEndTimeSet)
            {
                BoundData_ValueChanged(_effortBinder, EventArgs.Empty);
            }

            if (_startTimeBinder.IsBound)
            {
                BoundData_ValueChanged(_startTimeBinder, EventArgs.Empty);
            }

            // The milestone flag is recomputed once effort, end and start have been loaded.
            UpdateIsMileStone();

            if (_prefStartTimeBinder.IsBound)
            {
                BoundData_ValueChanged(_prefStartTimeBinder, EventArgs.Empty);
            }

            if (_indentBinder.IsBound)
            {
                BoundData_ValueChanged(_indentBinder, EventArgs.Empty);
            }

            if (_progressPercentBinder.IsBound)
            {
                BoundData_ValueChanged(_progressPercentBinder, EventArgs.Empty);
            }

            if (_scheduleBinder.IsBound)
            {
                BoundData_ValueChanged(_scheduleBinder, EventArgs.Empty);
            }

            if (_predIndexBinder.IsBound)
            {
                BoundData_ValueChanged(_predIndexBinder, EventArgs.Empty);
            }

            if (_wbsIdBinder.IsBound)
            {
                BoundData_ValueChanged(_wbsIdBinder, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The child collection is a DataBoundActivitiesCollection; the constructor and the
        /// IndentLevel setter rely on this when they cast ChildActivities.
        /// </summary>
        protected override ActivitiesCollection CreateChildActivitiesCollection()
        {
            return new DataBoundActivitiesCollection(this, Model);
        }

        /// <summary>
        /// While true, BoundData_ValueChanged returns at once. OnPropertyChanged raises it while
        /// writing into the binders, so the resulting ValueChanged from the data is dropped.
        /// </summary>
        protected bool IgnoreBDUpdates { get; set; }

        /// <summary>
        /// Routes a binder's change to the matching activity property by comparing the sender with
        /// each binder field. IgnoreSelfUpdates is held true during the assignment so that
        /// OnPropertyChanged does not write the value back, and the finally block clears it again
        /// even if a setter throws. A sender that matches no binder changes nothing.
        /// </summary>
        private void BoundData_ValueChanged(object sender, EventArgs e)
        {
            if (IgnoreBDUpdates)
            {
                return;
            }

            try
            {
                IgnoreSelfUpdates = true;

                if (sender == _idBinder)
                {
                    ID = _idBinder.Value;
                }
                else if (sender == _sortOrderBinder)
                {
                    SortOrder = _sortOrderBinder.Value;
                }
                else if (sender == _nameBinder)
                {
                    ActivityName = _nameBinder.Value;
                }
                else if (sender == _startTimeBinder)
                {
                    // DateTime.MinValue in the data means no start date, so GetDefaultStartTime
                    // supplies one; for example, when scheduling from the start date, this is the
                    // project start date.
                    if (_startTimeBinder.Value == DateTime.MinValue)
                    {
                        StartTime = GetDefaultStartTime();
                    }
                    else
                    {
                        StartTime = _startTimeBinder.Value;

                        // Without a preferred-start binding, the preferred start follows every
                        // explicit start time from the data.
                        if (!_prefStartTimeBinder.IsBound) // not bound
                        {
                            PreferredStartTime = StartTime;
                        }
                    }
                }
                else if (sender == _prefStartTimeBinder )
                {
                    // The same MinValue rule applies to the preferred start time.
                    if (_prefStartTimeBinder.Value == DateTime.MinValue)
                    {
                        PreferredStartTime = GetDefaultStartTime();
                    }
                    else
                    {
                        PreferredStartTime = _prefStartTimeBinder.Value;
                    }
                }
                else if (sender == _indentBinder)
                {
                    IndentLevel = _indentBinder.Value;
                }
                else if (sender == _progressPercentBinder)
                {
                    ProgressPercent = _progressPercentBinder.Value;
                }
                else if (sender == _scheduleBinder)
                {
                    Schedule = _scheduleBinder.Value;
                }
                else if (sender == _effortBinder)
                {
                    Effort = _effortBinder.Value;
                }
                else if (sender == _endTimeBinder)
                {
                    EndTime = _endTimeBinder.Value;
                }
                else if (sender == _descBinder)
                {
                    Description = _descBinder.Value;
                }
                else if (sender == _predIndexBinder)
                {
                    PredecessorIndexString = _predIndexBinder.Value;
                }
                else if (sender == _assignedResourcesBinder)
                {
                    // Resource text from the data is parsed into assignments through
                    // Assignments.AsText.
                    UpdateResourcesCollection(_assignedResourcesBinder.Value);
                }
                else if (sender == _wbsIdBinder)
                {
                    ProcessWBSIDInData(_wbsIdBinder.Value);
                }
                else if (sender == _isReadOnlyBinder)
                {
                    IsReadOnly = _isReadOnlyBinder.Value;
                }
                else if (sender == _isStartTimeBlockedForCorrectionBinder)
                {
                    IsStartTimeBlockedForCorrection = _isStartTimeBlockedForCorrectionBinder.Value;
                }
                else if (sender == _isEndTimeBlockedForCorrectionBinder)
                {
                    IsEndTimeBlockedForCorrection = _isEndTimeBlockedForCorrectionBinder.Value;
                }
                else if (sender == _durationBinder)
                {
                    Duration = _durationBinder.Value;
                }
            }
            finally
            {
                IgnoreSelfUpdates = false;
            }
        }

        /// <summary>
        /// Copies the bound duration into Duration without raising IgnoreSelfUpdates.
        /// </summary>
        internal void UpdateDuration()
        {
            Duration = _durationBinder.Value;
        }

        /// <summary>
        /// A value that starts with '*' and has at least one more character marks a manual WBS ID.
        /// For example, "*1.2" sets WBSID to "1.2" and IsAutoWBSID to false. Null, empty, "*" alone
        /// or "1.2" leave WBSID unchanged and set IsAutoWBSID to true.
        /// </summary>
        private void ProcessWBSIDInData(string wbsInData)
        {
            bool isAuto = true;
            if (!string.IsNullOrEmpty(wbsInData) && wbsInData[0] == '*' && wbsInData.Length > 1)
            {
                WBSID = wbsInData.Substring(1);
                isAuto = false;
            }

            IsAutoWBSID = isAuto;
        }

        /// <summary>
        /// A change raises IndentLevel notification, which OnPropertyChanged writes to the data,
        /// and sets the child collection's level to one deeper; for example, level 2 gives children
        /// level 3. Setting the same value does nothing.
        /// </summary>
        protected internal int IndentLevel
        {
            get 
            {
                return _indentLevel;
            }

            set
            {
                if (_indentLevel != value)
                {
                    _indentLevel = value;
                    OnPropertyChanged( "IndentLevel" );

                    ((DataBoundActivitiesCollection)this.ChildActivities).IndentLevel = (value + 1);
                }
            }
        }

        /// <summary>
        /// Writes the text form of the current assignments back into the data.
        /// </summary>
        private void UpdateResourcesString()
        {
            _assignedResourcesBinder.Value = Assignments.AsText;
        }

        private void UpdateResourcesCollection(string resources)
        {
            Assignments.AsText = resources;
        }

        /// <summary>
        /// While true, OnPropertyChanged writes nothing to the binders, and OnTimesChanged may skip
        /// the base recalculation.
        /// </summary>
        public bool IgnoreSelfUpdates { get; protected set; }

        /// <summary>
        /// Writes activity changes back into the data unless the change itself came from the data.
        /// The switch runs before base.OnPropertyChanged. EndTime is written only after the base
        /// call has run. Names not listed here, such as Schedule, IsReadOnly, Duration or
        /// IsOverlapping, are not written back.
        /// </summary>
        protected override void OnPropertyChanged(string name, object oldValue)
        {
            if (!this.IgnoreSelfUpdates)
            {
                try
                {
                    this.IgnoreBDUpdates = true;

                    switch (name)
                    {
                        case "ActivityName":
                            {
                                _nameBinder.Value = ActivityName;
                                break;
                            }
                        case "IndentLevel":
                            {
                                _indentBinder.Value = IndentLevel;
                                break;
                            }
                        case "StartTime":
                            {
                                _startTimeBinder.Value = StartTime;
                                break;
                            }
                        case "PreferredStartTime":
                            {
                                _prefStartTimeBinder.Value = PreferredStartTime;
                                break;
                            }
                        case "Effort":
                            {
                                _effortBinder.Value = Effort;
                                break;
                            }
                        case "ProgressPercent":
                            {
                                _progressPercentBinder.Value = ProgressPercent;
                                break;
                            }
                        case "Description":
                            {
                                _descBinder.Value = Description;
                                break;
                            }
                        case "ID":
                            {
                                _idBinder.Value = ID;
                                break;
                            }
                        case "SortOrder":
                            {
                                _sortOrderBinder.Value = SortOrder;
                                break;
                            }
                        case "PredecessorIndexString":
                            {
                                _predIndexBinder.Value = PredecessorIndexString;
                                break;
                            }
                        case "Assignments":
                            {
                                UpdateResourcesString();
                                break;
                            }
                        // All three WBS-related changes store the same combined text through
                        // PersistWBSInData.
                        case "DefaultWBSID":
                        case "WBSID":
                        case "IsAutoWBSID":
                            {
                                PersistWBSInData();
                                break;
                            }
                    }
                }
                finally
                {
                    this.IgnoreBDUpdates = false;
                }   
            }

            base.OnPropertyChanged(name, oldValue);

            if (!this.IgnoreSelfUpdates)
            {
                try
                {
                    this.IgnoreBDUpdates = true;
                    if (name == "EndTime")
                    {
                        _endTimeBinder.Value = EndTime;
                    }
                }
                finally
                {
                    this.IgnoreBDUpdates = false;
                }
            }
        }

        /// <summary>
        /// When the end time is being loaded from bound data, or end-time correction is blocked,
        /// only the milestone flag is refreshed and the base time handling is skipped.
        /// </summary>
        protected override void OnTimesChanged()
        {
            if ((IgnoreSelfUpdates && _endTimeBinder.IsBound) || IsEndTimeBlockedForCorrection)
            {
                UpdateIsMileStone();
            }
            else
            {
                base.OnTimesChanged();
            }
        }

        /// <summary>
        /// Reverses ProcessWBSIDInData. For example, a manual WBSID of "3.1" is stored as "*3.1",
        /// while an automatic one is stored as plain "3.1".
        /// </summary>
        private void PersistWBSInData()
        {
            string newWbs = WBSID;

            if (!IsAutoWBSID)
            {
                newWbs = "*" + newWbs;
            }

            _wbsIdBinder.Value = newWbs;
        }

        /// <summary>
        /// The child reuses this activity's original bindings; a binding that is not a Binding
        /// instance is passed as null. ID and WBS are loaded before the child is added to
        /// ChildActivities, and the rest of the data is loaded after it.
        /// </summary>
        public override IActivity CreateNewChildActivity(object boundObject)
        {
            DataBoundActivity act = new DataBoundActivity( Model, 
                boundObject, 
                _idBinder.OriginalBinding as Binding, 
                _sortOrderBinder.OriginalBinding as Binding, 
                _nameBinder.OriginalBinding as Binding, 
                _indentBinder.OriginalBinding as Binding, 
                _startTimeBinder.OriginalBinding as Binding, 
                _prefStartTimeBinder.OriginalBinding as Binding, 
                _effortBinder.OriginalBinding as Binding, 
                _endTimeBinder.OriginalBinding as Binding, 
                _predIndexBinder.OriginalBinding as Binding, 
                _progressPercentBinder.OriginalBinding as Binding, 
                _scheduleBinder.OriginalBinding as Binding, 
                _descBinder.OriginalBinding as Binding, 
                _assignedResourcesBinder.OriginalBinding as Binding, 
                _wbsIdBinder.OriginalBinding as Binding, 
                _isReadOnlyBinder.OriginalBinding as Binding, 
                _isStartTimeBlockedForCorrectionBinder.OriginalBinding as Binding,
                _isEndTimeBlockedForCorrectionBinder.OriginalBinding as Binding,
                _durationBinder.OriginalBinding as Binding );

            act.TransferIDFromBoundToSelf();

            act.TransferWBSFromBoundToSelf();

            ChildActivities.Add(act);

            act.TransferDataFromBoundToSelf();

            return act;
        }

        /// <summary>
        /// Raises a change notification only when the value actually changes; the value is not
        /// written to the bound data.
        /// </summary>
        public bool IsOverlapping
        {
            get
            {
                return isOverlapping;
            }
            set
            {
                if (isOverlapping != value)
                {
                    isOverlapping = value;
                    OnPropertyChanged("IsOverlapping");
                }
            }
        }
    }

    /// <summary>
    /// Event data for turning resource text into assignments. Assignments starts as an empty list
    /// created by the constructor; handlers can fill it but cannot replace it.
    /// </summary>
    public class ConvertResourceListFromResourceStringEventArgs : EventArgs
    {
        public string ResourceText { get; set; }

        public IList<ResourceAssignment> Assignments { get; private set; }

        public bool ConvertBack { get; set; }

        public ConvertResourceListFromResourceStringEventArgs( string resourceText, bool convertback)
        {
            Assignments = new List<ResourceAssignment>();
            ResourceText = resourceText;
            ConvertBack = convertback;
        }
    }
}
