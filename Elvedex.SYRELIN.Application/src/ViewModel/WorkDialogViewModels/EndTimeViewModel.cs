/*
 * Holds a point in time together with an effort value.
 */
using System;

namespace Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels
{
    public class EndTimeViewModel
    {
        public EndTimeViewModel() { }
        public DateTime Time { get; set; }
        public double Effort { get; set; }
    }
}
