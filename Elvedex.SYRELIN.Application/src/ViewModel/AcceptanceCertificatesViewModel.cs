/*
 * Holds the editable list of acceptance certificates, the selected row, the amount total and the
 * add and delete commands. These are gated by the current user's finance permission, read once at
 * construction. Whenever the collection is replaced or a row is added, each row gets the same
 * collection as its AllCertificates, so its number check can see the other rows. Adding and
 * deleting raise notifications for the collection and TotalAmount. Nothing here listens to a row's
 * own Amount change, so UpdateTotalAmount is the way to refresh the total after an amount is
 * edited in place.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class AcceptanceCertificatesViewModel : BaseViewModel
    {
        private AcceptanceCertificateViewModel _selectedCertificate;
        private ObservableCollection<AcceptanceCertificateViewModel> _acceptanceCertificates;
        private readonly FinancePermission _financePermission;
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private RelayCommand _addCertificateCommand;
        private RelayCommand _deleteCertificateCommand;
        public AcceptanceCertificatesViewModel()
        {
            // Read once, so every Can* property uses this snapshot and a later permission change
            // is not seen by this instance.
            _financePermission = ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>();
        }

        public AcceptanceCertificateViewModel SelectedCertificate
        {
            get => _selectedCertificate;
            set
            {
                _selectedCertificate = value;
                OnPropertyChanged(nameof(SelectedCertificate));
            }
        }

        public ObservableCollection<AcceptanceCertificateViewModel> AcceptanceCertificates
        {
            get => _acceptanceCertificates;
            set
            {
                _acceptanceCertificates = value;
                if (_acceptanceCertificates != null)
                {
                    // Links every row to the new collection; rows added later get the link in
                    // OnAddCertificate.
                    foreach (AcceptanceCertificateViewModel cert in _acceptanceCertificates)
                    {
                        cert.AllCertificates = _acceptanceCertificates;
                    }
                }
                OnPropertyChanged(nameof(AcceptanceCertificates));
            }
        }

        public double TotalAmount
        {
            get
            {
                // An unset or empty list totals 0 instead of summing over null.
                if (AcceptanceCertificates == null || AcceptanceCertificates.Count == 0)
                {
                    return 0;
                }
                return AcceptanceCertificates.Sum(cert => cert.Amount);
            }
        }

        public bool CanReadFinance => _financePermission.CanReadFinances;

        public bool CanEditFinance => _financePermission.CanEditFinances;

        public bool CanAddCertificate => _financePermission.CanEditFinances;

        public bool CanDeleteCertificate => SelectedCertificate != null && _financePermission.CanEditFinances;

        public void OnAddCertificate()
        {
            var newCertificate = new AcceptanceCertificateViewModel(new AcceptanceCertificate()
            {
                Date = System.DateTime.Today,
                Number = string.Empty,
                Amount = 0,
                Comment = string.Empty
            }
            );
            // AcceptanceCertificates must be set before adding. The new row starts with an empty
            // number, so it fails validation until a number is typed.
            AcceptanceCertificates.Add(newCertificate);
            newCertificate.AllCertificates = AcceptanceCertificates;
            OnPropertyChanged(nameof(AcceptanceCertificates));
            OnPropertyChanged(nameof(TotalAmount));
        }

        public void OnDeleteCertificate()
        {
            if (SelectedCertificate != null)
            {
                AcceptanceCertificates.Remove(SelectedCertificate);
                OnPropertyChanged(nameof(AcceptanceCertificates));
                OnPropertyChanged(nameof(TotalAmount));
            }
        }
        
        public void UpdateTotalAmount()
        {
            OnPropertyChanged(nameof(TotalAmount));
        }

        /// <summary>
        /// Built on first access and reused after that; its can-execute check re-reads
        /// CanAddCertificate every time it is asked.
        /// </summary>
        public RelayCommand AddCertificateCommand => _addCertificateCommand 
            ?? (_addCertificateCommand = _commandsFactory.CreateRelayCommand(OnAddCertificate, () => CanAddCertificate));

        public RelayCommand DeleteCertificateCommand => _deleteCertificateCommand ?? (_deleteCertificateCommand
                                                            = _commandsFactory.CreateRelayCommand(
                                                                OnDeleteCertificate,
                                                                () => CanDeleteCertificate));
    }
}
