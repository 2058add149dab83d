/*
 * Attached properties for Gantt column definitions: a visibility flag, an identifying Guid and a
 * PlanColumnType. Hiding a column stores its width in the static ColumnWidth map, sets the width
 * to zero and turns resizing off; showing it again restores the stored width and turns resizing
 * back on. One ColumnDefinitionBehavior per column is created on first use and looked up through
 * GetAttachedBehavior. The width handling runs both when SetVisibility is called directly and when
 * the property changes through binding or markup, because the change callback calls SetVisibility.
 */
using Elvedex.SYRELIN.GanttControl.Tools;
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.GanttControl.Behaviors
{
	public class ColumnDefinitionBehavior
	{
		/// <summary>
		/// Shared by all columns; entries are added by GetAttachedBehavior and never removed by
		/// this class.
		/// </summary>
		private static readonly Dictionary<ColumnDefinition, ColumnDefinitionBehavior> Instances = new Dictionary<ColumnDefinition, ColumnDefinitionBehavior>();

		/// <summary>
		/// Last nonzero width of each column, read back when the column is shown again; it is
		/// public, so other code can read or preset it.
		/// </summary>
		public static readonly Dictionary<ColumnDefinition, ColumnLength> ColumnWidth = new Dictionary<ColumnDefinition, ColumnLength>();

		public static readonly ColumnLength HidenWidth = ColumnLength.FromDouble(0);

		public static readonly DependencyProperty VisibilityProperty =
			DependencyProperty.RegisterAttached("Visibility", typeof(bool), typeof(ColumnDefinitionBehavior),
				new PropertyMetadata(true, OnVisibilityPropertyChanged));


		public static readonly DependencyProperty ColumnGuidProperty =
			DependencyProperty.RegisterAttached("ColumnGuid", typeof(Guid), typeof(ColumnDefinitionBehavior),
				new PropertyMetadata(Guid.NewGuid(), OnColumnGuidPropertyChanged));


		public static readonly DependencyProperty PlanColumnTypeProperty =
			DependencyProperty.RegisterAttached("PlanColumnType", typeof(PlanColumnType), typeof(ColumnDefinitionBehavior),
				new PropertyMetadata(PlanColumnType.None, OnPlanColumnTypePropertyChanged));

		public ColumnDefinition AssociatedObject { get; set; }

		/// <summary>
		/// Returns the behavior already registered for the column or creates and registers one, so
		/// repeated calls for the same column return the same instance.
		/// </summary>
		public static ColumnDefinitionBehavior GetAttachedBehavior(ColumnDefinition input)
		{
			if (!Instances.ContainsKey(input))
			{
				Instances[input] = new ColumnDefinitionBehavior { AssociatedObject = input };
			}
			return Instances[input];
		}

		public static PlanColumnType GetPlanColumnType(DependencyObject obj)
		{
			return (PlanColumnType)obj.GetValue(PlanColumnTypeProperty);
		}

		public static void SetPlanColumnType(DependencyObject obj, PlanColumnType value)
		{
			obj.SetValue(PlanColumnTypeProperty, value);
		}

		public static Guid GetColumnGuid(DependencyObject obj)
		{
			return (Guid)obj.GetValue(ColumnGuidProperty);
		}

		public static void SetColumnGuid(DependencyObject obj, Guid value)
		{
			obj.SetValue(ColumnGuidProperty, value);
		}


		public static bool GetVisibility(DependencyObject obj)
		{
			return (bool)obj.GetValue(VisibilityProperty);
		}

		/// <summary>
		/// Applies the width change here as well as storing the value. Example: hiding a column 120
		/// wide stores 120, sets the width to 0 and turns resizing off; showing it again sets the
		/// width back to 120 and turns resizing on. Showing a column with no stored width records
		/// its current width, unless that width is zero.
		/// </summary>
		public static void SetVisibility(DependencyObject obj, bool value)
		{
			obj.SetValue(VisibilityProperty, value);
			var column = obj as ColumnDefinition;
			if (column == null) return;
			var attachedBehavior = GetAttachedBehavior(column);
			attachedBehavior.AssociatedObject = column;

			if (value)
			{
				attachedBehavior.AssociatedObject.IsResizable = true;
				if (ColumnWidth.TryGetValue(attachedBehavior.AssociatedObject, out ColumnLength cwidth))
					attachedBehavior.AssociatedObject.Width = cwidth;
				else if (attachedBehavior.AssociatedObject.Width != HidenWidth)
					ColumnWidth[attachedBehavior.AssociatedObject] = attachedBehavior.AssociatedObject.Width;
			}
			else
			{
				// A zero width is never stored, so hiding a column that is already hidden keeps
				// the earlier width for restoring.
				if (attachedBehavior.AssociatedObject.Width != HidenWidth)
					ColumnWidth[attachedBehavior.AssociatedObject] = attachedBehavior.AssociatedObject.Width;
				attachedBehavior.AssociatedObject.Width = HidenWidth;
				attachedBehavior.AssociatedObject.IsResizable = false;
			}

			attachedBehavior.UpdateColumnWidth();
		}

		/// <summary>
		/// A positive currentWidth is applied before the visibility change. Hiding then stores it
		/// as the width to restore, so (false, 150) stores 150. When showing, a width already
		/// stored for the column wins, so (true, 150) with 120 stored ends at 120.
		/// </summary>
		public static void SetVisibility(DependencyObject obj, bool value, double currentWidth)
		{
			if (currentWidth > 0)
			{
				var column = obj as ColumnDefinition;
				if (column == null) return;
				var attachedBehavior = GetAttachedBehavior(column);
				attachedBehavior.AssociatedObject = column;
				if (attachedBehavior.AssociatedObject != null)
				{
					attachedBehavior.AssociatedObject.Width = ColumnLength.FromDouble(currentWidth);
				}
			}

			SetVisibility(obj, value);
		}


		public static void OnPlanColumnTypePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			SetPlanColumnType(dependencyObject, (PlanColumnType)e.NewValue);
		}


		public static void OnColumnGuidPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			SetColumnGuid(dependencyObject, (Guid)e.NewValue);
		}

		// Static handlers for property changed
		public static void OnVisibilityPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			// Routes binding and markup changes through SetVisibility. Its SetValue writes the
			// value that is already stored, which does not raise this callback again.
			SetVisibility(dependencyObject, (bool)e.NewValue);
		}

		private void UpdateColumnWidth()
		{
		}
	}
}
