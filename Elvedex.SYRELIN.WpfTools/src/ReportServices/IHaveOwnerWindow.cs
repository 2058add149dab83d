using System.Windows;

namespace Elvedex.SYRELIN.WpfTools.ReportServices
{
    /// <summary>
    /// Класс, имеющий владельца
    /// </summary>
    public interface IHaveOwnerWindow
    {
        /// <summary>
        /// Установка окна владельца
        /// </summary>
        void SetOwner(System.IntPtr handle);

        /// <summary>
        /// Установка окна владельца
        /// </summary>
        void SetOwner(Window ownerWindow);
    }
}
