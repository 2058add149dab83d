// Stand-in for FastReport (report pages and bands): plain holders of names, heights and the data a band shows.
using System.Collections.Generic;

namespace FastReport
{
    /// <summary>A named part of a report.</summary>
    public abstract class ReportComponent
    {
        private static readonly Dictionary<string, int> _counters = new Dictionary<string, int>();

        public string Name { get; set; }

        /// <summary>Names the component after its type with the next free number, e.g. DataBand1, DataBand2.</summary>
        public void CreateUniqueName()
        {
            var baseName = GetType().Name;
            lock (_counters)
            {
                int count;
                _counters.TryGetValue(baseName, out count);
                _counters[baseName] = ++count;
                Name = baseName + count;
            }
        }
    }

    public class ReportPage : ReportComponent
    {
        public ReportTitleBand ReportTitle { get; set; }

        public PageHeaderBand PageHeader { get; set; }

        public PageFooterBand PageFooter { get; set; }

        /// <summary>The page's other bands, in order.</summary>
        public List<BandBase> Bands { get; } = new List<BandBase>();
    }

    public abstract class BandBase : ReportComponent
    {
        /// <summary>Height in pixels (see Utils.Units).</summary>
        public float Height { get; set; }
    }

    public class ReportTitleBand : BandBase
    {
    }

    public class PageHeaderBand : BandBase
    {
    }

    public class PageFooterBand : BandBase
    {
    }

    /// <summary>A band repeated for each row of its data source.</summary>
    public class DataBand : BandBase
    {
        public ReportDataSource DataSource { get; set; }
    }
}
