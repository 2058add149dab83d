/*
 * Saves and restores the distinct-value filters of a Telerik grid and carries them as text. Save
 * reads each column filter descriptor into a FilterSetting, which holds the column unique name and
 * the selected values. Serialize turns the settings into XML, encodes it as UTF-16 bytes and
 * returns Base64, and Deserialize reverses those steps. Load then adds the stored values back to
 * the matching columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Elvedex.SYRELIN.Controls
{
    [Serializable]
    public class FilterSetting
    {
        public string ColumnUniqueName { get; set; }
        /// <summary>
        /// This is a public field, so XmlSerializer writes it alongside the properties. The list
        /// starts empty so values can be appended directly.
        /// </summary>
        public List<object> SelectedDistinctValues = new List<object>();
    }

    [Serializable]
    public class GridViewSettings
    {
        public List<FilterSetting> FiltersSettings { get; set; }

        public void Save(GridViewDataControl grid)
        {
            FiltersSettings = SaveColumnFilters(grid).ToList();
        }

        public void Load(GridViewDataControl grid)
        {
            // FiltersSettings must be set, by Save or by Deserialize, before this runs; a null
            // list makes the loop in LoadColumnFilters throw.
            LoadColumnFilters(grid, FiltersSettings);
        }

        public static string Serialize(GridViewSettings settings)
        {
            var result = string.Empty;

            if (settings != null)
            {
                var serializer = new XmlSerializer(typeof(GridViewSettings));
                var sb = new StringWriter();

                using (var writer = XmlWriter.Create(sb))
                {
                    serializer.Serialize(writer, settings);
                    result = sb.ToString();
                }
            }

            // A null settings object yields the Base64 of an empty string, which is itself empty,
            // and Deserialize maps that back to null.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(result));
        }

        public static GridViewSettings Deserialize(string serializedValue)
        {
            GridViewSettings result = null;
            var xmlStrign = Encoding.Unicode.GetString(Convert.FromBase64String(serializedValue));

            if (!string.IsNullOrEmpty(xmlStrign))
            {
                using (StringReader sr = new StringReader(xmlStrign))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(GridViewSettings));
                    result = (GridViewSettings)serializer.Deserialize(sr);
                }
            }
            return result;
        }

        private static IEnumerable<FilterSetting> SaveColumnFilters(GridViewDataControl grid)
        {
            var columnFilterDescriptor = new List<FilterSetting>();

            foreach (var filterDescriptor in grid.FilterDescriptors)
            {
                var descriptor = filterDescriptor as IColumnFilterDescriptor;
                // Only column distinct-value filters are kept; any other descriptor in the
                // collection is skipped.
                if (descriptor != null)
                {
                    var settingDescriptior = new FilterSetting { ColumnUniqueName = descriptor.Column.UniqueName  };
                    settingDescriptior.SelectedDistinctValues.AddRange(descriptor.DistinctFilter.DistinctValues);
                    columnFilterDescriptor.Add(settingDescriptior);
                }
            }
            return columnFilterDescriptor;
        }

        private static void LoadColumnFilters(GridViewDataControl grid, IEnumerable<FilterSetting> settings)
        {
            // Notifications are held off while values are added, so the grid sees one change
            // instead of one per value. Values are added to each column's existing selection
            // rather than replacing it.
            grid.FilterDescriptors.SuspendNotifications();

            foreach(var setting in settings)
            {
                var columnFilter = grid.Columns[setting.ColumnUniqueName].ColumnFilterDescriptor;
                
                foreach (var value in setting.SelectedDistinctValues)
                {
                    columnFilter.DistinctFilter.AddDistinctValue(value);
                }
            }

            grid.FilterDescriptors.ResumeNotifications();
        }
    }
}
