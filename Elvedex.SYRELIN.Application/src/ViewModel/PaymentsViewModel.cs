/*
 * Holds the editable list of payments, the selected row and the add and delete commands. These are
 * gated by the finance permission the current user has when the view model is built. The owner
 * supplies UpdatePaidCost, which is called whenever the collection is replaced or a payment is
 * added or removed, so the owner can react to the change.
 */
using System;
using System.Collections.ObjectModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class PaymentsViewModel: BaseViewModel
    {
        private Payment _selectedPayment;
        private ObservableCollection<Payment> _payments;
        private readonly FinancePermission _financePermission;
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private RelayCommand _addPaymentCommand;
        private RelayCommand _deletePaymentCommand;
        public PaymentsViewModel()
        {
            _financePermission = ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>();
        }

        /// <summary>
        /// Optional callback; every call is null-conditional, so leaving it unset only skips the
        /// notification.
        /// </summary>
        public Action UpdatePaidCost { get; set; }

        public ObservableCollection<Payment> Payments
        {
            get => _payments;
            set
            {
                _payments = value;
                UpdatePaidCost?.Invoke();
                OnPropertyChanged(nameof(Payments));
            }
        }

        public Payment SelectedPayment
        {
            get => _selectedPayment;
            set
            {
                _selectedPayment = value;
                OnPropertyChanged(nameof(SelectedPayment));
            }
        }

        public bool CanReadFinance => _financePermission.CanReadFinances;

        public bool CanEditFinance => _financePermission.CanEditFinances;

        public bool CanAddPayment => _financePermission.CanEditFinances;

        /// <summary>
        /// Delete needs both a selected payment and edit rights.
        /// </summary>
        public bool CanDeletePayment => SelectedPayment != null && _financePermission.CanEditFinances;

        public void OnAddPayment()
        {
            // Each new payment gets its own Guid and is dated today with amount 0.
            var newPayment = new Payment
            {
                Guid = Guid.NewGuid(),
                ReceivingDate = DateTime.Today,
                Amount = 0,
                Comment = string.Empty
            };
            // Payments must be set before adding.
            Payments.Add(newPayment);
            UpdatePaidCost?.Invoke();
        }

        public void OnDeletePayment()
        {
            if (SelectedPayment != null)
            {
                Payments.Remove(SelectedPayment);
                UpdatePaidCost?.Invoke();
            }
        }

        /// <summary>
        /// Commands are built on first access and reused after that; their can-execute checks read
        /// the permission-based properties each time.
        /// </summary>
        public RelayCommand AddPaymentCommand => _addPaymentCommand
                    ?? (_addPaymentCommand = _commandsFactory.CreateRelayCommand(OnAddPayment, () => CanAddPayment));

        public RelayCommand DeletePaymentCommand => _deletePaymentCommand
                                                    ?? (_deletePaymentCommand = _commandsFactory.CreateRelayCommand(
                                                        OnDeletePayment,
                                                        () => CanDeletePayment));
    }
}
