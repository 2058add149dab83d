/*
 * Header popup for an activity list that lets the user choose a task filter, a grouping, or a set
 * of checked resource names, and exposes each choice as a property for the owner to read. The
 * constructor that is called picks one of three modes: resource names, plan activity names, or
 * dashboard activity names with an added grouping menu. Each menu handler stores its value, sets
 * IsFilterClicked or IsGroupClicked, and closes the popup. In resource mode the user edits a copy
 * of the caller's CheckedResources. The original gets that copy's state when the popup closes, and
 * then CheckedResourcesChanged is invoked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.WpfTools;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Controls.Controls
{
    public partial class ActivitysHeaderPopup
    {
        /// <summary>
        /// Backing value for FilterText; InitFields turns a null argument into string.Empty, so it
        /// starts out non-null.
        /// </summary>
        private string _filterText;
        /// <summary>
        /// Guards the FilterText setter; the FilterTextChanged callback runs while this lock is
        /// held, so it must not wait on another thread that sets FilterText.
        /// </summary>
        private readonly object _lockFilterText = new object();
        /// <summary>
        /// Assigned only by the typed constructors; a popup built through the filterText-only
        /// constructor keeps the enum's default value.
        /// </summary>
        private readonly ActivitysHeaderPopupType _popupType;
        /// <summary>
        /// Working selection that handlers and bindings edit; in resource mode it is a copy of the
        /// caller's object.
        /// </summary>
        private CheckedResources _checkedResources;
        /// <summary>
        /// The caller's original CheckedResources; it is non-null only in resource mode and takes
        /// the working copy's state on close.
        /// </summary>
        private CheckedResources _backupCheckedResources;

        #region ctor

        public ActivitysHeaderPopup(string filterText = null)
        {
            // Created before anything else so CheckedResources is non-null even outside resource
            // mode.
            _checkedResources = new CheckedResources();

            InitFields(filterText);

            InitializeComponent();

            // A negative offset moves the popup left by its own Width, taken from the XAML.
            HorizontalOffset = -this.Width;

            // Set last, so bindings to FilterText and CheckedResources resolve against this
            // instance once the fields and controls exist.
            DataContext = this;
            
        }

        public ActivitysHeaderPopup(CheckedResources resources)
            : this()
        {           
            _popupType = ActivitysHeaderPopupType.PlanActivityResource;
            _backupCheckedResources = resources;
            // Edits go to a copy, so the caller's object changes only when the popup closes.
            _checkedResources = resources.Copy();
            // Resource mode hides the task filter menu and search panel and shows the name list.
            HideFilters();
            ShowNameFilters();
        }

        public ActivitysHeaderPopup(ActivityFilterType taskFilter, string filterText)
            : this(filterText)
        {
            _popupType = ActivitysHeaderPopupType.PlanActivityName;
            InitFilterParams(taskFilter);
        }

        public ActivitysHeaderPopup(PlanGroupType groupType, ActivityFilterType taskFilter, string filterText)
            : this(filterText)
        {
            // Dashboard mode sets up the task filters plus the grouping menu, and hides the
            // Summary filter item.
            _popupType = ActivitysHeaderPopupType.DashBoardActivityName;
            InitFilterParams(taskFilter);
            InitGroupParams(groupType);

            ShowGroupElements();
        }

        #endregion

        #region methods

        private void ShowGroupElements()
        {
            GroupSeparator.Visibility = Visibility.Visible;
            NoGroupItem.Visibility = Visibility.Visible;
            GroupItem.Visibility = Visibility.Visible;

            SummaryTasks.Visibility = Visibility.Collapsed;

            // In this mode the Project group item is relabelled with the localized plan header.
            PlanGroup.Header = Ru.SYRELIN.Localization.Properties.Resources.PlanHeader;
        }

        private void InitFields(string filterText = null)
        {
            _filterText = string.Empty;
            if (filterText != null)
            {
                _filterText = filterText;
            }
        }

        private void InitGroupParams(PlanGroupType groupType)
        {
            // Reset so the owner can tell this preset from a choice the user makes later.
            IsGroupClicked = false;

            // None, or any value without a case, leaves every group item unchecked.
            switch (groupType)
            {
                case PlanGroupType.Initiator:
                    InitiatorGroup.IsChecked = true;
                    break;

                case PlanGroupType.Resource:
                    ResourceGroup.IsChecked = true;
                    break;

                case PlanGroupType.Start:
                    StartDateGroup.IsChecked = true;
                    break;

                case PlanGroupType.End:
                    EndDateGroup.IsChecked = true;
                    break;

                case PlanGroupType.State:
                    StateGroup.IsChecked = true;
                    break;

                case PlanGroupType.Project:
                    PlanGroup.IsChecked = true;
                    break;

                case PlanGroupType.PlanResponsible:
                    ResponsibleGroup.IsChecked = true;
                    break;
            }

            // Hidden still keeps the indicator's layout space, which Collapsed would not.
            GroupChecked.Visibility = groupType == PlanGroupType.None ? 
                                                        Visibility.Hidden : Visibility.Visible;
        }

        private void HideFilters()
        {
            FiltersMenuItem.Visibility = Visibility.Collapsed;
            SearchNamePanel.Visibility = Visibility.Collapsed;
        }

        private void ShowNameFilters()
        {
            NameFilter.Visibility = Visibility.Visible;
        }


        private void InitFilterParams(ActivityFilterType taskFilter)
        {
            IsFilterClicked = false;

            // None, or any value without a case, leaves every filter item unchecked.
            switch (taskFilter)
            {
                case ActivityFilterType.Active:
                    ActiveTasks.IsChecked = true;
                    break;

                case ActivityFilterType.Milestone:
                    MilestoneTasks.IsChecked = true;
                    break;

                case ActivityFilterType.Completed:
                    CompletedTasks.IsChecked = true;
                    break;

                case ActivityFilterType.Incompleted:
                    IncompletedTasks.IsChecked = true;
                    break;

                case ActivityFilterType.Summary:
                    SummaryTasks.IsChecked = true;
                    break;
            }

            Filter = taskFilter;

            // Any filter other than None switches the menu icon to its active form.
            FiltersMenuIcon.IconName = taskFilter == ActivityFilterType.None ? "Filter" : "FilterActive";
            DeleteFiltersIcon.IconName = "FilterDelete";
        }
        #endregion

        #region properties

        /// <summary>
        /// Outsiders can assign these callbacks but cannot read them back.
        /// </summary>
        public Action<ActivitysHeaderPopup> FilterTextChanged { private get; set; }
        public Action<ActivitysHeaderPopup> CheckedResourcesChanged { private get; set; }

        public string FilterText
        {
            get {  return _filterText; }
            set
            {
                lock (_lockFilterText)
                {
                    _filterText = value;
                    // Typing counts as a filter choice, just like picking a menu item.
                    IsFilterClicked = true;
                    FilterTextChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Let the owner tell whether the user picked something while the popup was open, rather
        /// than just closing it.
        /// </summary>
        public bool IsFilterClicked { get; set; }

        public bool IsGroupClicked { get; set; }

        public ActivityFilterType Filter { get; set; }

        public PlanGroupType Group { get; set; }

        public ActivitysHeaderPopupType PopupType
        {
            get { return _popupType; }
        }

        public CheckedResources CheckedResources
        {
            get { return _checkedResources; }
            set { _checkedResources = value; }
        }

        #endregion

        #region event handlers

        private void NoneTasksFilter(object sender, RoutedEventArgs e)
        {
            IsFilterClicked = true;

            // In resource mode, clearing means re-checking all names and emptying the resource
            // search text. Otherwise the FilterText assignment also invokes FilterTextChanged
            // before Filter is reset.
            if (PopupType == ActivitysHeaderPopupType.PlanActivityResource)
            {
                CheckedResources.IsAllChecked = true;
                CheckedResources.FilterText = string.Empty;
            }
            else
            {
                FilterText = string.Empty;
                Filter = ActivityFilterType.None;
            }
            IsOpen = false;
        }        

        private void ActiveTasksFilter(object sender, RoutedEventArgs e)
        {
            IsFilterClicked = true;
            Filter = ActivityFilterType.Active;
            IsOpen = false;
        }

        private void MilestoneTasksFilter(object sender, RoutedEventArgs e)
        {
            IsFilterClicked = true;
            Filter = ActivityFilterType.Milestone;
            IsOpen = false;
        }

        private void CompletedTasksFilter(object sender, RoutedEventArgs e)
        {
            IsFilterClicked = true;
            Filter = ActivityFilterType.Completed;
            IsOpen = false;
        }

        private void IncompletedTasksFilter(object sender, RoutedEventArgs e)
        {
            IsFilterClicked = true;
            Filter = ActivityFilterType.Incompleted;
            IsOpen = false;
        }

        private void SummaryTasksFilter(object sender, RoutedEventArgs e)
        {
            IsFilterClicked = true;
            Filter = ActivityFilterType.Summary;
            IsOpen = false;
        }

        private void NoGroup(object sender, RoutedEventArgs routedEventArgs)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.None;
            IsOpen = false;
        }

        private void InitiatorGroupClick(object sender, RoutedEventArgs e)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.Initiator;
            IsOpen = false;
        }

        private void ResourceGroupClick(object sender, RoutedEventArgs e)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.Resource;
            IsOpen = false;
        }

        private void StartDateGroupClick(object sender, RoutedEventArgs e)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.Start;
            IsOpen = false;
        }

        private void EndDateGroupClick(object sender, RoutedEventArgs e)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.End;
            IsOpen = false;
        }
        private void StateGroupClick(object sender, RoutedEventArgs e)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.State;
            IsOpen = false;
        }

        private void PlanGroupClick(object sender, RoutedEventArgs e)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.Project;
            IsOpen = false;
        }

        private void ResponsibleGroupClick(object sender, RoutedEventArgs e)
        {
            IsGroupClicked = true;
            Group = PlanGroupType.PlanResponsible;
            IsOpen = false;
        }

        private void AllNamesCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // Works on the working copy; the caller's object is updated only when the popup
            // closes.
            CheckedResources.IsFilterTextChanged();
            CheckedResources.IsAllCheckedChanged();
        }

        #endregion

        private void NamesList_OnPreviewSelected(object sender, RadRoutedEventArgs e)
        {
            // Marks every preview selection on the name list as handled, so later handlers of this
            // routed event skip it.
            e.Handled = true;
        }

        private void ActivitysHeaderPopup_OnClosed(object sender, EventArgs e)
        {
            // Copies the working selection into the caller's object before notifying, so the
            // callback sees the final state; outside resource mode only the callback runs.
            _backupCheckedResources?.SetState(_checkedResources);
            CheckedResourcesChanged?.Invoke(this);
        }
    }
}
