/*
 * Subscribes to Excel's selection, sheet activation and workbook activation events and, on each,
 * refreshes whichever task panes are open, plus the ribbon's dynamic buttons when the workbook
 * changes. Each refresh runs separately through Run, which logs any exception, so one failing
 * refresh does not stop the next or escape into Excel's event.
 */
using System;
using AddinExpress.MSO;
using IxreLio.Common.Errors;
using IxreLio.Excel.LinkHighlighting;
using IxreLio.Excel.Tracing.FormulaAudit;

namespace IxreLio.Excel.Events
{
    /// <summary>
    /// Keeps the open Excel task panes and the ribbon in step with the selection, the active sheet and the active workbook
    /// </summary>
    internal static class ExcelEventController
    {
        internal static void AddEvents(ADXExcelAppEvents e)
        {
            if (e == null) return;

            e.SheetSelectionChange += SheetSelectionChange;
            e.SheetActivate += SheetActivate;
            e.WorkbookActivate += WorkbookActivate;
        }

        /// <summary>
        /// Detaches the same static handlers; calling AddEvents twice without RemoveEvents would
        /// attach each handler twice.
        /// </summary>
        internal static void RemoveEvents(ADXExcelAppEvents e)
        {
            if (e == null) return;

            e.SheetSelectionChange -= SheetSelectionChange;
            e.SheetActivate -= SheetActivate;
            e.WorkbookActivate -= WorkbookActivate;
        }

        private static void SheetSelectionChange(object sender, object hostObj)
        {
            Run(RefreshFormulaAudit);
        }

        private static void SheetActivate(object sender, object hostObj)
        {
            Run(RefreshFormulaAudit);
            Run(RefreshLinkHighlight);
        }

        private static void WorkbookActivate(object sender, object hostObj)
        {
            Run(RefreshFormulaAudit);
            Run(RefreshLinkHighlight);
            // When ThisAddIn.Instance is null, nothing is invalidated.
            Run(() => ThisAddIn.Instance?.InvalidateDynamicButtons());
        }

        private static void RefreshFormulaAudit()
        {
            // A closed pane is not reopened by an event; only an open pane is rebuilt.
            if (!FormulaTraceController.PaneIsClosed)
                FormulaTraceController.ShowFormulaTree(fromSelectionChange: true);
        }

        // the exports listed are those of the active sheet
        private static void RefreshLinkHighlight()
        {
            if (!LinkHighlightController.PaneIsClosed)
                LinkHighlightController.ShowLinkHighlightPane();
        }

        private static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                // a.Method.Name records in the log which refresh failed.
                ErrorLogger.LogError(e, MethodSource.Excel, false, a.Method.Name);
            }
        }
    }
}
