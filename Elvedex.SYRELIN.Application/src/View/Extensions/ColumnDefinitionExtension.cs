/*
 * Each method only hands its value to the setter of the same name on ColumnDefinitionBehavior, so
 * callers can tag a column definition in extension-method style; nothing here reads the values
 * back.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Behaviors;
using Elvedex.SYRELIN.GanttControl.Tools;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
    /// <summary>
    /// Запись сведений о колонке гантта плана (видимость, тип, идентификатор) через присоединённые
    /// свойства ColumnDefinitionBehavior.
    /// </summary>
    public static class ColumnDefinitionExtension
    {
        /// <summary>
        /// The column and value are passed on as given, with no check of their own.
        /// </summary>
        public static void SetVisibility(this ColumnDefinitionBase column, bool value)
        {
            ColumnDefinitionBehavior.SetVisibility(column, value);
        }

        public static void SetPlanColumnType(this ColumnDefinitionBase column, PlanColumnType value)
        {
            ColumnDefinitionBehavior.SetPlanColumnType(column, value);
        }

        public static void SetColumnGuid(this ColumnDefinitionBase column, Guid value)
        {
            ColumnDefinitionBehavior.SetColumnGuid(column, value);
        }
    }
}
