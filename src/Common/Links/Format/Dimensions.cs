/*
 * Captures a shape's position, size and stacking order from Word or PowerPoint and applies them to
 * a PowerPoint shape, with size comparisons that allow a relative margin. The PowerPoint
 * constructor also marks placeholder pictures and snapshots their crop. ApplyDimensions treats
 * those differently: it always sets the height, brings the shape to the front and reapplies the
 * crop, instead of matching the z-order.
 */
using IxreLio.Common.Errors;
using IxreLio.Common.Util;
using PPShape = Microsoft.Office.Interop.PowerPoint.Shape;
using WordShape = Microsoft.Office.Interop.Word.Shape;

namespace IxreLio.Common.Links.Format
{
    internal class Dimensions
    {
        internal float Top { get; set; } = 0;
        internal float Left { get; set; } = 0;
        internal float Width { get; set; } = 0;
        internal float Height { get; set; } = 0;
        internal float RightBorder { get; private set; } = 0;
        internal float BottomBorder { get; private set; } = 0;
        internal Crop Crop { get; set; } = null;
        internal bool IsPlaceholderDimensions { get; set; } = false;
        internal float AspectRatio { get { return Width / Height; } }
        internal int ZIndex { get; set; }
        public Dimensions(float w, float h)
        {
            Width = w;
            Height = h;
        }

        /// <summary>
        /// An inline shape supplies only width and height; position, borders and z-order stay 0.
        /// </summary>
        public Dimensions(Microsoft.Office.Interop.Word.InlineShape inlineShape)
        {
            if (inlineShape == null)
                return;
            try
            {
                Width = inlineShape.Width;
                Height = inlineShape.Height;
            }
            catch
            {
            }
        }

        public Dimensions(Microsoft.Office.Interop.Word.Shape shape)
        {
            if (shape == null)
                return;
            try
            {
                Width = shape.Width;
                Height = shape.Height;
                Left = shape.Left;
                Top = shape.Top;

                RightBorder = shape.Left + shape.Width;
                BottomBorder = shape.Top + shape.Height;
                ZIndex = shape.ZOrderPosition;
            }
            catch
            {
            }
        }
        /// <summary>
        /// With fast set, only size, position and borders are read, skipping the z-order and the
        /// placeholder check with its crop snapshot. A throw partway through keeps the values read
        /// so far.
        /// </summary>
        public Dimensions(Microsoft.Office.Interop.PowerPoint.Shape shape, bool fast = false)
        {
            if (shape == null)
                return;
            try
            {
                Width = shape.Width;
                Height = shape.Height;
                Left = shape.Left;
                Top = shape.Top;
                RightBorder = shape.Left + shape.Width;
                BottomBorder = shape.Top + shape.Height;
                if (fast)
                    return;
                ZIndex = shape.ZOrderPosition;
                if (PPUtil.IsPlaceholderPicture(shape))
                {
                    IsPlaceholderDimensions = true;
                    Crop = new Crop(shape);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The target's current size is read first. The stored height is written, with the aspect
        /// lock turned off, only for placeholders or when the sizes are similar. Width is always
        /// written, after position. Returns false if any step throws.
        /// </summary>
        public bool ApplyDimensions(PPShape sh)
        {
            try
            {
                Dimensions targetDims = new Dimensions(sh, false);

                if (IsPlaceholderDimensions || IsSimilarSize(targetDims))
                {
                    sh.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoFalse;
                    sh.Height = Height;
                }
                sh.Top = Top;
                sh.Left = Left;
                sh.Width = Width;
                if (!IsPlaceholderDimensions)
                {
                    CopyZOrder(sh);
                    return true;
                }
                sh.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoBringToFront);
                if (Crop == null)
                    return true;
                Crop.Apply(sh);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Moves the shape one step at a time and counts the steps locally rather than rereading
        /// its position. For example, going from position 5 to target 2 sends it backward three
        /// times. Failures are logged with Library as the source.
        /// </summary>
        private void CopyZOrder(PPShape sh)
        {
            try
            {
                int targetZOrder = this.ZIndex;
                int curZOrder = sh.ZOrderPosition;
                int previous = curZOrder;
                do
                {
                    previous = curZOrder;
                    if (curZOrder > targetZOrder)
                    {
                        sh.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoSendBackward);
                        curZOrder--;
                    }
                    else if (curZOrder < targetZOrder)
                    {
                        sh.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoBringForward);
                        curZOrder++;
                    }
                }
                while (curZOrder != targetZOrder && curZOrder != previous);
            }
            catch (System.Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library);
            }
        }

        /// <summary>
        /// Compares the ratio a / b with 1 plus or minus the margin; with the default margin of 0,
        /// only exact equality passes. For example, 101.5 against 100 gives 1.015, which is within
        /// a 0.02 margin.
        /// </summary>
        private bool FloatsAreEqual(float a, float b, double marginOfError = 0)
        {
            double ratio = a / b;
            return a == b || (ratio >= 1 - marginOfError && ratio <= 1 + marginOfError);
        }

        public bool IsSameLocation(Dimensions d)
        {
            return (FloatsAreEqual(d.Top, this.Top) && (FloatsAreEqual(d.Left, this.Left)));
        }
        /// <summary>
        /// Sizes count as similar if both height and width are within 2%, or if the aspect ratios
        /// alone are within 10%. For example, aspect ratios 1.4 against 1.5 give about 0.93, which
        /// passes.
        /// </summary>
        public bool IsSimilarSize(Dimensions d)
        {
            bool isSameSize = FloatsAreEqual(d.Height, this.Height, .02) && FloatsAreEqual(d.Width, this.Width, .02);
            return (isSameSize || FloatsAreEqual(d.AspectRatio, this.AspectRatio, .1));
        }
        public bool IsSameAspectRatio(Dimensions d)
        {
            return (FloatsAreEqual(d.AspectRatio, this.AspectRatio, .005));
        }
    }
}
