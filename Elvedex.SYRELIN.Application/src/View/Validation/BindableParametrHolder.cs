using System.Windows;

namespace Elvedex.SYRELIN.Application.View.Validation
{
    /// <summary>
    /// Хранит привязываемое значение для правила проверки: правило не входит в дерево элементов,
    /// поэтому значение (например, текущее имя календаря) передаётся через этот объект.
    /// </summary>
    public class BindableParametrHolder : Freezable
    {
        public static readonly DependencyProperty ParametrProperty =
            DependencyProperty.Register(nameof(Parametr), typeof(object), typeof(BindableParametrHolder), new PropertyMetadata(null));

        /// <summary>
        /// Возвращает или задаёт значение редактируемого свойства
        /// </summary>
        public object Parametr
        {
            get { return GetValue(ParametrProperty); }
            set { SetValue(ParametrProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BindableParametrHolder();
        }
    }
}
