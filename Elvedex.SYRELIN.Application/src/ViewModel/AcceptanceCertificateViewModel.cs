/*
 * Wraps one acceptance certificate model for editing. Each setter writes straight into the wrapped
 * model and raises a change notification. The indexer gives per-column validation through
 * IDataErrorInfo. The number check depends on AllCertificates, the collection shared by all rows
 * and set by the owning list, so a number already used by another row is reported as a duplicate.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class AcceptanceCertificateViewModel : BaseViewModel, IDataErrorInfo
    {
        private readonly AcceptanceCertificate _model;

        public AcceptanceCertificateViewModel(AcceptanceCertificate certificate)
        {
            _model = certificate;
        }

        public AcceptanceCertificate Model => _model;

        public ObservableCollection<AcceptanceCertificateViewModel> AllCertificates { get; set; }

        public System.DateTime Date
        {
            get => _model.Date;
            set
            {
                _model.Date = value;
                OnPropertyChanged(nameof(Date));
            }
        }

        public string Number
        {
            get => _model.Number;
            set
            {
                _model.Number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        public double Amount
        {
            get => _model.Amount;
            set
            {
                // Negative amounts are stored as 0; for example, setting -5 leaves Amount at 0.
                _model.Amount = value < 0 ? 0 : value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        public string Comment
        {
            get => _model.Comment;
            set
            {
                _model.Comment = value;
                OnPropertyChanged(nameof(Comment));
            }
        }

        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Number))
                {
                    if (string.IsNullOrEmpty(Number))
                    {
                        return Resources.FieldEmptyError;
                    }

                    // This row is itself in AllCertificates, so a count of 1 is just this row and
                    // a count above 1 means another row has the same number. Until the shared
                    // collection is set, only the empty check runs.
                    if (AllCertificates != null 
                        && AllCertificates.Count(cert => cert.Number.Equals(Number)) > 1)
                    {
                        return Resources.AcceptanceCertificateNumberError;
                    }
                }
                return string.Empty;
            }
        }

        public string Error { get; }
    }
}
