namespace Elvedex.SYRELIN.Application.ViewModel.UndoRedo
{
    /// <summary>
    /// Работа подплана, удалённая вместе с ним; хранится в состоянии отмены подплана.
    /// </summary>
    public class DeletedWorkContainer
    {
    }
}
