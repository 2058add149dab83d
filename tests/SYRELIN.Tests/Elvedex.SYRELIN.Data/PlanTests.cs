/*
 * Checks that when a Plan is collected without Dispose, its TaskItems list stays whole for any
 * code still holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.Data
{
    public class PlanTests
    {
        [Fact]
        public void TasksOfAPlanDroppedWithoutDisposeStayInTheirList()
        {
            IList<Work> tasks = TasksOfADroppedPlan();

            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.Equal(new[] { "Обмер", "Проект" }, tasks.Select(w => w.TaskName));
        }

        /// <summary>
        /// NoInlining keeps the plan in its own frame, so after the return only the list is
        /// referenced and GC.Collect can reclaim the plan and run any finalizer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IList<Work> TasksOfADroppedPlan()
        {
            var plan = new Plan { ProjectName = "Реконструкция" };
            plan.TaskItems.Add(new Work { TaskName = "Обмер", SortOrder = 1 });
            plan.TaskItems.Add(new Work { TaskName = "Проект", SortOrder = 2 });
            return plan.TaskItems;
        }
    }
}
