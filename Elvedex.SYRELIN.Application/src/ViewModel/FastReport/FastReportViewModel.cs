/*
 * Binds report options to the UI and writes each setter through to the model. It keeps two rules:
 * the start date is never after the end date, and journals require activities.
 */
using System;

namespace Elvedex.SYRELIN.Application.ViewModel.FastReport {
    public class FastReportViewModel : BaseViewModel {
        private FastReportOptions _model;
        
        public FastReportViewModel(FastReportOptions options = null) {
            // A null argument gets fresh defaults rather than the shared EmptyOptions, so edits
            // made here never touch that instance.
            _model = options ?? new FastReportOptions();
        }

        public DateTime StartDate {
            get => _model.StartDate;
            set {
                _model.StartDate = value;
                // Moving the start past the end drags the end along, so a start of March 1 with an
                // end of February 1 sets the end to March 1. The nested EndDate setter then finds
                // the dates equal and does not call back.
                if (EndDate < StartDate) {
                    EndDate = StartDate;
                }

                OnPropertyChanged(nameof(StartDate));
            }
        }
        
        public DateTime EndDate {
            get => _model.EndDate;
            set {
                _model.EndDate = value;
                // Moving the end before the start pulls the start back to it; the nested StartDate
                // setter finds the dates equal and stops there.
                if (StartDate > EndDate) {
                    StartDate = EndDate;
                }

                OnPropertyChanged(nameof(EndDate));
            }
        }
        
        public bool MustAddActualPlans {
            get => _model.MustAddActualPlans;
            set {
                _model.MustAddActualPlans = value;
                OnPropertyChanged(nameof(MustAddActualPlans));
            }
        }
        
        public bool MustAddArchivedPlans {
            get => _model.MustAddArchivedPlans;
            set {
                _model.MustAddArchivedPlans = value;
                OnPropertyChanged(nameof(MustAddArchivedPlans));
            }
        }
        
        public bool MustAddRemovedPlans {
            get => _model.MustAddRemovedPlans;
            set {
                _model.MustAddRemovedPlans = value;
                OnPropertyChanged(nameof(MustAddRemovedPlans));
            }
        }

        public bool IncludeActivities {
            get => _model.IncludeActivities;
            set {
                _model.IncludeActivities = value;
                // Turning activities off also turns journals off; the nested setter receives false
                // and does not change activities again.
                if (!IncludeActivities) {
                    IncludeJournals = false;
                }
                
                OnPropertyChanged(nameof(IncludeActivities));
            }
        }
        
        public bool IncludeJournals {
            get => _model.IncludeJournals;
            set {
                _model.IncludeJournals = value;
                // Turning journals on also turns activities on; that setter receives true and
                // leaves journals alone, so the two setters never loop.
                if (IncludeJournals) {
                    IncludeActivities = true;
                }

                OnPropertyChanged(nameof(IncludeJournals));
            }
        }
        
        public bool IncludePayments {
            get => _model.IncludePayments;
            set {
                _model.IncludePayments = value;
                OnPropertyChanged(nameof(IncludePayments));
            }
        }
        
        public bool IncludeAcceptanceCertificates {
            get => _model.IncludeAcceptanceCertificates;
            set {
                _model.IncludeAcceptanceCertificates = value;
                OnPropertyChanged(nameof(IncludeAcceptanceCertificates));
            }
        }
    }
}
