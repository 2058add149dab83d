/*
 * Turns a GanttPrintVisuals source into a sequence of page elements for printing. Each step of the
 * enumerator asks the print visuals for the page at the current index, renders it into a bitmap of
 * the page size and returns that image inside a fixed-size Canvas. Enumeration ends only when the
 * print visuals report that the last page has been printed, because the enumerator keeps no page
 * count of its own. The list holds one enumerator created in its constructor and hands out that
 * same instance each time, so it can be walked only once.
 */
using MelleRa.Windows.Controls.Gantt.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class GanttVisualsList : IEnumerable<UIElement>
    {
        public class VisualsEnumerator : IEnumerator<UIElement>, IDisposable, IEnumerator
        {
            /// <summary>
            /// -1 means no page has been requested yet, and Current returns null in that state.
            /// </summary>
            private int curIndex = -1;
            private GanttPrintVisuals _visuals;
            private double _printableWidth;
            private double _printableHeight;

            public VisualsEnumerator(GanttPrintVisuals visuals, double printableWidth, double printableHeight)
            {
                this._visuals = visuals;
                this._printableHeight = printableHeight;
                this._printableWidth = printableWidth;
            }

            #region IEnumerator<UIElement> Members
            public UIElement Current
            {
                get
                {
                    if (curIndex == -1)
                    {
                        return null;
                    }
                    // Page sizes are rounded up to whole pixels, so a width of 793.7 becomes 794.
                    int width = (int)Math.Ceiling(_visuals.PageSize.Width);
                    int height = (int)Math.Ceiling(_visuals.PageSize.Height);

                    var currentVisual = _visuals.GetVisual(curIndex, _printableWidth, _printableHeight);
                    // At 96 dpi one pixel equals one device-independent unit, so the bitmap covers
                    // exactly the rounded page size.
                    RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                    bitmap.Render(currentVisual);

                    WriteableBitmap wbmp = new WriteableBitmap(bitmap);

                    Canvas outVisual = new Canvas() { 
                        Children = 
                        { 
                            new Image() { Source = wbmp, 
                                MaxWidth = width, 
                                MaxHeight = height, 
                                Stretch = Stretch.None } }
                    };

                    // Measuring with the page size and then fixing Width and Height gives the
                    // canvas its page dimensions before it is handed to the caller.
                    outVisual.Measure(new Size(width, height));
                    outVisual.Width = width;
                    outVisual.Height = height;

                    return outVisual;
                }
            }
            #endregion
            #region IDisposable Members
            public void Dispose()
            {
                _visuals = null;
            }
            #endregion
            #region IEnumerator Members
            object IEnumerator.Current
            {
                get { return Current; }
            }
            public bool MoveNext()
            {
                if (!_visuals.IsLastPagePrinted)
                {
                    curIndex++;
                    return true;
                }
                else return false;
            }

            public void Reset()
            {
                // Reset does nothing before the first MoveNext and throws once enumeration has
                // started.
                if (curIndex != -1)
                {
                    throw new System.Exception("Cannot Reset the VisualsEnumerator after enumeration has begun.");
                }
            }
            #endregion
        }

        private VisualsEnumerator enumerator;

        public GanttVisualsList(GanttPrintVisuals visuals, double printableWidth, double printableHeight)
        {
            enumerator = new VisualsEnumerator(visuals, printableWidth, printableHeight);
        }

        public IEnumerator<UIElement> GetEnumerator()
        {
            return enumerator;
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return enumerator;
        }
    }

}
