namespace Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels
{
    public class WorkPropertiesViewModel : BaseViewModel
    {
    }
}
