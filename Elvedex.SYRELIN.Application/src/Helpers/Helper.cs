/*
 * Static helpers for the planning application's WPF views: flattening project trees, wrapping tree
 * models in view models, visual-tree and DataGrid lookups for cell editing, effort and end-date
 * formatting, modal dialogs, deep-copying plans, per-plan text logs and quarter headers on the
 * Gantt time scale. The state these helpers share lives outside this class: the replaceable
 * LaunchDialog delegate, the resource cache used to relink users, the list of actual plans
 * searched for subplans, and the global default schedule. The cell-editing helpers work as a
 * chain: NeedEditByKeyPressed decides whether a key starts an edit, GetOldValue decides whether
 * the cell stays read-only, and OnPreparingCellForEdit focuses the editor and selects its text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Serialization;
using Elvedex.SYRELIN.WpfTools.About;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.SYRELIN.DatabaseCache;
using Ru.SYRELIN.Localization.Properties;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using Elvedex.SYRELIN.GanttControl.Tools;
using WinForms = System.Windows.Forms;

namespace Elvedex.SYRELIN.Application.Helpers
{
    public static class Helper
    {
        /// <summary>
        /// The static constructor runs before any member of Helper is first used, so LaunchDialog
        /// always holds a delegate unless a caller later sets it to null.
        /// </summary>
        static Helper()
        {
            // By default a dialog is opened modally and its nullable result is passed back
            // unchanged; replacing the property swaps in another way of showing windows without
            // touching the callers.
            LaunchDialog = window => window.ShowDialog();
        }


        /// <summary>
        /// Переопределяется в успешном тесте
        /// </summary>
        public static Func<Window, bool?> LaunchDialog { get; set; }

        /// <summary>
        /// Возвращает строку вижа SYRELIN.Application
        /// </summary>
        /// <returns></returns>
        public static string GetSyrelinVersion()
        {
            // The version comes from the assembly this code is compiled into and is rendered as
            // its four-part dotted string.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Возвращает линейный список проектов из дерева проектов
        /// </summary>
        /// <returns></returns>
        public static IList<ProjectViewModel> PlaintProjectList(IList<IProjectTreeItem> tree)
        {
            // The lambda appends to this list, so result is filled as a side effect of the
            // recursion below.
            List<ProjectViewModel> result = new List<ProjectViewModel>();
            // The delegate is declared as null first so that the lambda can call itself through
            // the recMethod variable.
            Action<IList<IProjectTreeItem>> recMethod = null;
            recMethod = childs =>
            {
                foreach (IProjectTreeItem item in childs)
                {
                    // A project is a leaf for this walk: it is added and its own children are not
                    // visited, while any other item (such as a group) is only walked into and
                    // never added.
                    if (item is ProjectViewModel)
                    {
                        result.Add(item as ProjectViewModel);
                    }
                    else
                    {
                        recMethod(item.Children);
                    }
                }
            };

            // Depth-first, in tree order: for groups A{P1, B{P2}} followed by P3, the result is
            // P1, P2, P3.
            recMethod(tree);

            return result;
        }

        /// <summary>
        /// Конвертация объекта представления в объект модели(при условии, что модель - проект)
        /// </summary>
        /// <param name="treeItem"></param>
        /// <param name="projectService"></param>
        /// <returns></returns>
        public static IProjectTreeItem GetTreeItemModel(this ITreeItem treeItem, IProjectService projectService)
        {
            // Only a Project model becomes a project view model; every other tree item is treated
            // as a group and keeps just its Id and Name.
            Project project = treeItem as Project;
            if (project != null)
            {
                return new ProjectViewModel(project, projectService);
            }

            return new ProjectGroupViewModel(treeItem.Id, projectService) { FullName = treeItem.Name };
        }


        public static bool ChangeAndNotify<T>(this PropertyChangedEventHandler handler, ref T field, T value, System.Linq.Expressions.Expression<Func<T>> memberExpression, object sender)
        {
            // Thin forwarder so callers can use the extension through Helper; the return value and
            // notification rules are those of PropertyChangedExtensions.
            return PropertyChangedExtensions.ChangeAndNotify(handler, ref field, value, memberExpression, sender);
        }

        public static string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T>> memberExpression)
        {
            return PropertyChangedExtensions.GetPropertyName(memberExpression);
        }

        /// <summary>
        /// Дата окончания корректируется:
        /// Если дата окончания указывает на то,
        /// что операция заканчивается в полночь, и длительность операции > 0,
        /// то мы вычитаем один день.
        /// </summary>
        public static string AdjustedEndTimeAsString(IActivity activity)
        {
            // The end time is shown one day earlier when it falls exactly on midnight, because
            // such an end means the work finished at the end of the previous day.
            var adjustedEndTime = activity.EndTime;

            // Zero-effort activities and an unset (minimum) end time are left as they are; the
            // MinValue check also keeps the subtraction from going below the smallest DateTime.
            if (activity.Effort != TimeSpan.Zero && adjustedEndTime > DateTime.MinValue)
            {
                // Date equals the full value only at 00:00:00, so an end at 00:00 is shown as the
                // previous day while an end at 00:01 keeps its own day.
                if (adjustedEndTime.Date.Equals(adjustedEndTime))
                {
                    adjustedEndTime -= System.TimeSpan.FromDays(1);
                }
            }

            return adjustedEndTime.ToShortDateString();
        }

        /// <summary>
        /// Форматируем длительность в строку
        /// </summary>
        /// <param name="eff">Длительность. Можно задавать отрицательным числом, чтобы вывести 0 независимо от остальных параметров метода.</param>
        /// <param name="b">Если параметр true, то длительность будет выводится в часах, если false, то в днях</param>
        /// <returns></returns>
        public static string TextView(TimeSpan eff, bool b, int workHours)
        {
            // Formatting, including the hours-or-days choice and the use of workHours, is done by
            // the TimeSpan Format extension.
            return eff.Format(b, workHours);
        }

        /// <summary>
        /// Открыть в DataGrid ячейку на редактирование
        /// после завершения редактирования в текущей ячейке
        /// будет сразу открываться ячейка, находящаяся справа
        /// </summary>
        public static void AutoEdit(object sender, EventArgs e)
        {
            // Meant as an event handler; any sender other than a DataGrid is ignored.
            if (sender is DataGrid)
            {
                ((DataGrid)sender).BeginEdit();
            }
        }

        /// <summary>
        /// Depth-first search that returns the first match in child order, including the starting
        /// element itself; a null start returns null.
        /// </summary>
        public static T FindVisualChild<T>(this UIElement parentControl) where T : UIElement
        {
            // The cast of a null parentControl to T yields null, so this branch also ends the
            // recursion when a child is not a UIElement.
            if (parentControl == null || parentControl is T)
            {
                return (T)parentControl;
            }

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parentControl); i++)
            {
                T retVal = FindVisualChild<T>(System.Windows.Media.VisualTreeHelper.GetChild(parentControl, i) as UIElement);
                if (retVal != null)
                {
                    return retVal;
                }
            }

            return null;
        }

        /// <summary>
        /// Lazily yields every match in the subtree in depth-first order, the starting element
        /// first if it matches; children that are not UIElements become null and yield nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this UIElement parentControl) where T : UIElement
        {
            if (parentControl == null)
            {
                yield break;
            }

            if (parentControl is T)
            {
                yield return (T)parentControl;
            }

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parentControl); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parentControl, i);
                // The recursive call yields no nulls, so the Where filter only guards against null
                // results and leaves the output unchanged.
                foreach (var c in FindVisualChildren<T>(child as UIElement).Where(control => control != null))
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// Возвращает коллекцию ResourceId(Id, Name) + Usage(Целое/дробное число):
        /// {строка ресурсов вида: "Ресурс_1[=дробное число],
        /// Ресурс_2[=дробное число],
        /// ......
        /// Ресурс_N[=дробное число] => 
        /// новая коллекция один из элементов которой Ресурс_1 -> дробное число,
        /// если строка "[Empty]", то в коллекции один использованный ресурс {ResourceId.Empty, 1}
        /// </summary>
        public static IDictionary<ResourceId, decimal> ResourcesUsageList(string resourceString)
        {
            // Parsing is done by the string extension of the same name; the summary above
            // describes its input format.
            return resourceString.ResourcesUsageList();
        }

        /// <summary>
        /// Handler for TextChanged: after the first text change it puts the caret at the end of the
        /// text, with no selection.
        /// </summary>
        public static void TextFocus(object sender, TextChangedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
            {
                return;
            }

            txt.Select(txt.Text.Length, 0);
            // The handler removes itself, so it acts only on the first text change after being
            // attached.
            txt.TextChanged -= TextFocus;
        }

        /// <summary>
        /// Finds the on-screen cell of the table's current cell by first locating its row among the
        /// rows that are currently generated, then the cell inside that row whose column matches.
        /// </summary>
        public static DataGridCell SelectedDataGridCell(this GanttTable ganttTable)
        {
            // Only rows whose item is an activity view are searched; for any other current item
            // the method returns null.
            var row = ganttTable.CurrentCell.Item as IActivityView;
            if (row != null)
            {
                List<DataGridRow> rows = new List<DataGridRow>();
                // GetChildren fills the list passed by reference with the DataGridRow elements
                // found below the table.
                ganttTable.GetChildren<DataGridRow>(ref rows, false, false);
                // Find returns null if the row is not generated, and then no cell is returned.
                var dataGridRow = rows.Find(r => r.Item == row);
                if (dataGridRow == null)
                {
                    return null;
                }

                List<DataGridCell> cells = new List<DataGridCell>();
                dataGridRow.GetChildren(ref cells, false, false);
                // Returns null when the current column has no generated cell in that row.
                var cell = cells.Find(c => c.Column == ganttTable.CurrentCell.Column);
                return cell;
            }

            return null;
        }

        /// <summary>
        /// Вывод информации о версии приложения
        /// </summary>
        public static void ShowAboutDialog(Window owner = null)
        {
            // имя файла текущей сборки
            string windowsFormsExeFilename = Assembly.GetExecutingAssembly().Location;

            // Создание окна
            AboutWindow aboutBox = new AboutWindow(AboutWindow.Organizations.Elvedex, windowsFormsExeFilename)
            {
                Title = Resources.About + " " + Resources.SYRELIN
            };

            string copyrightYear = DateTime.Today.Year.ToString();
            aboutBox.DataAbout.Copyright = string.Format(Resources.Copyright, copyrightYear);

            aboutBox.Owner = owner;
            // The dialog opens centred on the screen rather than over the owner, even when an
            // owner window is passed.
            aboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            aboutBox.ShowDialog();
        }

        public static void ShowSyrelinSettings(Window owner)
        {
            // The dialog is modal and its result is not used, so any effect of the settings must
            // come from the dialog itself.
            var syrelinSettingsDialog = new SyrelinSettingsDialog { Owner = owner };
            syrelinSettingsDialog.ShowDialog();
        }

        /// <summary>
        /// (Вызов файла справки) Отображает файл справки посредством класса Help библиотеки Windows.Forms
        /// </summary>
        public static void ShowHelp()
        {
            // Help.ShowHelp needs a Forms control with a created handle as its parent, so a hidden
            // form is created here. The help file is SYRELIN.chm, next to the assembly.
            WinForms.Form f = new WinForms.Form();
            f.CreateControl();
            string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SYRELIN.chm");
            WinForms.Help.ShowHelp(f, filePath);
        }

        /// <summary>
        /// По открытию текстового поля -> выделяет весь текст
        /// </summary>
        public static void OnPreparingCellForEdit(FrameworkElement editingElement)
        {
            // Called when a cell switches into edit mode; the editing element may be a container,
            // so its first TextBox descendant is searched for.
            if (editingElement != null)
            {
                TextBox text = editingElement.FindVisualChild<TextBox>();
                if (text != null)
                {
                    // Focus and selection are only applied when the box is not yet focused, so
                    // text already being edited does not have its caret position reset.
                    if (!text.IsFocused)
                    {
                        text.Focus();
                        text.SelectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Нужно или нет переводить ячейку в редактирование по нажатию определенной кнопки
        /// </summary>
        public static bool NeedEditByKeyPressed(Key key)
        {
            // Delete never starts an edit, so the key can be handled elsewhere rather than opening
            // the cell.
            if (key == Key.Delete)
            {
                return false;
            }

            //// Если нажали одну из этих кнопок -> значит эти кнопки не надо отлавливать и выходим из метода, чтобы ячейка вошла в режим редактирования
            if (
                key == Key.Back ||
                key == Key.Space ||
                key == Key.F2 ||
                key >= Key.D0 && key <= Key.D9)
            {
                // Only the top-row digit keys are listed here; numpad digits and other keys fall
                // through to the character check below.
                return true;
            }

            // The key is turned into the character it would type, so letters and symbols are
            // judged by their characters and not by key codes.
            var keyChar = KeyEventUtility.GetCharFromKey(key);

            //// если это функциональный знак типа +=?$... ->
            //// значит этот знак нужно использовать для модификации текста в ячейке
            return char.IsSymbol(keyChar) ||
                   //// если это алфавитная или цифровая клавиша
                   char.IsLetterOrDigit(keyChar);
        }

        /// <summary>
        /// Effort between two moments under a work schedule, signed by direction: the schedule is
        /// always asked with begin before end.
        /// </summary>
        public static TimeSpan GetEffort(DateTime begin, DateTime end, WorkTimeSchedule schedule)
        {
            var negativeDuration = false;
            // For reversed arguments the bounds are swapped and the result negated, so
            // GetEffort(b, a) equals minus GetEffort(a, b).
            if (end < begin)
            {
                var temp = end;
                end = begin;
                begin = temp;

                negativeDuration = true;
            }

            var result = schedule.GetEffort(begin, end, null);

            return negativeDuration ? -result : result;
        }

        public static TimeSpan GetEffort(DateTime begin, DateTime end)
        {
            // Uses the schedule of the global default plan for callers that have no plan-specific
            // schedule.
            return Helper.GetEffort(begin, end, GlobalSettings.DefaultPlanShedule.Schedule);
        }

        /// <summary>
        /// Deep-copies a plan by an XML serialize and deserialize round trip, then gives every task
        /// a new identity and clears its actual progress so the copy starts as a fresh plan.
        /// </summary>
        public static Plan GetPlanCopy(Plan source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            Plan plan;

            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    // Only members that XmlSerializer writes survive the round trip, which is why
                    // PlanInfo and the user and initiator references are set again afterwards.
                    XmlSerializer xmlCompact = new XmlSerializer(typeof(Plan));
                    xmlCompact.Serialize(stream, source);

                    stream.Position = 0;

                    plan = (Plan)xmlCompact.Deserialize(stream);
                    // PlanInfo is assigned from the source, so the copy shares that object with
                    // the original instead of holding its own.
                    plan.PlanInfo = source.PlanInfo;
                }
                catch (Exception ex)
                {
                    // Any serialization failure is reported through the error handler with a
                    // message chosen by ResourceHelper.PlanToProject, and the caller receives null
                    // instead of an exception.
                    ErrorHandler.HandleError(ResourceHelper.PlanToProject(Resources.ErrorCreateCopyPlan, Resources.ErrorCreateCopyPlanNetwork), ex);
                    return null;
                }
            }

            // User objects are looked up again in the resource cache by UserId, so the copy points
            // at the cached resource instances.
            UpdateUserRights(plan.UserRights);

            Data.Helper.DeployPlansTasks(plan);

            // Each task gets a new GUID, and every predecessor reference to its old GUID is
            // rewritten in the same pass so the links between tasks stay intact inside the copy.
            foreach (var task in plan.TaskItems)
            {
                Guid oldGuid = task.GuidId;

                task.GuidId = Guid.NewGuid();

                // PredecessorGuids holds comma-separated entries whose part before the first colon
                // is a task GUID; a task is selected when any such part equals the old GUID as
                // text.
                var relationsWorks = plan.TaskItems.Where(p => p.PredecessorGuids.Split(",").Select(t => t.Split(":").First()).Any(guid => oldGuid.ToString() == guid)).ToList();

                foreach (Work predecessorItem in relationsWorks)
                {
                    // The whole string is searched for the old GUID text and each match is
                    // replaced, so any suffix after the colon in an entry is kept as it is.
                    predecessorItem.PredecessorGuids = new StringBuilder(predecessorItem.PredecessorGuids).Replace(oldGuid.ToString(), task.GuidId.ToString()).ToString();
                }

                // Links to outer tasks and the task info are cleared, so the copied tasks are not
                // tied to the records of the source tasks.
                task.OuterTaskId = null;
                task.OuterTaskToPlanningId = null;
                task.TaskInfo = null;

                UpdateUserRights(task.UserRights);

                // Like the user rights, the initiator is resolved again from the resource cache by
                // InitiatorId.
                task.Iniciator = ResourceCache.GetResourceById(task.InitiatorId);

                // Actual dates, percent complete and actual effort are reset, so every copied task
                // starts with no recorded progress.
                task.RealStartTime = null;
                task.RealEndTime = null;
                task.FirstGivenTaskRealStartTime = null;
                task.ComplitePercent = 0;
                task.RealEffort = null;
            }
            return plan;
        }

        public static void UpdateUserRights(IEnumerable<UserRight> userRights)
        {
            foreach (UserRight right in userRights)
            {
                // Each right's User is replaced by the cached resource with the same UserId; the
                // list itself is neither added to nor removed from.
                right.User = ResourceCache.GetResourceById(right.UserId);
            }
        }

        /// <summary>
        /// Заполняет список указанными идентификаторами плана и всех его подпланов
        /// </summary>
        /// <param name="id">Идентификатор головного плана</param>
        /// <param name="result">Список идентификаторов плана и его подпланов</param>
        public static void FillPlanAndHisSubplanIds(object id, IList<object> result)
        {
            // The new list exists only inside this call, so a caller that passes null sees none of
            // the ids gathered.
            if (result == null)
            {
                result = new List<object>();
            }

            if (id == null)
            {
                return;
            }

            // Plans are looked up only among PlanListViewModel.ActualPlans, matching SaveId with
            // Equals; an id with no loaded plan is not added and its subplans are not followed.
            var plan = PlanListViewModel.ActualPlans.Select(p => p.Model).ToList().FirstOrDefault(p => p.SaveId.Equals(id));

            if (plan != null)
            {
                // The parent id is added before its subplans, so the list is in depth-first order:
                // the root first, then each subplan followed by that subplan's own subplans.
                result.Add(id);

                // A task refers to a subplan through a non-empty SubPlanId; every such id is
                // followed recursively.
                var subplanIds = plan.TaskItems.Where(t => !string.IsNullOrEmpty(t.SubPlanId)).Select(t => t.SubPlanId);

                foreach (var planId in subplanIds)
                {
                    FillPlanAndHisSubplanIds(planId, result);
                }
            }
        }

        /// <summary>
        /// Записать сообщение с указанным именем плана в файл
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="currentPlanName">Имя плана</param>
        public static void Log(string message, string currentPlanName)
        {
            // Each plan gets its own log file in the folder returned by FileLogger.GetLogPath, and
            // the folder is created on first use.
            string path = FileLogger.GetLogPath();

            // если папка не существует, создать её
            var dirInfo = new DirectoryInfo(path);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            // FileMode.Append creates the file if needed and adds to its end, so earlier messages
            // are kept.
            using (var fs = new FileStream(Path.Combine(path, GetFileNameForSave(currentPlanName)), FileMode.Append, FileAccess.Write))
            {
                using (StreamWriter streamWriter = new StreamWriter(fs))
                {
                    // Each line starts with the local time as day, month, two-digit year, hours,
                    // minutes and seconds, followed by the message.
                    streamWriter.WriteLine("{0:dd.MM.yy HH:mm:ss} {1}", DateTime.Now, message);
                }
            }
        }

        /// <summary>
        /// Получить имя файла для сохранения
        /// </summary>
        /// <param name="currentPlanName">Имя плана</param>
        /// <returns>
        /// Полученное имя файла
        /// </returns>
        private static string GetFileNameForSave(string currentPlanName)
        {
            // Messages with a null or empty plan name all go to one shared file.
            if (string.IsNullOrEmpty(currentPlanName))
            {
                return "Other Logs.txt";
            }

            return GetCorrectedPlanName(currentPlanName) + ".txt";
        }

        /// <summary>
        /// Получить корректное имя плана для имени файла
        /// </summary>
        /// <param name="currentPlanName">Имя плана</param>
        /// <returns>
        /// Полученное имя
        /// </returns>
        private static string GetCorrectedPlanName(string currentPlanName)
        {
            string res = currentPlanName;

            // Получить недопустимые символы
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            // Each character that is not allowed in a file name is replaced by an underscore, so
            // the plan name can be used as a file name.
            foreach (char t in invalidFileNameChars)
            {
                res = res.Replace(t, '_');
            }

            const int MaxPossibleFileNameLength = 100;
            if (res.Length > MaxPossibleFileNameLength)
            {
                // Names longer than 100 characters are cut to their first 99 characters.
                res = res.Substring(0, MaxPossibleFileNameLength - 1);
            }

            return res;
        }

        /// <summary>
        /// Sets up five time-scale header tiers for a Gantt chart: fiscal year, a custom quarter
        /// tier, months, weeks and days; the days tier shows the day number on a second line when
        /// isShowDate is true.
        /// </summary>
        public static void InitCustomTimeScaleHeaders(GanttBase ganttBase, bool isShowDate = false)
        {
            var quarterTimeScaleType = new TimeScaleHeaderDefinition
            {
                Name = "Quarter",
                Type = TimeScaleType.Custom,
                CustomTimeScaleTypeHint = new CustomTimeScaleTypeHint(100, TimeScaleType.Months)
            };

            // The quarter tier has no built-in type, so its boundaries and labels come from the
            // two handlers below.
            quarterTimeScaleType.ProvideCustomTimeIntervals += QuarterSemesterHeaderTimeIntervals;
            quarterTimeScaleType.ProvideCustomHeaderText += QuarterSemesterHeaderText;

            var timescales = new TimeScaleHeaderDefinitions
                                    {
                                        new TimeScaleHeaderDefinition { Type = TimeScaleType.FiscalYear },
                                        quarterTimeScaleType,
                                        new TimeScaleHeaderDefinition { Type = TimeScaleType.Months, TextFormat = "Y|MMMM|MMMM" },
                                        new TimeScaleHeaderDefinition { Type = TimeScaleType.Weeks, TextFormat = Resources.WeeksFormat },
                                        new TimeScaleHeaderDefinition { Type = TimeScaleType.Days, TextFormat = isShowDate ? "ddd\nd" : "ddd" }
                                    };

            GanttChartTimeScaleHeaderSettings settings = new GanttChartTimeScaleHeaderSettings(timescales)
            {
                AutoHidingTimeScaleHeaders = true,
                MaximumTimeScaleHeadersCount = GanttChart.MaximumTimeScaleHeadersCount,
                TimeScaleHeaders = timescales,
                TopHeaderMinWidth = 80,
                BottomHeaderMaxWidth = 35
            };

            ganttBase.MinTimeUnitWidthForHeaderVisibility = 19;
            // Assigning BoundGantt is the last step, after the settings and the minimum unit width
            // are ready, and ties the header settings to this chart.
            settings.BoundGantt = ganttBase;
        }

        private static void QuarterSemesterHeaderText(object sender, ProvideCustomHeaderTextEventArgs args)
        {
            args.TooltipText = args.DateTime.Year.ToString();

            // Zero-based quarter index from the month: month 8 gives (8 - 1) / 3 = 2, which is
            // labelled III.
            var quarter = (args.DateTime.Month - 1) / 3;
            switch (quarter)
            {
                case 0:
                    args.Text = "I";
                    break;
                case 1:
                    args.Text = "II";
                    break;
                case 2:
                    args.Text = "III";
                    break;
                case 3:
                    args.Text = "IV";
                    break;
            }
        }

        /// <summary>
        /// Fills the quarter boundaries shown between the view start and end: it starts at the
        /// first quarter start that lies after the start month's quarter, then adds one every three
        /// months.
        /// </summary>
        private static void QuarterSemesterHeaderTimeIntervals(object sender, ProvideCustomTimeIntervalsEventArgs args)
        {
            DateTime currentTime = args.ViewStartTime;

            // A view starting anywhere in January to March gets its first boundary at 1 April of
            // that year; starting in May gives 1 July; starting in November gives 1 January of the
            // next year.
            if (args.ViewStartTime.Month < 4)
            {
                currentTime = new DateTime(currentTime.Year, 4, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            else if (args.ViewStartTime.Month < 7)
            {
                currentTime = new DateTime(currentTime.Year, 7, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            else if (args.ViewStartTime.Month < 10)
            {
                currentTime = new DateTime(currentTime.Year, 10, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            else
            {
                currentTime = new DateTime(currentTime.Year + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }

            // The end is inclusive, so a boundary that falls exactly on ViewEndTime is still
            // added.
            for (var time = currentTime; time <= args.ViewEndTime; time = time.AddMonths(3))
            {
                args.TimeIntervals.Add(time);
            }
        }

        /// <summary>
        /// Finds a column header through the grid template parts named DG_ScrollViewer and
        /// PART_ColumnHeadersPresenter, returning null when either part is missing.
        /// </summary>
        public static DataGridColumnHeader GetColumnHeader(int index, DataGrid dataGrid, Guid guid = new Guid())
        {
            DataGridColumnHeadersPresenter headersPresenter = null;

            var header = dataGrid.Template.FindName("DG_ScrollViewer", dataGrid) as Control;

            if (header != null)
            {
                headersPresenter = header.Template.FindName("PART_ColumnHeadersPresenter", header) as DataGridColumnHeadersPresenter;
            }

            if (headersPresenter == null)
            {
                return null;
            }

            // With guid left at its default value, the header at index is returned directly; it
            // may be null when that header has no generated container.
            if (guid == new Guid())
            {
                return (DataGridColumnHeader)headersPresenter.ItemContainerGenerator.ContainerFromIndex(index);
            }

            // Otherwise the headers from index onwards are searched for the column carrying that
            // guid; if none matches, the first header is returned as a fallback.
            for (int i = index; i < dataGrid.Columns.Count; i++)
            {
                var columnHeader = (DataGridColumnHeader)headersPresenter.ItemContainerGenerator.ContainerFromIndex(i);

                if (columnHeader?.Column?.GetColumnGuid() == guid)
                {
                    return columnHeader;
                }
            }

            return (DataGridColumnHeader)headersPresenter.ItemContainerGenerator.ContainerFromIndex(0);
        }

        /// <summary>
        /// Same lookup as GetColumnHeader, but over the grid's Columns collection; an index outside
        /// the collection makes ElementAt throw.
        /// </summary>
        public static DataGridColumn GetColumn(int index, DataGrid dataGrid, Guid guid = new Guid())
        {
            if (guid == new Guid())
            {
                return dataGrid.Columns.ElementAt(index);
            }

            for (int i = index; i < dataGrid.Columns.Count; i++)
            {
                var column = dataGrid.Columns.ElementAt(i);

                if ((column?.GetColumnGuid() ?? Guid.Empty) == guid)
                {
                    return column;
                }
            }

            // When no column from index onwards carries the guid, the first column is returned as
            // a fallback.
            return dataGrid.Columns.ElementAt(0);
        }

        /// <summary>
        /// Returns true when the selected work's cell in this column has to stay read-only and
        /// false when it may be edited; the checks run in order and the first one that decides
        /// returns.
        /// </summary>
        public static bool GetOldValue(WorkViewModel selectedWork, DataGridColumn column, PlanState planState)
        {
            PlanColumnType columnType = column.GetPlanColumnType();

            // Project activities and read-only works are locked in every column.
            if (selectedWork.IsProjectActivity || selectedWork.IsReadOnly)
            {
                return true;
            }

            //// если Operation name ReadOnly
            if (selectedWork.IsReadOnlyName && columnType == PlanColumnType.Task)
            {
                return true;
            }

            ////Если план не в состоянии черновика то только некоторые поля могут быть открыты для редактирования
            if (planState != PlanState.Planned && !selectedWork.IsUnplannedWork)
            {
                if (columnType == PlanColumnType.Progress && selectedWork.CanEditPercent
                    || columnType == PlanColumnType.RealStartTime && selectedWork.CanEditTimes
                    || columnType == PlanColumnType.RealEndTime && selectedWork.CanEditTimes
                    || columnType == PlanColumnType.RealEffort && selectedWork.CanEditRealEffort)
                {
                    return false;
                }
            }

            // Операции, выпадающие за границу плана можно менять только если открыть Project целиком
            if (planState == PlanState.Planned || selectedWork.IsUnplannedWork)
            {
                if (columnType == PlanColumnType.Progress && selectedWork.CanEditPercent
                    || columnType == PlanColumnType.RealStartTime && selectedWork.CanEditTimes
                    || columnType == PlanColumnType.RealEndTime && selectedWork.CanEditTimes
                    || columnType == PlanColumnType.RealEffort && selectedWork.CanEditRealEffort)
                {
                    return true;
                }
            }

            // Columns that are never editable are checked after the state rules; none of them is
            // among the four actual-value columns handled above.
            if (IsNonEditableColumn(columnType))
            {
                return true;
            }

            ////Если узел дерева выбран для редактирования, то, если это не Project, то ...
            if (selectedWork.IsParent && !selectedWork.IsProjectActivity)
            {
                switch (columnType)
                {
                    ////Start Plan, End Plan, Duration
                    ////Start Earned, End Earned, Duration Earned,
                    case PlanColumnType.StartTime:
                    case PlanColumnType.EndTime:
                    case PlanColumnType.Duration:
                    case PlanColumnType.RealStartTime:
                    case PlanColumnType.RealEndTime:
                    case PlanColumnType.RealEffort:
                    case PlanColumnType.EarnedStart:
                    case PlanColumnType.EarnedEnd:
                    case PlanColumnType.EarnedDuration:
                    case PlanColumnType.Effort:
                    case PlanColumnType.IR:
                    case PlanColumnType.IRDAsDuration:
                    ////float
                    case PlanColumnType.Float:
                    //// ресурсы показывают только для конечных операций
                    case PlanColumnType.Resource:
                    ////% Выполнения для плана
                    case PlanColumnType.Progress:
                    ////затраты 
                    case PlanColumnType.Cost:
                    case PlanColumnType.RealCost:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The initiator, sub-status, status, resource full name and number columns are locked for
        /// every work and in every plan state.
        /// </summary>
        private static bool IsNonEditableColumn(PlanColumnType columnType)
        {
            switch (columnType)
            {
                case PlanColumnType.InitiatorFullName:
                case PlanColumnType.SubStatus:
                case PlanColumnType.Status:
                case PlanColumnType.ResourceFullName:
                case PlanColumnType.Number:
                    return true;
                default:
                    return false;
            }
        }
    }
}
