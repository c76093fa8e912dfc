using System.Windows;
using System.Windows.Media;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// <c>Stroke</c> Represents a color smudge to draw on the visual display. Used in drawing color sketch.
    /// </summary>
    public class Stroke : Torritix.QuickConnect.UI.UICommon.MVVMCommon.Notifier
    {
        /// <summary>
        /// Both points start at (0,0) until they are set.
        /// </summary>
        Point
            _p1 = new Point(),
            _p2 = new Point();

        Brush _fillBrush;
        /// <summary>
        /// Property fillBrush.
        /// Gets or sets the color.
        /// </summary>
        public Brush FillBrush
        {
            get { return _fillBrush; }
            // Every setter raises a change notification with the property name, so bound views
            // redraw when any of them changes.
            set { _fillBrush = value; Notify("FillBrush"); }
        }

        /// <summary>
        /// Property P1.
        /// Gets or sets the first point.
        /// </summary>
        public Point P1
        {
            get { return _p1; }
            set { _p1 = value; Notify("P1"); }
        }

        /// <summary>
        /// Property P2.
        /// Gets or sets the second point.
        /// </summary>
        public Point P2
        {
            get { return _p2; }
            set { _p2 = value; Notify("P2"); }
        }

        /// <summary>
        /// Sets the new brush.
        /// </summary>
        /// <param name="newBrush">The new brush.</param>
        public void SetNewBrush(Brush newBrush)
        {
            FillBrush = newBrush;
        }

        /// <summary>
        /// Sets the new opacity.
        /// </summary>
        /// <param name="opacity">The new opacity.</param>
        public void SetNewOpacity(double opacity)
        {
            // The current colour is copied into a new brush rather than changing the existing one.
            // This assumes FillBrush is a SolidColorBrush.
            var clr = (FillBrush as SolidColorBrush).Color;
            // Assigning through FillBrush raises the change notification. Opacity is set on the
            // brush, so the colour's own alpha is kept.
            FillBrush = new SolidColorBrush(clr)
            {
                Opacity = opacity
            };
        }
    }

}
