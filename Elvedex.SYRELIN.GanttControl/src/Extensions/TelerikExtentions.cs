/*
 * Extension methods for a Telerik RadGanttView that find named parts of its template in the visual
 * tree and measure their viewport and extent widths. They save column widths to a
 * StringCollection, as plain "guid:width" entries or as one "planSettingId=guid:width;guid:width"
 * entry per setting, and restore them. Resizing, showing and hiding a column goes through its
 * realized ColumnHeaderContainer when one can be found, changing non-public render data by
 * reflection, and otherwise through the ColumnDefinitionBase and ColumnDefinitionBehavior. Finding
 * a header may scroll the table and force layout passes until it is realized. Printing and general
 * reflection helpers complete the set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.GanttControl.Behaviors;
using Elvedex.SYRELIN.GanttControl.Tools;
using Ru.SYRELIN.Localization.Properties;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Core;
using Telerik.Windows.Rendering;
using Telerik.Windows.Rendering.TreeContainer;
using ColumnDefinition = Telerik.Windows.Controls.GanttView.ColumnDefinition;

namespace Elvedex.SYRELIN.GanttControl.Extensions
{
    /// <summary>
    /// Extensions for Telerik.
    /// </summary>
    public static class TelerikExtentions
    {
        /// <summary>
        /// Столбец по умолчанию при создании пользовательского поля
        /// </summary>
        public const double DefaultColumnWidth = 100;

        /// <summary>
        /// Calendar area.
        /// </summary>
        public static LogicalCanvasPanel GanttChart(this RadGanttView gantt) => gantt.ChildrenOfType<LogicalCanvasPanel>()?.FirstOrDefault(p => p.Name == "EventsPanel");

        /// <summary>
        /// Table column header container.
        /// </summary>
        public static TreeRenderingPanel GanttColumnHeaders(this RadGanttView gantt) => gantt.ChildrenOfType<TreeRenderingPanel>()?.FirstOrDefault(p => p.Name == "ColumnsPanel");

        /// <summary>
        /// Table column cell container.
        /// </summary>
        public static VirtualizedGridPanel GanttColumnCells(this RadGanttView gantt) => gantt.ChildrenOfType<VirtualizedGridPanel>()?.FirstOrDefault(p => p.Name == "CellsPanel");

        /// <summary>
        /// Frozen table column header container.
        /// </summary>
        public static TreeRenderingPanel FrozenGanttColumnHeaders(this RadGanttView gantt) => gantt.ChildrenOfType<TreeRenderingPanel>()?.FirstOrDefault(p => p.Name == "FrozenColumnsPanel");

        /// <summary>
        /// Frozen table column cell container.
        /// </summary>
        public static VirtualizedGridPanel FrozenGanttColumnCells(this RadGanttView gantt) => gantt.ChildrenOfType<VirtualizedGridPanel>()?.FirstOrDefault(p => p.Name == "FrozenCellsPanel");

        /// <summary>
        /// Scroll in calendar area.
        /// </summary>
        public static ScrollBar GanttChartScroll(this RadGanttView gantt) => gantt.ChildrenOfType<ScrollBar>()?.LastOrDefault(p => p.Orientation == Orientation.Horizontal);

        /// <summary>
        /// Scroll in table.
        /// </summary>
        public static ScrollBar GanttColumnsScroll(this RadGanttView gantt) => gantt.ChildrenOfType<ScrollBar>()?.FirstOrDefault(p => p.Orientation == Orientation.Horizontal);

        /// <summary>
        /// Items presenter.
        /// </summary>
        public static GanttItemsPresenter GanttItemsPresenter(this RadGanttView gantt) => gantt.ChildrenOfType<GanttItemsPresenter>()?.FirstOrDefault();

        /// <summary>
        /// Presenter panel.
        /// </summary>
        public static GanttPresenterPanel GanttPresenterPanel(this RadGanttView gantt) => gantt.ChildrenOfType<GanttPresenterPanel>()?.FirstOrDefault();

        /// <summary>
        /// Visible area.
        /// </summary>
        public static long VisibleArea(this RadGanttView gantt)
        {
            // The viewport width is truncated to a whole number; a missing panel gives 0 and a
            // negative width is clamped to 0.
            var visibleArea = (long) (((ScrollablePanel) gantt.GanttChart())?.ViewportWidth ?? 0);

            return visibleArea < 0 ? 0 : visibleArea;
        }

        /// <summary>
        /// Showed area.
        /// </summary>
        public static long ShowedArea(this RadGanttView gantt) => (long) (((ScrollablePanel) gantt.GanttChart())?.ExtentWidth ?? 0);

        /// <summary>
        /// Showed table.
        /// </summary>
        public static long ShowedTable(this RadGanttView gantt) =>
            (long) (((ScrollablePanel) gantt.GanttColumnHeaders())?.ExtentWidth ?? 0)  +
            (long) (((ScrollablePanel) gantt.FrozenGanttColumnHeaders())?.ExtentWidth ?? 0);

        /// <summary>
        /// Visible table.
        /// </summary>
        public static long VisibleTable(this RadGanttView gantt)
        {
            // Frozen and scrolling column panels are measured separately, each clamped at 0 and
            // then summed; a missing panel adds 0.
            var frozenPart = (long) (((ScrollablePanel) gantt.FrozenGanttColumnHeaders())?.ViewportWidth ?? 0);
            var notFrozenPart = (long) (((ScrollablePanel) gantt.GanttColumnHeaders())?.ViewportWidth ?? 0);

            frozenPart = frozenPart >= 0 ? frozenPart : 0;
            notFrozenPart = notFrozenPart >= 0 ? notFrozenPart : 0;

            return notFrozenPart + frozenPart;
        }

        /// <summary>
        /// Убирает выходные.
        /// </summary>
        public static void HideWeekEnds(this RadGanttView gantt)
        {
            // Only the SyrelinRangeGenerator supports this; any other slots generator is left
            // unchanged.
            if (gantt.SpecialSlotsGenerator is SyrelinRangeGenerator generator)
                generator.ShowWeekEnd = false;
        }

        /// <summary>
        /// Показывает выходные.
        /// </summary>
        public static void ShowWeekEnds(this RadGanttView gantt)
        {
            if (gantt.SpecialSlotsGenerator is SyrelinRangeGenerator generator)
                generator.ShowWeekEnd = true;
        }
        
        /// <summary>
        /// Сохранить размеры столбцов.
        /// </summary>
        public static void SaveTableSettings(this RadGanttView gantt, StringCollection columnsWidth)
        {
            // Only non-custom-field columns are saved here; custom-field columns are saved per
            // plan setting by SaveCustomColumnsTableSettings.
            if (gantt == null)
                return;

            // GetColumnsWidth is called with isLoading false, so a column without a realized
            // header may cause the table to scroll while it is searched for.
            var data = gantt.GetColumnsWidth(gantt.Columns.Where(pair => gantt.Columns[gantt.Columns.IndexOf(pair)].GetPlanColumnType() !=
                         PlanColumnType.CustomFields)
                     .ToList());

            // Entries are only appended; existing items in columnsWidth are kept, and nothing is
            // added when there are no columns.
            if (data.Count == 0)
                return;

            // Each entry is "guid:width" with the width formatted in the current culture, which
            // RestoreTableSettings parses back with the same culture.
            columnsWidth?.AddRange(data.Select(pair => $"{pair.Key.GetColumnGuid()}:{pair.Value}").ToArray());
        }

        /// <summary>
        /// Сохранить размеры столбцов для пользовательских полей.
        /// </summary>
        public static void SaveCustomColumnsTableSettings(this RadGanttView gantt, string planSettingId, StringCollection columnsWidth)
        {
            // Nothing is saved without a plan setting id, because the id is the key of the stored
            // entry.
            if (gantt == null || string.IsNullOrEmpty(planSettingId))
                return;

            var data = gantt.GetColumnsWidth(gantt.Columns.Where(pair => pair.GetPlanColumnType() == PlanColumnType.CustomFields).ToList());

            if (data.Count == 0 || columnsWidth == null)
                return;

            // Any earlier entry for this id is removed first, so the collection holds one current
            // entry per plan setting.
            RemoveOldData(planSettingId, columnsWidth);

            // For example, id "p1" and two columns of width 150 and 80 give "p1=g1:150;g2:80",
            // where g1 and g2 are the column GUIDs.
            var stringValue = planSettingId + "=" + string.Join(";", data.Select(pair => $"{pair.Key.GetColumnGuid()}:{pair.Value}"));

            columnsWidth.Add(stringValue);
        }

        /// <summary>
        /// Restore columns widths.
        /// </summary>
        public static void RestoreTableSettings(this RadGanttView gantt, StringCollection columnsWidth, bool isLoading)
        {
            if (gantt == null || columnsWidth == null)
                return;
            
            // Layout is forced before restoring so that header containers already on screen are
            // realized and can be found.
            gantt.RenderUiElement();

            foreach (var widthGuid in columnsWidth)
            {
                // Each item is expected to be "guid:width"; entries for columns the gantt no
                // longer has are skipped.
                var split = widthGuid.Split(":");
                if (split == null || split[0] == null || split[1] == null)
                    continue;

                // Guid.Parse throws on an entry whose first part is not a GUID.
                var guid  = Guid.Parse(split[0]);
                
                if (gantt.Columns.FirstOrDefault(col => col.GetColumnGuid() == guid) == null)
                    continue;

                // Widths are parsed with the current culture. Zero or a negative value hides the
                // column instead of resizing it.
                if (double.TryParse(split[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double colWidth))
                {
                    // A saved width of 0 is how a hidden column is stored, since a hidden header
                    // has ResizeLength 0; restoring it hides the column again.
                    if (colWidth > 0)
                        gantt.SetWidthColumn(guid, colWidth, isLoading);
                    else
                        gantt.SetVisibilityColumn(guid, false, isLoading);
                }
            }
        }

        /// <summary>
        /// Restore columns widths for custom fields.
        /// </summary>
        public static void RestoreCustomFieldTableSettings(this RadGanttView gantt, string planSettingId, StringCollection columnsWidth, bool isLoading)
        {
            if (gantt == null || string.IsNullOrEmpty(planSettingId))
                return;

            // Only the parts of the entry for this plan setting are read, already split into
            // "guid:width" items.
            var collection = GetCollection(planSettingId, columnsWidth);

            // The GUID part of each stored item is collected so that custom-field columns without
            // a saved width can be found.
            var usedColumns = new HashSet<string>(collection.Cast<string>().Select(widthGuid => widthGuid.Split(":")[0]));
            foreach (var notUsedColumn in gantt.Columns.Where(column => column.GetPlanColumnType() == PlanColumnType.CustomFields)
                .Select(column => column.GetColumnGuid().ToString()))
            {
                if (usedColumns.Contains(notUsedColumn))
                    continue;
                
                // Custom-field columns with no saved width get DefaultColumnWidth; for example,
                // stored "p1=g1:150;g2:0" and columns g1, g2, g3 give g1 width 150, g2 hidden and
                // g3 width 100.
                collection.Add(String.Concat(notUsedColumn, ":", DefaultColumnWidth));
            }

            gantt.RestoreTableSettings(collection, isLoading);
        }

        /// <summary>
        /// Gets custom field widths.
        /// </summary>
        public static Dictionary<Guid, double> GetCustomFieldWidths(this RadGanttView gantt, string planSettingId, StringCollection columnsWidth)
        {
            // An empty dictionary is returned, never null, when there is no gantt, no id or no
            // stored entry.
            var columnWidths = new Dictionary<Guid, double>();
            if (gantt == null || string.IsNullOrEmpty(planSettingId))
                return columnWidths;

            foreach (var widthGuid in GetCollection(planSettingId, columnsWidth))
            {
                // A later duplicate GUID overwrites an earlier one, and items whose GUID or width
                // fail to parse are skipped.
                var split = widthGuid.Split(":");
                // This parse uses the current culture, as RestoreTableSettings does.
                if (Guid.TryParse(split[0], out Guid guid) && double.TryParse(split[1], out double width))
                    columnWidths[guid] = width;
            }

            return columnWidths;
        }

        /// <summary>
        /// Returns the items of the first entry whose part before "=" equals planSettingId, split
        /// on ";"; with no match or a null collection it returns an empty collection.
        /// </summary>
        private static StringCollection GetCollection(string planSettingId, StringCollection collection)
        {
            var newCollection = new StringCollection();
            if (collection != null)
            {
                foreach (var stringValue in collection)
                {
                    var splitPlanSetting = stringValue.Split("=");

                    if (!planSettingId.Equals(splitPlanSetting[0]))
                        continue;

                    // The search stops at the first matching entry, so later entries for the same
                    // id are ignored.
                    newCollection.AddRange(splitPlanSetting[1].Split(";"));
                    return newCollection;
                }
            }
            return new StringCollection();
        }

        /// <summary>
        /// Finds the entry stored for planSettingId and removes it; if several match, the last one
        /// found is removed, and at most one entry goes per call.
        /// </summary>
        private static void RemoveOldData(string planSettingId, StringCollection collection)
        {
            if (collection == null)
                return;

            string oldData = string.Empty;

            foreach (var stringValue in collection)
            {
                var splitPlanSetting = stringValue.Split("=");

                if (!planSettingId.Equals(splitPlanSetting[0]))
                    continue;

                oldData = stringValue;
            }

            if (!string.IsNullOrEmpty(oldData))
                collection.Remove(oldData);
        }

        /// <summary>
        /// Выставляет ширину столбца по его гуйду.
        /// </summary>
        public static void SetWidthColumn(this RadGanttView gantt, Guid guid, double width, bool isLoading)
        {
            // With isLoading true no scrolling is done to realize the header; the column
            // definition is used when no header is on screen.
            var header = gantt.GetColumnHeaderByGuid(guid, isLoading);

            if (header == null)
            {
                var columnDefinition = gantt.GetColumnDefinitionBase(guid);
                gantt.SetWidth(columnDefinition, width);
                return;
            }

            header.SetWidth(width);
        }
        
        /// <summary>
        /// Выставляет видимость колонки.
        /// </summary>
        public static void SetVisibilityColumn(this RadGanttView gantt, Guid guid, bool isVisible, bool isLoading)
        {
            // Uses the same order as SetWidthColumn: the realized header when found, otherwise the
            // column definition.
            var header = gantt.GetColumnHeaderByGuid(guid, isLoading);
            
            if (header == null)
            {
                var columnDefinition = gantt.GetColumnDefinitionBase(guid);
                gantt.SetVisibilityColumn(columnDefinition, isVisible);
                return;
            }

            gantt.SetVisibilityColumn(header, isVisible);
        }

        /// <summary>
        /// Выставляет видимость колонки.
        /// </summary>
        public static void SetVisibilityColumn(this RadGanttView gantt, ColumnHeaderContainer header, bool isVisible)
        {
            // Both calls are null-conditional, so a null header skips the change but still forces
            // a layout pass.
            if(isVisible)
                header?.Show();
            else
                header?.Hide();

            gantt.RenderUiElement();
        }

        /// <summary>
        /// Выставляет видимость колонки.
        /// </summary>
        public static void SetVisibilityColumn(this RadGanttView gantt, ColumnDefinitionBase header, bool isVisible)
        {
            if (isVisible)
                header?.Show();
            else
                header?.Hide();

            gantt.RenderUiElement();
        }

        /// <summary>
        /// Gets column header by column guid.
        /// </summary>
        public static ColumnHeaderContainer GetColumnHeaderByGuid(this RadGanttView gantt, Guid guid, bool isLoading)
        {
            // Returns null when the gantt has no columns collection or no column with this GUID.
            var column = gantt.Columns?.FirstOrDefault(c => c.GetColumnGuid() == guid);

            return column != null ? gantt.GetHeaderContainer(column, isLoading) : null;
        }
        
        /// <summary>
        /// Gets column definition by column guid.
        /// </summary>
        public static ColumnDefinitionBase GetColumnDefinitionBase(this RadGanttView gantt, Guid guid)
        {
            return gantt.Columns?.FirstOrDefault(x => x != null && x.GetColumnGuid() == guid);
        }

        /// <summary>
        /// Render control using invalidate and measure.
        /// </summary>
        public static void RenderUiElement(this UIElement element)
        {
            // The current render size is kept before measuring so the element can be arranged back
            // into the same size.
            var size = element.RenderSize;

            try
            {
                // A NullReferenceException during measure is logged and ends the pass without
                // arranging.
                element.Measure(Size.Empty);
            }
            catch (NullReferenceException e)
            {
                Logger.Write(e);
                return;
            }

            // Arranging, invalidating and then calling UpdateLayout runs a full layout pass now
            // instead of waiting for the dispatcher.
            element.Arrange(new Rect(size));
            element.InvalidateMeasure();
            element.InvalidateArrange();
            element.UpdateLayout();
        }

        /// <summary>
        /// Hook method to set width column header.
        /// </summary>
        public static void SetWidth(this ColumnHeaderContainer header, double width)
        {
            // Render data is read from the header's non-public itemRenderData field; a header
            // without it is left unchanged.
            var renderData = header.GetItemRenderData();

            if (renderData != null)
            {

                // The column is recorded as visible before resizing, so setting a width also shows
                // a hidden column.
                ColumnDefinitionBehavior.SetVisibility(header.GetColumnDefinition(), true);
                InvokeInstanceMethod(header, "GetDataItem");
                // A width of 0 or less falls back to the definition's own Width; Show relies on
                // this by passing 0.
                renderData.SetPropertyValue("ResizeLength", width > 0 ? width : header.GetColumnDefinition().Width.Value);
                header.InvalidateMeasure();
                // The resized header gets ZIndex 1000, which puts it above sibling panel children
                // with a lower ZIndex.
                header.SetValue(Panel.ZIndexProperty, 1000);
                header.RenderUiElement();
            }
        }

        /// <summary>
        /// Hook method to set width column header.
        /// </summary>
        public static void SetWidth(this ColumnDefinitionBase header, double width)
        {
            ColumnDefinitionBehavior.SetVisibility(header, true);
            // Without a realized header, only the definition's length is changed and the control
            // applies it when it lays out the column.
            header.Width = ColumnLength.FromDouble(width);
        }

        /// <summary>
        /// Hook method to set header column header.
        /// </summary>
        public static void SetHeader(this RadGanttView gantt, ColumnDefinitionBase column, string header)
        {
            column.Header = header;
        }

        /// <summary>
        /// Установить длину колонки.
        /// </summary>
        public static void SetWidth(this RadGanttView gantt, ColumnDefinitionBase column, double width)
        {
            // Looked up with isLoading true, so this never scrolls the table to realize the
            // header.
            var header = gantt.GetColumnHeaderByGuid(column.GetColumnGuid(), true);

            if (header == null)
            {
                column.SetWidth(width);
                return;
            }

            header.SetWidth(width);
        }

        /// <summary>
        /// Hook method to show column header.
        /// </summary>
        public static void Show(this ColumnHeaderContainer header)
        {
            // Width 0 makes SetWidth restore the definition's width and mark the column visible.
            header.SetWidth(0);
        }

        /// <summary>
        /// Hook method to show column header.
        /// </summary>
        public static void Show(this ColumnDefinitionBase header)
        {
            ColumnDefinitionBehavior.SetVisibility(header, true); 
        }

        /// <summary>
        /// Hook method to show column header.
        /// </summary>
        public static void Show(this RadGanttView gantt, ColumnDefinitionBase column)
        {
            // As with Hide, a realized header is shown through its render data and otherwise
            // through the column definition.
            var header = gantt.GetColumnHeaderByGuid(column.GetColumnGuid(), true);

            if (header == null)
            {
                column.Show();
                return;
            }

            header.Show();
        }

        /// <summary>
        /// Скрыть колонку.
        /// </summary>
        public static void Hide(this RadGanttView gantt, ColumnDefinitionBase column)
        {
            var header = gantt.GetColumnHeaderByGuid(column.GetColumnGuid(), true);

            if (header == null)
            {
                column.Hide();
                return;
            }

            header.Hide();
        }

        /// <summary>
        /// Hook method to hide column header.
        /// </summary>
        public static void Hide(this ColumnHeaderContainer header)
        {
            var renderData = header.GetItemRenderData();

            if (renderData != null)
            {

                // The current ResizeLength is passed to the behavior along with the hidden state
                // before it is set to 0.
                ColumnDefinitionBehavior.SetVisibility(header.GetColumnDefinition(), false, (dynamic) renderData.GetPropertyValue("ResizeLength"));

                InvokeInstanceMethod(header, "GetDataItem");
                // MinLength is set to 0 before ResizeLength so the column can shrink to zero
                // width.
                renderData.SetPropertyValue("MinLength", 0);
                renderData.SetPropertyValue("ResizeLength", 0);

                header.InvalidateMeasure();
                header.RenderUiElement();
            }
        }

        /// <summary>
        /// Hook method to hide column header.
        /// </summary>
        public static void Hide(this ColumnDefinitionBase header)
        {
            ColumnDefinitionBehavior.SetVisibility(header, false);
        }

        /// <summary>
        /// Gets columns widths.
        /// </summary>
        public static Dictionary<ColumnDefinitionBase, double> GetColumnsWidth(this RadGanttView gantt, IEnumerable<ColumnDefinitionBase> columns)
        {
            var widths = new Dictionary<ColumnDefinitionBase, double>();
            foreach (var column in columns)
            {
                // Uses the header's ActualLength from its render data when a header is realized;
                // otherwise it uses the definition's Width.
                var header = gantt.GetHeaderContainer(column, false);

                if (header == null)
                {
                    widths[column] = column.Width.Value;
                    continue;
                }

                var renderData = header.GetItemRenderData();

                // A missing render data object, a non-double value or NaN all fall back to the
                // definition's Width.
                if (!(renderData?.GetPropertyValue("ActualLength") is double width) || double.IsNaN(width))
                {
                    widths[column] = column.Width.Value;
                    continue;
                }

                widths[column] = width;
            }
            return widths;
        }

        private static ColumnHeaderContainer GetHeaderContainer(this RadGanttView gantt, ColumnDefinitionBase column, bool isLoading, int counter = 0)
        {
            // A column whose header is an empty string never gets a container; null is returned
            // without searching.
            var headerText = column.Header as string;
            if (headerText != null)
            {
                if (string.Equals(headerText, string.Empty))
                {
                    return null;
                }
            }

            // Frozen columns are searched in the frozen header panel and the others in the
            // scrolling one, matching by the column behind each container's DataItem.
            var headerContainer = !column.IsFrozenColumn
                ? gantt.GanttColumnHeaders()?.ChildrenOfType<ColumnHeaderContainer>()?.FirstOrDefault(c => object.Equals((c.DataItem as HierarchicalItem)?.SourceItem, column))
                : gantt.FrozenGanttColumnHeaders()?.ChildrenOfType<ColumnHeaderContainer>()?.FirstOrDefault(c => object.Equals((c.DataItem as HierarchicalItem)?.SourceItem, column));
            if (headerContainer != null)
            {
                return headerContainer;
            }

            // With isLoading true only one search is made. Otherwise the search runs up to seven
            // times, with counter 0 to 6, scrolling and re-rendering between attempts before null
            // is returned.
            if (isLoading || counter > 5)
                return null; 

            // Scrolls to a neighbour of the column, chosen by GetNextVisibleColumnForRendering,
            // and then forces layout of the scrolling header panel so new containers are realized.
            gantt.ScrollingService.ScrollToColumn(gantt.GetNextVisibleColumnForRendering(column));
            gantt.GanttColumnHeaders().RenderUiElement();
            // Runs a 200 ms sleep on a thread-pool task; being async void, it returns to this
            // method at its first await.
            PauseAsync();

            return gantt.GetHeaderContainer(column, false, counter = counter + 1);
        }

        /// <summary>
        /// Метод для рендеринга колонок, которые не отображаются в гриде (для работы с визуальными элементами, требуемыми для работы с измерениями колонки).
        /// </summary>
        /// <param name="gantt">таблица</param>
        /// <param name="column">колонка, для которой подбирается кандидат с уже загруженным представлением</param>
        /// <returns>колонка, которая сейчас отображена в таблице и максимально близка по индексу к column</returns>
        public static ColumnDefinitionBase GetNextVisibleColumnForRendering(this RadGanttView gantt, ColumnDefinitionBase column)
        {
            // Collects the columns whose headers are realized in the scrolling header panel now;
            // with none, the column itself is returned.
            var columns = gantt.GanttColumnHeaders()?.ChildrenOfType<ColumnHeaderContainer>()
                ?.Select(c => (c.DataItem as HierarchicalItem)?.SourceItem as ColumnDefinitionBase)?.Where(x => x != null)?.ToList();

            if (columns == null || !columns.Any())
                return column;

            var rendereds = columns.Select(c => gantt.Columns.IndexOf(c)).OrderBy(x => x).ToList();
            var columnIndex = gantt.Columns.IndexOf(column);

            // For example, with realized indices 3 to 8, a column at index 1 gives index 0 and one
            // at index 10 of 12 gives index 11.
            if (columnIndex < rendereds.Min() && columnIndex > 0)
            {
                return gantt.Columns[columnIndex - 1];
            }
            
            if(columnIndex > rendereds.Max() && columnIndex < gantt.Columns.Count - 1)
            {
                return gantt.Columns[columnIndex + 1];
            }

            // Columns inside the realized range, the first or last column and columns not in the
            // list are all returned unchanged.
            return column;
        }

        private static async void PauseAsync()
        {
            await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(200);
            });
        }

        /// <summary>
        /// Hook method to set area width.
        /// </summary>
        public static void SetResizerPosition(this RadGanttView gantt, double width)
        {
            // Item1 and Item2 are the lengths at positions 1 and 2 of the presenter panel's
            // non-public columnLengths array.
            var areaWidth = gantt.GetResizerPosition();
            // For example, lengths 300 and 700 with width 400 give correcting 100, so column 1
            // becomes 400 pixels and column 2 becomes 600 star.
            var correcting = width - areaWidth.Item1;
            var panel = gantt.PresenterPanel();

            panel.ColumnDefinitions[1].Width = new GridLength(areaWidth.Item1 + correcting, GridUnitType.Pixel);
            // Math.Abs keeps the star value non-negative when the new width goes past the old
            // total of both lengths.
            panel.ColumnDefinitions[2].Width = new GridLength(Math.Abs(areaWidth.Item2 - correcting), GridUnitType.Star);
            
            panel.InvalidateMeasure();
            panel.RenderUiElement();
        }

        /// <summary>
        /// Hook method to get area width.
        /// </summary>
        public static Tuple<double, double> GetResizerPosition(this RadGanttView gantt)
        {
            var area = gantt.GetAreasWidth();

            return new Tuple<double, double>(area[1], area[2]);
        }

        private static double[] GetAreasWidth(this RadGanttView gantt)
        {
            // Returns null when the panel or its columnLengths field is missing or the field is
            // not a double array.
            return GetInstanceField(gantt.PresenterPanel(), "columnLengths") as double[];
        }

        /// <summary>
        /// Получить column definition из column header.
        /// </summary>
        public static ColumnDefinition GetColumnDefinition(this ColumnHeaderContainer header)
        {
            // Tries the container's DataItem first and then its DataContext proxy; null when
            // neither yields a ColumnDefinition.
            return ((header?.DataItem as HierarchicalItem)?.SourceItem as ColumnDefinition) ?? (((FrameworkElement)header)?.DataContext as TreeItemProxy)?.SourceItem as ColumnDefinition;
        }

        /// <summary>
        /// Presenter panel.
        /// </summary>
        private static GanttPresenterPanel PresenterPanel(this RadGanttView gantt) => gantt.ChildrenOfType<GanttPresenterPanel>()?.FirstOrDefault();

        private static ColumnHeaderContainer[] ColumnHeaderContainers(this RadGanttView gantt)
        {
            // Reads containers from the non-frozen "ColumnsPanel" only; frozen headers are not
            // included.
            return gantt.ChildrenOfType<TreeRenderingPanel>()?.FirstOrDefault(p => p.Name == "ColumnsPanel").ChildrenOfType<ColumnHeaderContainer>().ToArray();
        }

        private static object GetItemRenderData(this ColumnHeaderContainer header)
        {
            // The non-public itemRenderData field holds the lengths that SetWidth, Hide and
            // GetColumnsWidth read and write.
            return GetInstanceField(header, "itemRenderData");
        }

        /// <summary>
        /// Binding flags for non-public instance members, used by all the reflection helpers below.
        /// </summary>
        private static BindingFlags HidenFlags = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Combined with HidenFlags when looking up properties, so public and non-public ones are
        /// both found.
        /// </summary>
        private static BindingFlags VisibleFlags = BindingFlags.Instance | BindingFlags.Public;

        /// <summary>
        /// Get GanttPaginator.
        /// </summary> 
        public static GanttPaginator GetPaginator(this RadGanttView ganttView, ImageExportSettings printingSettings)
        {
            // A new paginator is made on each call from the given export settings.
            return new GanttPaginator(ganttView, printingSettings, false);
        }

        /// <summary>
        /// Print gantt.
        /// </summary>
        public static void Print(this RadGanttView ganttView)
        {
            PrintDialog printDialog = new PrintDialog();
            // Cancelling the print dialog ends the method with nothing printed.
            if (printDialog.ShowDialog() != true) return;
            // The page size is the printer's printable area and all gantt areas are exported.
            ImageExportSettings settings =
                       new ImageExportSettings(
                           new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight), true, Telerik.Windows.Controls.GanttView.GanttArea.AllAreas);
            GanttPaginator paginator = ganttView.GetPaginator(settings);
            // Resources.Print is used as the print job's description.
            printDialog.PrintDocument(paginator, Resources.Print);
        }

        #region Reflection

        /// <summary>
        /// Sets a non-public instance field; if it is not found on the given or runtime type,
        /// nothing happens.
        /// </summary>
        public static void SetFieldValue(object instance, string attrName, object attrValue, Type type = null)
        {
            if (type == null)
                type = instance.GetType();
            var info = type.GetField(attrName, HidenFlags);

            if (info == null)
                return;

            info.SetValue(instance, attrValue);
        }

        public static object InvokeInstanceMethod(object instance, string methodName, params object[] methodParams)
        {
            // Only non-public instance methods are found; a missing method returns null instead of
            // throwing.
            var method = instance.GetType().GetMethod(methodName, HidenFlags);

            if (method == null)
                return null;

            return method.Invoke(instance, methodParams);
        }

        public static object GetInstanceField(object instance, string fieldName)
        {
            // A null instance or a missing field both give null.
            var field = instance?.GetType().GetField(fieldName, HidenFlags);

            return field?.GetValue(instance);
        }

        private static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            PropertyInfo propInfo;
            // Base types are walked because Type.GetProperty does not return private properties
            // declared on a base class.
            do
            {
                propInfo = type.GetProperty(propertyName, HidenFlags | VisibleFlags);
                type = type.BaseType;
            }
            while (propInfo is null && !(type is null));
            return propInfo;
        }

        /// <summary>
        /// A null object throws ArgumentNullException and a missing property throws
        /// ArgumentOutOfRangeException, so callers here only call it on non-null render data.
        /// </summary>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            if (obj != null)
            {
                var type = obj.GetType();

                var propInfo = GetPropertyInfo(type, propertyName);

                if (propInfo == null)
                    throw new ArgumentOutOfRangeException(nameof(propertyName), $@"Couldn't find property {propertyName} in type {type.FullName}");

                return propInfo.GetValue(obj, null);
            }

            throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// Has the same lookup and exceptions as GetPropertyValue; the value must fit the
        /// property's type or PropertyInfo.SetValue throws.
        /// </summary>
        public static void SetPropertyValue(this object obj, string propertyName, object val)
        {
            if (obj != null)
            {
                var type = obj.GetType();

                var propInfo = GetPropertyInfo(type, propertyName);

                if (propInfo == null)
                    throw new ArgumentOutOfRangeException(nameof(propertyName), $@"Couldn't find property {propertyName} in type {type.FullName}");

                propInfo.SetValue(obj, val, null);
                return;
            }

            throw new ArgumentNullException(nameof(obj));
        }

        #endregion
    }
}
