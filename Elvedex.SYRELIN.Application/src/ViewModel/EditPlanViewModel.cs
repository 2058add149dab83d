/*
 * Wraps a PlanMainData for the plan properties dialog so that each edit goes straight into that
 * object. Simple properties write through their setters and then raise a change notification.
 * Payments and acceptance certificates sit in observable collections, and their CollectionChanged
 * handlers copy the whole collection back into the data as a new list. PaidCost is derived from
 * the payments and is re-announced both by the payments model's callback and by collection
 * changes. The schedule part is a separate PlanScheduleViewModel, which Dispose disposes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Model of the plan properties dialog. It edits the given PlanMainData in place; payments and
    /// acceptance certificates are edited in their own view models and written back as they
    /// change. The schedule is read back by the caller through PlanScheduleViewModel.GetSchedule.
    /// </summary>
    public class EditPlanViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// The edited object itself, not a copy: setters write into it at once, so whoever holds
        /// the same instance sees changes as soon as they are made.
        /// </summary>
        private readonly PlanMainData _data;

        public EditPlanViewModel(PlanMainData data, ShortPlanViewModel plan, IServiceProvider services, bool isReadOnly)
        {
            _data = data;
            Plan = plan;
            IsReadOnly = isReadOnly;
            // The generic GetService extension returns null when no IProjectService is registered,
            // and the property is then null.
            ProjectService = services.GetService<IProjectService>();

            // The resources that works of the plan use keep their schedules in the plan calendar.
            IEnumerable<Resource> usedResources = plan.TaskItems?.Select(work => work.Resource).Where(resource => resource != null).Distinct()
                                                  ?? Enumerable.Empty<Resource>();
            // usedResources drops works without a resource and lists each resource once through
            // Distinct. With no TaskItems it is an empty sequence rather than null, so
            // PlanScheduleViewModel always gets a sequence.
            PlanScheduleViewModel = new PlanScheduleViewModel(services.GetService<IMessageBoxService>(), data.PlanSchedule, usedResources);

            // The callback lets the payments model request a PaidCost refresh by itself; changes
            // to the collection are handled separately below.
            Payments = new PaymentsViewModel
            {
                UpdatePaidCost = () => OnPropertyChanged(nameof(PaidCost))
            };
            // A missing payments list starts as an empty collection. _data.Payments is left as it
            // is until the first collection change.
            Payments.Payments = new ObservableCollection<Payment>(data.Payments ?? new List<Payment>());
            Payments.Payments.CollectionChanged += (sender, args) =>
            {
                // Any add, remove, replace or move assigns a fresh List to _data.Payments, so the
                // data never holds the observable collection itself. PaidCost is then re-announced
                // because the sum may have changed.
                _data.Payments = Payments.Payments.ToList();
                OnPropertyChanged(nameof(PaidCost));
            };

            // Each stored certificate is wrapped in its own view model; a null list gives an empty
            // collection.
            AcceptanceCertificates = new AcceptanceCertificatesViewModel
            {
                AcceptanceCertificates = new ObservableCollection<AcceptanceCertificateViewModel>(
                    (data.AcceptanceCertificates ?? new List<AcceptanceCertificate>()).Select(certificate => new AcceptanceCertificateViewModel(certificate)))
            };
            // On any change the certificate models are unwrapped in their current order and stored
            // as a new list. Edits made inside a certificate view model are not part of this
            // handler.
            AcceptanceCertificates.AcceptanceCertificates.CollectionChanged += (sender, args) =>
                _data.AcceptanceCertificates = AcceptanceCertificates.AcceptanceCertificates.Select(certificate => certificate.Model).ToList();
        }

        public ShortPlanViewModel Plan { get; }

        public IProjectService ProjectService { get; }

        public bool IsReadOnly { get; }

        /// <summary>
        /// Derived from the plan state only; no setter, so the dialog cannot turn a plan into a
        /// template.
        /// </summary>
        public bool IsTemplate => _data.State == PlanState.Template;

        public PlanScheduleViewModel PlanScheduleViewModel { get; }

        public PaymentsViewModel Payments { get; }

        public AcceptanceCertificatesViewModel AcceptanceCertificates { get; }

        public string Name
        {
            get => _data.Name;
            set
            {
                _data.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public DateTime? BaseStartTime
        {
            get => _data.BaseStartTime;
            set
            {
                _data.BaseStartTime = value;
                OnPropertyChanged(nameof(BaseStartTime));
            }
        }

        public DateTime? BaseEndTime
        {
            get => _data.BaseEndTime;
            set
            {
                _data.BaseEndTime = value;
                OnPropertyChanged(nameof(BaseEndTime));
            }
        }

        public Resource Responsible
        {
            get => _data.Responsible;
            set
            {
                _data.Responsible = value;
                OnPropertyChanged(nameof(Responsible));
            }
        }

        public Resource Iniciator
        {
            get => _data.Iniciator;
            set
            {
                _data.Iniciator = value;
                OnPropertyChanged(nameof(Iniciator));
            }
        }

        /// <summary>
        /// The resources the responsible and the initiator are chosen from.
        /// </summary>
        public IList<Resource> Resources => ResourceCache.AllowedResourcesList;

        public ProjectViewModel Project
        {
            get => _data.Project;
            set
            {
                _data.Project = value;
                OnPropertyChanged(nameof(Project));
            }
        }

        public int Priority
        {
            get => _data.Priority;
            set
            {
                // Any int is accepted and stored as given; no range is enforced here.
                _data.Priority = value;
                OnPropertyChanged(nameof(Priority));
            }
        }

        public double PlannedCost
        {
            get => _data.PlannedCost;
            set
            {
                _data.PlannedCost = value;
                OnPropertyChanged(nameof(PlannedCost));
            }
        }

        public double BaseEffort
        {
            get => _data.BaseEffort;
            set
            {
                _data.BaseEffort = value;
                OnPropertyChanged(nameof(BaseEffort));
            }
        }

        /// <summary>
        /// Recomputed on each read from the current payments; 0 when the collection is null.
        /// Example: payments of 100 and 250.5 give 350.5.
        /// </summary>
        public double PaidCost => Payments.Payments?.Sum(payment => payment.Amount) ?? 0;

        public TaskReportType TaskReportType
        {
            get => _data.TaskReportType;
            set
            {
                _data.TaskReportType = value;
                OnPropertyChanged(nameof(TaskReportType));
            }
        }

        public bool AutocalcRealEffortAndProgress
        {
            get => _data.AutocalcRealEffortAndProgress;
            set
            {
                _data.AutocalcRealEffortAndProgress = value;
                OnPropertyChanged(nameof(AutocalcRealEffortAndProgress));
            }
        }

        public bool IsAutoCalculateSummaryTask
        {
            get => _data.IsAutoCalculateSummaryTask;
            set
            {
                _data.IsAutoCalculateSummaryTask = value;
                OnPropertyChanged(nameof(IsAutoCalculateSummaryTask));
            }
        }

        public TaskType TaskType
        {
            get => _data.TaskType;
            set
            {
                _data.TaskType = value;
                OnPropertyChanged(nameof(TaskType));
            }
        }

        /// <summary>
        /// Read straight from the data with no notification; a change to the data's list is not
        /// announced to the view.
        /// </summary>
        public IEnumerable<PlanInfoViewModel> BasePlans => _data.BasePlans;

        public PlanInfoViewModel SelectedBasePlan
        {
            get => _data.SelectedBasePlan;
            set
            {
                _data.SelectedBasePlan = value;
                OnPropertyChanged(nameof(SelectedBasePlan));
            }
        }

        /// <summary>
        /// Only the schedule model is disposed; the payments and certificates models need nothing
        /// here.
        /// </summary>
        public void Dispose()
        {
            PlanScheduleViewModel.Dispose();
        }
    }
}
