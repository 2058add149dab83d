// Stand-in for FastReport (Report): holds the pages and registered data of a report; Design shows them in a plain window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FastReport
{
    /// <summary>A report: its pages and the data sources registered for it, found by name.</summary>
    public class Report : IDisposable
    {
        private readonly Dictionary<string, ReportDataSource> _dataSources = new Dictionary<string, ReportDataSource>();

        public List<ReportPage> Pages { get; } = new List<ReportPage>();

        /// <summary>The report's direct children, which are its pages.</summary>
        public IList ChildObjects
        {
            get { return Pages; }
        }

        /// <summary>Registers the data set under its DataSetName.</summary>
        public void RegisterData(DataSet dataSet)
        {
            _dataSources[dataSet.DataSetName] = new ReportDataSource(dataSet.DataSetName, dataSet);
        }

        public void RegisterData(DataTable table, string name)
        {
            _dataSources[name] = new ReportDataSource(name, table);
        }

        /// <returns>The source registered under the name, or null.</returns>
        public ReportDataSource GetDataSource(string name)
        {
            ReportDataSource dataSource;
            return _dataSources.TryGetValue(name, out dataSource) ? dataSource : null;
        }

        /// <summary>Shows the report's pages and enabled data sources in a modal window; no designer stands behind it.</summary>
        public void Design()
        {
            var list = new ListBox();
            foreach (var page in Pages)
                list.Items.Add(page.Name);
            foreach (var dataSource in _dataSources.Values.Where(x => x.Enabled))
                list.Items.Add(dataSource.Name + (dataSource.Data is DataTable table ? " (" + table.Rows.Count + ")" : string.Empty));

            new Window { Title = "Report", Content = list, Width = 400, Height = 500 }.ShowDialog();
        }

        /// <summary>Drops the pages and the registered data.</summary>
        public void Clear()
        {
            Pages.Clear();
            _dataSources.Clear();
        }

        /// <summary>A report has no parent to be removed from, so it only lets go of what it holds.</summary>
        public void Delete()
        {
            Clear();
        }

        public void Dispose()
        {
            Clear();
        }
    }

    /// <summary>Data registered in a report under a name; the designer offers it only when enabled.</summary>
    public class ReportDataSource
    {
        public ReportDataSource(string name, object data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public object Data { get; }

        public bool Enabled { get; set; }
    }
}
