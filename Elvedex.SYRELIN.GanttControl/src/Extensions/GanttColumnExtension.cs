/*
 * Forwards access to the column type and Guid to the attached properties in
 * ColumnDefinitionBehavior. It offers static setters and getters for any DependencyObject and
 * extension getters on ColumnDefinitionBase, so callers can write column.GetColumnGuid().
 */
using Elvedex.SYRELIN.GanttControl.Behaviors;
using Elvedex.SYRELIN.GanttControl.Tools;
using System;
using System.Windows;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.GanttControl.Extensions
{
	public static class GanttColumnExtension
	{
		public static void SetPlanColumnType(DependencyObject element, PlanColumnType value)
		{
			ColumnDefinitionBehavior.SetPlanColumnType(element, value);
		}

		public static PlanColumnType GetPlanColumnType(DependencyObject element)
		{
			return ColumnDefinitionBehavior.GetPlanColumnType(element);
		}

		public static void SetColumnGuid(DependencyObject element, Guid value)
		{
			ColumnDefinitionBehavior.SetColumnGuid(element, value);
		}


		public static Guid GetColumnGuid(this ColumnDefinitionBase column)
		{
			return ColumnDefinitionBehavior.GetColumnGuid(column);
		}

		/// <summary>
		/// Extension form for columns; the overload above takes any DependencyObject and is not an
		/// extension method.
		/// </summary>
		public static PlanColumnType GetPlanColumnType(this ColumnDefinitionBase column)
		{
			return ColumnDefinitionBehavior.GetPlanColumnType(column);
		}
	}
}
