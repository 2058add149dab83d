/*
 * Interpolator subclass fed with exactly two pairs from two points through SetData, each point's X
 * as key and Y as value.
 */
using System.Windows;

namespace Elvedex.Common.WpfTools
{
    public class InterpolatorEx:Interpolator
    {
        public InterpolatorEx(Point firstPoint, Point secondPoint)
        {
            SetData(new[]
            {
                new System.Collections.Generic.KeyValuePair<double, double>(firstPoint.X, firstPoint.Y),
                new System.Collections.Generic.KeyValuePair<double, double>(secondPoint.X, secondPoint.Y)
            });
        }
    }
}
