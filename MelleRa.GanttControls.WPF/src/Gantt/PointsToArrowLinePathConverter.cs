/*
 * Builds line-with-arrow geometry: Convert draws a polyline through all the points and adds a
 * filled triangle at the last point, pointing along the last segment. The small Vector struct
 * supplies the vector maths, and inside this namespace the name Vector refers to it rather than to
 * System.Windows.Vector. PointsToArrowGeometryConverter calls DrawArrow directly to get the
 * arrowhead alone.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    internal struct Vector
    {
        internal double _x;
        internal double _y;

        public Vector(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public Vector(Point pt) : this(pt.X, pt.Y) { }

        public double Length
        {
            get
            {
                return Math.Sqrt(_x * _x + _y * _y);
            }
        }

        /// <summary>
        /// Dividing by the larger absolute component before taking the length keeps the squares in
        /// Length from overflowing. For (3, 4) this gives (0.75, 1), length 1.25, and then (0.6,
        /// 0.8). A zero vector has no direction, so the two points given to the arrow helpers need
        /// to differ.
        /// </summary>
        public void Normalize()
        {
            // Avoid overflow
            this = this / Math.Max(Math.Abs(_x), Math.Abs(_y));

            // Normalize
            this = this / Length;
        }

        public static Vector operator /(Vector vector, double scalar)
        {
            return (vector * (1.0 / scalar));
        }

        public static Vector operator *(Vector vector, double scalar)
        {
            return new Vector(vector._x * scalar, vector._y * scalar);
        }

        public static explicit operator Point(Vector vector)
        {
            return new Point(vector._x, vector._y);
        }

        /// <summary>
        /// The vector is transformed as a point, so any matrix offset would also be added; the
        /// rotation matrices built here have none.
        /// </summary>
        public static Vector operator *(Vector vector, Matrix matrix)
        {
            return new Vector(matrix.Transform((Point)vector));
        }

        public static Point operator +(Vector vector, Point point)
        {
            return new Point(point.X + vector._x, point.Y + vector._y);
        }

        public static Point operator +(Point point, Vector vector)
        {
            return vector + point;
        }
    }

    internal class PointsToArrowLinePathConverter : IValueConverter
    {
        #region Fields
        /// <summary>
        /// The arrowhead's side length in device-independent units, and the angle in degrees
        /// between the line and each side.
        /// </summary>
        private const int ArrowSize = 6;
        private const double ArrowAngle = 22.5;
        #endregion

        #region IValueConverter Members
        /// <summary>
        /// Fewer than two points gives Geometry.Empty; otherwise the line and the arrowhead are
        /// grouped, and the group is frozen when possible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PointCollection points = value as PointCollection;
            if (points == null) { return Geometry.Empty; }

            Geometry geometry = null;
            if (points.Count > 1)
            {
                GeometryGroup group = new GeometryGroup();

                StreamGeometry line = DrawPolyline(points);
                group.Children.Add(line);

                Point p1 = points[points.Count - 1 - 1];
                Point p2 = points[points.Count - 1];
                StreamGeometry arrow = DrawArrow(p1, p2);
                group.Children.Add(arrow);

                geometry = group;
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

        /// <summary>
        /// The same triangle as DrawArrow, returned as a closed, filled PathFigure for callers that
        /// assemble their own path geometry.
        /// </summary>
        public static PathFigure GetArrowPathFigure(Point p1, Point p2)
        {
            PathFigure figure = new PathFigure();

            PolyLineSegment seg = new PolyLineSegment();

            Vector v = new Vector(p1.X - p2.X, p1.Y - p2.Y);
            v.Normalize();
            v *= ArrowSize;

            Matrix matrix = new Matrix();
            MatrixRotate(ref matrix, ArrowAngle);
            figure.StartPoint = p2 + v * matrix;
            seg.Points.Add(p2);
            matrix = new Matrix();
            MatrixRotate(ref matrix, -ArrowAngle);
            seg.Points.Add(p2 + v * matrix);

            figure.Segments.Add(seg);

            figure.IsClosed = true;

            figure.IsFilled = true;

            return figure;
        }

        public static StreamGeometry DrawLine(Point p1, Point p2)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(p1, true, false);
                ctx.LineTo(p2, true, false);
            }
            return geometry;
        }

        /// <summary>
        /// points must hold at least one point because the figure starts at points[0]; the rest are
        /// added as a single PolyLineTo.
        /// </summary>
        public static StreamGeometry DrawPolyline(PointCollection points)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(points[0], true, false);
                if (points.Count > 1)
                {
                    PointCollection tempPoints = new PointCollection();
                    for (int i = 1; i < points.Count; i++)
                    {
                        tempPoints.Add(points[i]);
                    }
                    ctx.PolyLineTo(tempPoints, true, false);
                }
            }
            return geometry;
        }

        /// <summary>
        /// v points from the tip p2 back toward p1 and is scaled to ArrowSize; rotating it by plus
        /// and minus ArrowAngle and adding p2 gives the two barbs. For p1 (0, 0) and p2 (10, 0), v
        /// is (-6, 0) and the barbs are about (4.46, -2.30) and (4.46, 2.30). The figure runs barb,
        /// tip, barb and is filled and closed into a triangle.
        /// </summary>
        public static StreamGeometry DrawArrow(Point p1, Point p2)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                Matrix matrix = new Matrix();

                // arrow
                Vector v = new Vector(p1.X - p2.X, p1.Y - p2.Y);
                v.Normalize();
                v *= ArrowSize;

                MatrixRotate(ref matrix, ArrowAngle);
                ctx.BeginFigure(p2 + v * matrix, true, true);
                matrix = new Matrix();
                MatrixRotate(ref matrix, -ArrowAngle);
                ctx.LineTo(p2, true, false);
                ctx.LineTo(p2 + v * matrix, true, false);
            }
            return geometry;
        }

        /// <summary>
        /// Writes only the rotation part and leaves the offsets untouched, so Transform maps (x, y)
        /// to (x cos - y sin, x sin + y cos); the angle is first reduced modulo 360 and converted
        /// to radians.
        /// </summary>
        private static void MatrixRotate(ref Matrix matrix, double angle)
        {
            angle %= 360.0;
            angle *= Math.PI / 180.0;
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            matrix.M11 = cos;
            matrix.M12 = sin;
            matrix.M21 = -sin;
            matrix.M22 = cos;
        }
    }
}
