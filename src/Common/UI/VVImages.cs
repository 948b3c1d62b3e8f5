/*
 * Supplies resized copies of the add-in's bitmap resources, and greyscale versions of some of
 * them. GetIcon scales a bitmap to a square of the given size, 14 pixels by default, or to an
 * explicit width and height. The operator icons use 28 by 14. Every property builds a new Bitmap
 * each time it is read, so the caller owns the result and must dispose it. ApplyGrayscale draws
 * its source through a colour matrix onto a new bitmap of the same size.
 */
using System.Drawing;
using System.Drawing.Imaging;
using IxreLio.Properties;

namespace IxreLio.Common.UI
{
    internal class VVImages : Resources
    {
        private const int IconSize = 14;
        public static Bitmap ApplyGrayscale(Bitmap b)
        {
            Bitmap bitmapRet = new Bitmap(b.Width, b.Height);

            using (Graphics g = Graphics.FromImage(bitmapRet))
            {
                // The rows are the input red, green, blue, alpha and constant term. Each output
                // colour channel becomes 0.3R + 0.59G + 0.11B, the common luminance weights, and
                // alpha passes through unchanged. For example, pure red (255, 0, 0) becomes about
                // 76 in all three channels.
                ColorMatrix colorMatrix = new ColorMatrix(new float[][]
                    {
                         new float[] {.3f, .3f, .3f, 0, 0},
                         new float[] {.59f, .59f, .59f, 0, 0},
                         new float[] {.11f, .11f, .11f, 0, 0},
                         new float[] {0, 0, 0, 1, 0},
                         new float[] {0, 0, 0, 0, 1}
                    });

                using (ImageAttributes attributes = new ImageAttributes())
                {
                    attributes.SetColorMatrix(colorMatrix);

                    // The destination and source rectangles have the same size, so the image is
                    // not scaled and only the colour transform applies.
                    g.DrawImage(b, new Rectangle(0, 0, b.Width, b.Height),
                                0, 0, b.Width, b.Height,
                                GraphicsUnit.Pixel, attributes);
                }
            }
            return bitmapRet;
        }
        /// <summary>
        /// new Bitmap(image, size) stretches the whole image to the requested size, so a source
        /// with a different aspect ratio is distorted.
        /// </summary>
        public static Bitmap GetIcon(Bitmap b, int size = IconSize) { return new Bitmap(b, new Size(size, size)); }
        public static Bitmap GetIcon(Bitmap b, int width, int height) { return new Bitmap(b, new Size(width, height)); }

        public static Bitmap GoToExcelSourceIcon => GetIcon(Resources.GotoExcelSource, 21);

        public static Bitmap LinkInfoIcon => GetIcon(Resources.LinkInfo, 21);
        /// <summary>
        /// The resized colour icon is disposed once its grey copy exists; the returned bitmap does
        /// not depend on it.
        /// </summary>
        public static Bitmap LinkInfoIconGrayscale { get { using (Bitmap icon = LinkInfoIcon) { return ApplyGrayscale(icon); } } }

        public static Bitmap ReleasePPTIcon => GetIcon(Resources.ReleasePPT, 21);
        public static Bitmap ReleaseWordIcon => GetIcon(Resources.ReleaseWord, 21);

        public static Bitmap ReconnectLinksIcon => GetIcon(Resources.ReconnectLink, 21);

        public static Bitmap FormulaIcon => GetIcon(Resources.Formula, IconSize);
        public static Bitmap FormulaArgumentIcon => GetIcon(Resources.FormulaArgument, IconSize);
        public static Bitmap RangeIcon => GetIcon(Resources.Range, IconSize);
        public static Bitmap CellIcon => GetIcon(Resources.SingleCell, IconSize);
        public static Bitmap ChartIcon => GetIcon(Resources.Chart, IconSize);
        /// <summary>
        /// The operator icons are twice as wide as they are tall, unlike the square icons around
        /// them.
        /// </summary>
        public static Bitmap OperatorAndIcon => GetIcon(Resources.OperatorAnd, 28, IconSize);
        public static Bitmap OperatorPowerIcon => GetIcon(Resources.OperatorPower, 28, IconSize);
        public static Bitmap OperatorDivideIcon => GetIcon(Resources.OperatorDivide, 28, IconSize);
        public static Bitmap OperatorSubtractIcon => GetIcon(Resources.OperatorSubtract, 28, IconSize);
        public static Bitmap OperatorMultiplyIcon => GetIcon(Resources.OperatorMultiply, 28, IconSize);
        public static Bitmap OperatorAddIcon => GetIcon(Resources.OperatorAdd, 28, IconSize);

        public static Bitmap ErrorIcon => GetIcon(Resources.Error, IconSize);
        public static Bitmap SuccessIcon => GetIcon(Resources.Success, IconSize);


        public static Bitmap SuccessGrayscale => ApplyGrayscale(GetIcon(Resources.Success));
        public static Bitmap ErrorGrayscale => ApplyGrayscale(GetIcon(Resources.Error));


        public static Bitmap UpdateInfoIcon => GetIcon(Resources.UpdateInfo, IconSize);
    }
}
