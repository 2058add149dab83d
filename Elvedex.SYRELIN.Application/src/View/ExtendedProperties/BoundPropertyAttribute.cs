using System;
using Elvedex.SYRELIN.Application.View.GanttExtensionTools;

namespace Elvedex.SYRELIN.Application.View.ExtendedProperties
{
    /// <summary>
    /// Описывает колонку, к которой привязано свойство работы: имя, колонка диаграммы, заголовки,
    /// выравнивание и признаки показа и редактирования.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BoundPropertyAttribute : Attribute
    {
        public BoundPropertyAttribute(string name)
        {
            Name = name;
            ShowInColumnChooser = true;
        }

        public string Name { get; }

        public string Column { get; set; }

        public string Title { get; set; }

        public string Title_RU { get; set; }

        public string ToolTip { get; set; }

        public string PublicName { get; set; }

        public bool ShowInColumnChooser { get; set; }

        public bool OnlyForGantt { get; set; }

        public bool OnlyForDb { get; set; }

        public string Align { get; set; }

        public string HeaderAlign { get; set; }

        public string MinimumWidth { get; set; }

        public bool IsNumeric { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Имя метода, решающего, доступна ли колонка только для чтения.
        /// </summary>
        public string ReadOnlyFunc { get; set; }

        /// <summary>
        /// Имя свойства, решающего, доступна ли колонка только для чтения.
        /// </summary>
        public string ReadOnlyPropertyName { get; set; }

        public ActivityProperty ActivityProperty { get; set; }
    }
}
