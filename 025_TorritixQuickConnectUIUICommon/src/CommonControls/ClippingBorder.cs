/*
 * Clips a Border's child to a rounded rectangle so content does not spill past rounded corners.
 * The clip is rebuilt on each measure pass from the top-left corner radius alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public class ClippingBorder : Border
    {
        #region Fields

        public bool UseAllAvailableSpace = true;

        #endregion Fields

        #region Methods

        /// <summary>
        /// The clip is inset one unit on each side, so a 100 by 40 size gives a rect at (1,1) sized
        /// 98 by 38. Math.Max keeps sizes below 2 from going negative. The base desired size is
        /// returned either way.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size resizedSize = base.MeasureOverride(availableSize);

            if (Child == null)
            {
                return resizedSize;
            }

            Size resizedSizeToUse = UseAllAvailableSpace ? availableSize : resizedSize;

            if (CornerRadius.TopLeft > 0)
            {
                RectangleGeometry geometry = new RectangleGeometry() { RadiusX = CornerRadius.TopLeft, RadiusY = CornerRadius.TopLeft };

                geometry.Rect = new Rect(new Point(1, 1), new Size(Math.Max(0, resizedSizeToUse.Width - 2), Math.Max(0, resizedSizeToUse.Height - 2)));

                Child.Clip = geometry;
            }
            else
            {
                Child.Clip = null;
            }

            return resizedSize;
        }

        #endregion Methods
    }
}
