/*
 * Converts a polyline's points into only the arrowhead at its end, pointing along the last
 * segment, using PointsToArrowLinePathConverter.DrawArrow. A null value, fewer than two points or
 * an empty result gives Geometry.Empty. The arrowhead is frozen when possible, which makes it
 * immutable and usable from other threads.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    internal class PointsToArrowGeometryConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PointCollection points = value as PointCollection;
            if (points == null)
            {
                return Geometry.Empty;
            }

            Geometry geometry = null;
            if (points.Count > 1)
            {
                Point p1 = points[points.Count - 1 - 1];
                Point p2 = points[points.Count - 1];
                geometry = PointsToArrowLinePathConverter.DrawArrow(p1, p2);
                if (geometry.CanFreeze)
                    geometry.Freeze();
            }

            if (geometry == null || geometry.IsEmpty())
            {
                return Geometry.Empty;
            }

            return geometry;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
