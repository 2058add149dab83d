using Elvedex.SYRELIN.Application.Navigation;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Страница РПМ.
    /// </summary>
    public interface ISyrelinPage
    {
        /// <summary>
        /// Получить ViewModel.
        /// </summary>
        /// <returns>ViewModel.</returns>
        NavigationTargetViewModel GetViewModel();
    } 
}
