namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Интерфейс для классов, которые обеспечивают окну возможность установки результата проц. ShowDialog().
    /// </summary>
    public interface IDialogResultSetter
    {
        /// <summary>
        /// Метод, устанавливающий свойствo DialogResult окна равным указанному значению.
        /// </summary>
        /// <param name="result">Результат.</param>
        void SetDialogResult(bool result);
    }
}
