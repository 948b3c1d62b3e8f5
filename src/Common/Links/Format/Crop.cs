/*
 * Snapshots the crop settings of a PowerPoint picture shape and writes some of them back onto a
 * shape. The reading constructor copies twelve values from the shape's PictureFormat and from its
 * Crop object. Apply writes back only the picture size and offset. Both methods release the COM
 * objects they fetched in a finally block.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;

namespace IxreLio.Common.Links.Format
{
    /// <summary>
    /// Every value defaults to 0, and stays 0 for any value that could not be read.
    /// </summary>
    internal class Crop
    {
        public float PictureOffsetX { get; set; } = 0f;
        public float PictureOffsetY { get; set; } = 0f;
        public float PictureWidth { get; set; } = 0f;
        public float PictureHeight { get; set; } = 0f;
        public float Right { get; set; } = 0f;
        public float Left { get; set; } = 0f;
        public float Top { get; set; } = 0f;
        public float Bottom { get; set; } = 0f;
        public float ShapeHeight { get; set; } = 0f;
        public float ShapeWidth { get; set; } = 0f;
        public float ShapeTop { get; set; } = 0f;
        public float ShapeLeft { get; set; } = 0f;
        public Crop()
        {
        }

        /// <summary>
        /// Each property is read in its own try, so one failing read does not stop the rest; a
        /// failed read leaves that value at 0. If the shape has no picture format or no crop
        /// object, every value stays 0.
        /// </summary>
        public Crop(Shape sh)
        {
            PictureFormat pf = null;
            Microsoft.Office.Core.Crop c = null;
            try
            {
                pf = sh.PictureFormat;
                if (pf == null)
                    return;
                c = pf.Crop;
                if (c == null)
                    return;

                // Left, Top, Right and Bottom come from PictureFormat, while the picture and shape
                // geometry come from the Crop object.
                try
                {
                    Left = pf.CropLeft;
                }
                catch { }
                try
                {
                    Top = pf.CropTop;
                }
                catch { }
                try
                {
                    Right = pf.CropRight;
                }
                catch { }
                try
                {
                    Bottom = pf.CropBottom;
                }
                catch { }

                try
                {
                    PictureHeight = c.PictureHeight;
                }
                catch { }

                try
                {
                    PictureWidth = c.PictureWidth;
                }
                catch { }

                try
                {
                    PictureOffsetX = c.PictureOffsetX;
                }
                catch { }

                try
                {
                    PictureOffsetY = c.PictureOffsetY;
                }
                catch { }

                try
                {
                    ShapeWidth = c.ShapeWidth;
                }
                catch { }
                try
                {
                    ShapeHeight = c.ShapeHeight;
                }
                catch { }

                try
                {
                    ShapeTop = c.ShapeTop;
                }
                catch { }
                try
                {
                    ShapeLeft = c.ShapeLeft;
                }
                catch { }
            }
            finally
            {
                // The release also runs on the early returns above, because they sit inside the
                // try.
                if (pf != null)     Marshal.ReleaseComObject(pf); 
                if (c != null && Marshal.IsComObject(c))    Marshal.ReleaseComObject(c);
            }
        }

        /// <summary>
        /// Sizes are written only when positive, so a width or height still at 0 leaves the
        /// target's size alone, while the offsets are written even when 0. Each write has its own
        /// try, so a rejected value does not block the others.
        /// </summary>
        public void Apply(Shape sh)
        {
            PictureFormat pf = null;
            Microsoft.Office.Core.Crop c = null;
            try
            {
                pf = sh.PictureFormat;
                if (pf == null)
                    return;
                c = pf.Crop;
                if (c == null)
                    return;

                try
                {
                    if (PictureHeight > 0)
                        c.PictureHeight = PictureHeight;
                }
                catch { }

                try
                {
                    if (PictureWidth > 0)
                        c.PictureWidth = PictureWidth;
                }
                catch { }

                try
                {
                    c.PictureOffsetX = PictureOffsetX;
                }
                catch { }

                try
                {
                    c.PictureOffsetY = PictureOffsetY;
                }
                catch { }
            }
            finally
            {
                if (pf != null) Marshal.ReleaseComObject(pf);
                if (c != null && Marshal.IsComObject(c)) Marshal.ReleaseComObject(c);
            }
        }
    }
}
