/*
 * Reads and flips Word's field shading in the active window, treating shading set to always as
 * fields being visible. Both methods fetch the Word application and walk to the active window's
 * view. They return quietly if any link in that chain is missing or a COM call throws. They
 * release the view and window they obtained, and release the application only when it was reported
 * as newly created.
 */
using Microsoft.Office.Interop.Word;
using IxreLio.Common.Util;

namespace IxreLio.Word.Links.Fields
{
    static class FieldVisibilityController
    {
        internal static bool AreFieldsVisible()
        {
            Microsoft.Office.Interop.Word.Application app = (Application)WordUtil.GetWordApp(out bool createdNew);
            Window w = null; View v = null;
            try
            {
                if (app == null) { return false; }
                w = app?.ActiveWindow;
                if (w == null) { return false; }
                v = w.View;
                if (v == null) { return false; }
                // Any setting other than always, including shading only when selected, reports
                // false.
                return (v.FieldShading == WdFieldShading.wdFieldShadingAlways);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (app != null && createdNew) { System.Runtime.InteropServices.Marshal.ReleaseComObject(app); }
                if (w != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(w); }
                if (v != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(v); }
            }
        }

        internal static void ToggleFieldShading()
        {
            Microsoft.Office.Interop.Word.Application app = (Application)WordUtil.GetWordApp(out bool createdNew);
            Window w = null; View v = null;
            try
            {
                if (app == null) { return; }
                w = app?.ActiveWindow;
                if (w == null) { return; }
                v = w.View;
                if (v == null) { return; }

                // The state is read through the other method, which takes its own COM references.
                // For example, shading set to when selected reads as false and becomes always,
                // while always becomes never.
                bool isVisibleNow = AreFieldsVisible();
                v.FieldShading = isVisibleNow ? WdFieldShading.wdFieldShadingNever :
                    WdFieldShading.wdFieldShadingAlways;
            }
            catch
            {
                return;
            }
            finally
            {
                if (app != null && createdNew) { System.Runtime.InteropServices.Marshal.ReleaseComObject(app); }
                if (w != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(w); }
                if (v != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(v); }
            }
        }
    }
}
