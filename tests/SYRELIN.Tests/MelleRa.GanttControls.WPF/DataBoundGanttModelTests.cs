/*
 * Checks that a dependency lag of 1.5 hours written into an activity's predecessor string under
 * ru-RU, where the decimal separator is a comma, parses back to the same id and lag with an empty
 * error.
 */
using System;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using Xunit;

namespace SYRELIN.Tests.GanttControls
{
    public class DataBoundGanttModelTests
    {
        [Fact]
        public void AFractionalLagReadsBackWholeWhereTheDecimalSeparatorIsAComma()
        {
            var culture = CultureInfo.CurrentCulture;
            // The current culture is switched for the test and restored in the finally block, so
            // other tests keep their own culture.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                var model = new SimpleGanttModel();
                var a = model.CreateNewActivity(null);
                var b = model.CreateNewActivity(null);
                model.CreateNewDependency(a, b, DependencyType.FinishToStart, TimeSpan.FromHours(1.5));

                // The string is the one the model itself wrote for b, so writing and reading must
                // agree under the comma culture.
                DataBoundGanttModel.ProcessPredecessorString(b.PredecessorIndexString, model.LagStringUnitsInHours, out var ids, out _, out var lags, out var error);

                Assert.Equal(new[] { a.ID }, ids);
                Assert.Equal(new[] { TimeSpan.FromHours(1.5) }, lags);
                Assert.Equal(string.Empty, error);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
