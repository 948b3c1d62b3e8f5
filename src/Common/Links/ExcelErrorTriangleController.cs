/*
 * Turns off Excel's background error checking and later restores the value read at construction.
 * The caller constructs the controller, calls Disable before copying and calls RevertState
 * afterwards. Get and Set each fetch a fresh ErrorCheckingOptions object, release it in a finally
 * block and swallow any failure.
 */
using System.Runtime.InteropServices;
namespace IxreLio.Common.Links
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Hides Excel's error triangles (background error checking) while a range is copied as a picture
    /// </summary>
    internal class ExcelErrorTriangleController
    {
        private readonly bool BackgroundChecking = true;

        internal ExcelErrorTriangleController(Excel._Application app)
        {
            // If the option can't be read, Get returns null and the saved state falls back to
            // true, so RevertState then turns checking on.
            BackgroundChecking = Get(app) ?? true;
        }

        internal void Disable(Excel._Application app)
        {
            Set(app, false);
        }

        internal void RevertState(Excel._Application app)
        {
            Set(app, BackgroundChecking);
        }

        private static bool? Get(Excel._Application app)
        {
            Excel.ErrorCheckingOptions o = null;
            try
            {
                o = app?.ErrorCheckingOptions;
                return o?.BackgroundChecking;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (o != null) Marshal.ReleaseComObject(o);
            }
        }

        private static void Set(Excel._Application app, bool value)
        {
            Excel.ErrorCheckingOptions o = null;
            try
            {
                o = app?.ErrorCheckingOptions;
                // Writes only when the value differs, so reverting an unchanged state touches
                // nothing.
                if (o != null && o.BackgroundChecking != value)
                {
                    o.BackgroundChecking = value;
                }
            }
            catch
            {
                // the option can't be changed, the picture keeps its triangles
            }
            finally
            {
                if (o != null) Marshal.ReleaseComObject(o);
            }
        }
    }
}
