/*
 * Draws slider ticks only for Left or Right placement: a full-width line at each end of the track
 * plus evenly spaced ticks between them, while Top and Bottom placement draw nothing. OnRender
 * maps Minimum to Maximum onto the control height minus ReservedSpace, leaving half the reserved
 * space above and below. Values run upward from the bottom unless IsDirectionReversed is set. When
 * SnapsToDevicePixels is on, each drawn line position is also recorded as a snapping guideline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary> Copy of System.Windows.Controls.Primitives.TickBar without few lines of code. </summary>
    internal class QcTickBar : TickBar
    {
        /// <section> Copy of System.Windows.Controls.Primitives.TickBar.OnRender without few lines of code. </section>
        protected override void OnRender(DrawingContext dc)
        {
            Size size = new Size(ActualWidth, ActualHeight);
            // This is the value range being mapped; when Maximum equals Minimum it is zero, so the
            // tick loop below draws no intermediate ticks.
            double dTickFrequency = Maximum - Minimum;
            double dMin = 0.0;
            double sy = 1, y = 1, x = 0.0;
            Point pnt1 = new Point(0, 0);
            Point pnt2 = new Point(0, 0);

            double reservedSpaceHalf = ReservedSpace * 0.5;

            switch (Placement)
            {
                case TickBarPlacement.Left:
                    {
                        // The usable length is the height minus ReservedSpace, floored at 0; pnt1
                        // (bottom) and pnt2 (top) are then inset by half the reserved space.
                        size.Height = size.Height > ReservedSpace ? size.Height - ReservedSpace : 0.0;
                        // A negative width makes ticks run leftward from the right edge, while
                        // Right placement draws from x = 0 to the right.
                        dMin = -size.Width;

                        //Work on zero being at te top of winform window
                        pnt1 = new Point(size.Width + x, size.Height + reservedSpaceHalf);
                        pnt2 = new Point(size.Width + x, reservedSpaceHalf);

                        // Pixels per value unit, negated so larger values sit higher; for example,
                        // a range of 0 to 10 over a height of 100 gives y = -10.
                        y = size.Height / dTickFrequency;
                        y *= -1;

                        sy = -1;

                        break;
                    }
                case TickBarPlacement.Right:
                    {
                        x *= -1;
                        size.Height = size.Height > ReservedSpace ? size.Height - ReservedSpace : 0.0;
                        dMin = size.Width;

                        //Work on zero being at te top of winform window
                        pnt1 = new Point(x, size.Height + reservedSpaceHalf);
                        pnt2 = new Point(x, reservedSpaceHalf);

                        y = size.Height / dTickFrequency;
                        y *= -1;

                        sy = -1;

                        break;
                    }
                case TickBarPlacement.Top:
                    {
                        return;
                    }
                default:
                    return;
            }

            // Reversing swaps the end points and flips the sign, so the minimum is drawn at the
            // top.
            if (IsDirectionReversed)
            {
                sy = -sy;
                y *= -1;

                Point p = pnt1;
                pnt1 = pnt2;
                pnt2 = p;
            }

            Pen pen = new Pen(Fill, 1.0d);

            bool snapsToDevicePixels = SnapsToDevicePixels;
            DoubleCollection actualXTicks =
                snapsToDevicePixels ? new DoubleCollection() : null;
            DoubleCollection actualYTicks =
                snapsToDevicePixels ? new DoubleCollection() : null;

            if (Placement == TickBarPlacement.Left ||
                Placement == TickBarPlacement.Right)
            {
                double tf = TickFrequency;
                if (tf > 0.0)
                {
                    // Raises the frequency so ticks are at least one pixel apart: a range of 100
                    // over a height of 50 gives dStep 2, so a TickFrequency of 1 becomes 2.
                    double dStep = (Maximum - Minimum) / size.Height;
                    if (tf < dStep)
                        tf = dStep;
                }

                dc.DrawLine(pen, pnt1, new Point(pnt1.X + dMin, pnt1.Y));
                dc.DrawLine(pen,
                            new Point(pnt1.X, pnt2.Y),
                            new Point(pnt1.X + dMin, pnt2.Y));
                if (snapsToDevicePixels)
                {
                    actualXTicks.Add(pnt1.X);
                    // Each guideline sits 0.5 above its line, at the top edge of the one-unit pen
                    // stroke, so the stroke aligns to device pixels.
                    actualYTicks.Add(pnt1.Y - 0.5);

                    actualXTicks.Add(pnt1.X + dMin);
                    actualYTicks.Add(pnt2.Y - 0.5);

                    actualXTicks.Add(pnt1.X + dMin);
                }

                if (tf > 0.0)
                {
                    double df = tf;
                    while (df < dTickFrequency)
                    {
                        // Continuing the example with TickFrequency 2 and no reserved space, df =
                        // 2, 4, 6, 8 gives dY = 80, 60, 40, 20; df = 10 ends the loop because the
                        // end lines are already drawn.
                        double dY = df * y + pnt1.Y;
                        dc.DrawLine(pen,
                                    new Point(pnt1.X, dY),
                                    new Point(pnt1.X + dMin, dY));
                        if (snapsToDevicePixels)
                            actualYTicks.Add(dY - 0.5);
                        df += tf;
                    }
                }

            }
            if (snapsToDevicePixels)
            {
                actualXTicks.Add(ActualWidth);

                actualYTicks.Add(ActualHeight);

                this.VisualXSnappingGuidelines = actualXTicks;
                this.VisualYSnappingGuidelines = actualYTicks;
            }
        }
    }
}
