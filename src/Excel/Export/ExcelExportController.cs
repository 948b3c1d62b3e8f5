/*
 * Exports the active Excel selection, either a cell range or a chart, into the current PowerPoint
 * slide or the current Word selection, then brings the target window to the front. Export checks
 * the Excel side first: a running application, an open workbook saved to disk or to the web, and a
 * non-null selection. It then passes the selection to the PowerPoint or Word method. Each target
 * method checks its own application and document, then picks PushRange or ExportChart by the
 * selection's COM type. On failure it shows the errors gathered by an ExportController. Export,
 * ExportToPowerPoint and ExportToWord release the COM objects they obtained in finally blocks, and
 * release the application only when its getter set the release flag.
 */
using Excel = Microsoft.Office.Interop.Excel;

using AddinExpress.MSO;
using System;
using IxreLio.Common.UX;
using IxreLio.Common.Util;
using IxreLio.Common.Links;
using IxreLio.Common.Errors;
using System.Runtime.InteropServices;

namespace IxreLio.Excel.Export
{
    using PowerPoint = Microsoft.Office.Interop.PowerPoint;
    using Word = Microsoft.Office.Interop.Word;
    /// <summary>
    /// Export controller class
    /// </summary>
    internal static class ExcelExportController
    {
        #region Public Methods

        /// <summary>
        /// Export current selection to PowerPoint or Word
        /// </summary>
        /// <param name="target">Target app</param>
        internal static void Export(ADXOfficeHostApp target)
        {
            // CONTROLLO APPLICAZIONE ATTIVA
            var app = ExcelUtil.GetExcelApp(out bool release);
            var activeWorkbook = ExcelUtil.GetWorkbook(null);
            // Declared outside the try so the finally block can release the selection even when a
            // later check returns early.
            object selection = null;
            try
            {
                if (app == null)
                {
                    Notifications.ShowKnownError(KnownError.ExcelClosed);
                    return;
                }

                if (activeWorkbook == null)
                {
                    Notifications.ShowKnownError(KnownError.NoWorkbookOpen);
                    return;
                }

                // VERIFICA SALVATAGGIO FILE
                string fileName = activeWorkbook.FullName;
                // An unsaved workbook's FullName is only its name, so File.Exists fails for it; a
                // workbook saved online passes through SharePointUtil.IsSavedOnWeb instead of the
                // disk check.
                if (string.IsNullOrEmpty(fileName) || !(System.IO.File.Exists(fileName) || SharePointUtil.IsSavedOnWeb(fileName)))
                {
                    Notifications.ShowKnownError(KnownError.FileNotSaved);
                    return;
                }

                // VERIFICA SELEZIONE
                selection = app.Selection;
                if (selection == null)
                {
                    Notifications.ShowKnownError(KnownError.NoExportSelection);
                    return;
                }

                // Any other target value matches no case, so nothing is exported, but the finally
                // block still releases the Excel objects.
                switch (target)
                {
                    case ADXOfficeHostApp.ohaPowerPoint:
                        ExportToPowerPoint(selection);
                        break;
                    case ADXOfficeHostApp.ohaWord:
                        ExportToWord(selection);
                        break;
                }
            }
            finally
            {
                if (activeWorkbook != null)
                    Marshal.ReleaseComObject(activeWorkbook);
                // The application reference is released only when GetExcelApp reported through the
                // release flag that this caller must release it; the workbook and selection are
                // released whenever they are non-null.
                if (app != null && release)
                    Marshal.ReleaseComObject(app);
                if (selection != null)
                    Marshal.ReleaseComObject(selection);
            }
        }

        /// <summary>
        /// Export to PowerPoint
        /// </summary>
        /// <param name="selection">Selection</param>
        internal static void ExportToPowerPoint(dynamic selection)
        {
            var controller = new ExportController();
            var app = PPUtil.GetPowerPointApp(out bool release);
            PowerPoint.Slide slide = null;
            PowerPoint.DocumentWindow window = null;

            try
            {
                if (app == null)
                {
                    Notifications.ShowKnownError(KnownError.PPClosed);
                    return;
                }

                slide = PPUtil.GetSlide(-1, null);
                // A missing slide is reported with the same PPClosed error as a missing PowerPoint
                // application.
                if (slide == null)
                {
                    Notifications.ShowKnownError(KnownError.PPClosed);
                    return;
                }

                // The window is captured before exporting so that BringPPAppToFront can surface it
                // afterwards; the finally block releases it.
                window = app.ActiveWindow;
                bool result;
                // The range test runs first; a selection that is neither a range nor a chart, such
                // as a shape, shows SelectionNotSupported and exports nothing.
                if (COMUtil.IsRange(selection))
                {
                    result = controller.PushRange(app, slide, selection);
                }
                else if (COMUtil.IsChart(selection))
                {
                    result = controller.ExportChart(selection, slide);
                }
                else
                {
                    Notifications.ShowKnownError(KnownError.SelectionNotSupported);
                    return;
                }

                if (result)
                {
                    BringPPAppToFront(slide, window);
                    return;
                }

                // If the export returned false without recording any error, UnexpectedError is
                // added so that ShowErrors always has a message to show.
                if (!controller.Notifications.HasError)
                    controller.Notifications.AddKnownError(KnownError.UnexpectedError);
                controller.ShowErrors();
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged instead of propagated, so a failed export never reaches
                // Export's caller; the finally block still releases the slide, window and
                // application.
                ErrorLogger.LogError(ex, MethodSource.Excel, true, "ExportToPowerPoint");
            }
            finally
            {
                if (slide != null)
                    Marshal.ReleaseComObject(slide);
                if (window != null)
                    Marshal.ReleaseComObject(window);
                if (app != null && release)
                    Marshal.ReleaseComObject(app);
            }
        }

        /// <summary>
        /// Bring PowerPoint app to front
        /// </summary>
        /// <param name="slide">Slide</param>
        /// <param name="window">Document window</param>
        private static void BringPPAppToFront(PowerPoint.Slide slide, PowerPoint.DocumentWindow window)
        {
            try
            {
                // A minimized window is maximized first, so the saved state below is normally not
                // minimized.
                if (window.WindowState == PowerPoint.PpWindowState.ppWindowMinimized)
                {
                    window.WindowState = PowerPoint.PpWindowState.ppWindowMaximized;
                }

                // Switching to minimized and back to the saved state cycles the window before the
                // foreground call. For example, a maximized window becomes minimized and then
                // maximized again.
                var state = window.WindowState;
                if (state != PowerPoint.PpWindowState.ppWindowMinimized)
                {
                    window.WindowState = PowerPoint.PpWindowState.ppWindowMinimized;
                    window.WindowState = state;
                }
                else
                {
                    window.WindowState = PowerPoint.PpWindowState.ppWindowMaximized;
                }

                // HWND is an int, so it is wrapped in an IntPtr for SetForegroundWindow.
                COMUtil.SetForegroundWindow(new System.IntPtr(window.HWND));
                // Failures of Activate or Select are swallowed so that the second
                // SetForegroundWindow call still runs after activation may have moved focus.
                try
                {
                    window.Activate();
                    slide.Select();
                }
                catch { }

                COMUtil.SetForegroundWindow(new System.IntPtr(window.HWND));
            }
            catch (System.Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, false, "BringPPAppToFront");
            }
        }

        /// <summary>
        /// Export to Word
        /// </summary>
        /// <param name="selection">Selection</param>
        internal static void ExportToWord(dynamic selection)
        {
            var controller = new ExportController();
            var app = WordUtil.GetWordApp(out bool release);
            // The document and the selected range are fetched before the application is checked;
            // the finally block releases each one that is not null.
            var document = WordUtil.GetDocument(null);
            var range = WordUtil.GetSelectedRange();
            Word.Window window = null;

            try
            {
                if (app == null)
                {
                    Notifications.ShowKnownError(KnownError.WordClosed);
                    return;
                }

                // A missing document is reported with the same WordClosed error as a missing
                // application.
                if (document == null)
                {
                    Notifications.ShowKnownError(KnownError.WordClosed);
                    return;
                }

                window = app.ActiveWindow;
                bool result;
                // The same Word selection range is passed as the insertion target for both a
                // pushed range and an exported chart.
                if (COMUtil.IsRange(selection))
                {
                    result = controller.PushRange(document, range, selection);
                }
                else if (COMUtil.IsChart(selection))
                {
                    result = controller.ExportChart(selection, range);
                }
                else
                {
                    Notifications.ShowKnownError(KnownError.SelectionNotSupported);
                    return;
                }

                if (result)
                {
                    BringWordDocumentToFront(window, app);
                    return;
                }

                // As in the PowerPoint path, a false result with no recorded error is turned into
                // UnexpectedError before the errors are shown.
                if (!controller.Notifications.HasError)
                    controller.Notifications.AddKnownError(KnownError.UnexpectedError);
                controller.ShowErrors();
            }
            catch (System.Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Excel, true, "ExportToWord");
            }
            finally
            {

                if (document != null)
                    Marshal.ReleaseComObject(document);
                if (app != null && release)
                    Marshal.ReleaseComObject(app);
                // The range and window are released whatever the release flag says; only the
                // application depends on that flag.
                if (range != null)
                    Marshal.ReleaseComObject(range);
                if (window != null)
                    Marshal.ReleaseComObject(window);
            }
        }

        /// <summary>
        /// Bring Word document to front
        /// </summary>
        /// <param name="window">Document window</param>
        private static void BringWordDocumentToFront(Word.Window window, Word._Application app)
        {
            try
            {
                // Screen updating is turned off while the window state changes, and the finally
                // block turns it back on even if Hwnd or Activate throws.
                app.ScreenUpdating = false;
                if (window.WindowState == Word.WdWindowState.wdWindowStateMinimize)
                {
                    window.WindowState = Word.WdWindowState.wdWindowStateMaximize;
                }

                // A minimized window is maximized before this call so the foreground window is
                // visible; a window in any other state keeps its size.
                COMUtil.SetForegroundWindow((System.IntPtr)window.Hwnd);
                window.Activate();
            }
            catch (System.Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Library, false, "BringWordDocumentToFront");
            }
            finally
            {
                app.ScreenUpdating = true;
            }
        }
        #endregion
    }
}
