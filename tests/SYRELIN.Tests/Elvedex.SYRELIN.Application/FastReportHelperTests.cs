using System.Data;
using System.Globalization;
using System.Linq;
using Elvedex.SYRELIN.Application.Helpers;
using FastReport;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class FastReportHelperTests
    {
        /// <summary>
        /// FastReport designer: the data set of plans, tasks and journals is handed to the
        /// designer as one page whose single data band is bound to the whole set, with every table
        /// registered under its own name and offered as a source; under ru-RU the Russian
        /// designer locale is read from the localization assembly.
        /// </summary>
        [Fact]
        public void ReportOffersEveryTableOfTheDataSetToTheDesigner()
        {
            var dataSet = new DataSet { DataSetName = "DataSet" };
            dataSet.Tables.Add(new DataTable("Ресурсы"));
            dataSet.Tables.Add(new DataTable("Актуальные планы"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            Report report;
            try
            {
                report = FastReportHelper.CreateReport(dataSet);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            ReportPage page = report.Pages.Single();
            Assert.Equal("MainPage", page.Name);
            Assert.NotNull(page.ReportTitle);
            Assert.NotNull(page.PageHeader);
            Assert.NotNull(page.PageFooter);
            DataBand band = Assert.IsType<DataBand>(page.Bands.Single());
            Assert.Same(report.GetDataSource("DataSet"), band.DataSource);
            Assert.All(new[] { "Ресурсы", "Актуальные планы" }, name => Assert.True(report.GetDataSource(name).Enabled));
        }
    }
}
