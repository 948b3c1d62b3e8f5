/*
 * Builds and shows the formula tree of the selected cell. ShowFormulaTree accepts only a single
 * cell whose formula isn't hidden, then calls ParseFormulaTree, which reads the top-left cell's
 * formula, text and address, parses the formula with XLParser and has FormulaTreeParser build and
 * clean a FormulaTreeNode. The tree and its root formula then go to the formula audit pane. Both
 * methods release the COM objects they obtain in finally blocks.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Irony.Parsing;
using XLParser;
using IxreLio.Common.Util;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.UX;

namespace IxreLio.Excel.Tracing.FormulaAudit
{
    internal static class FormulaTraceController
    {
        internal static bool PaneIsClosed => TaskPaneController.IsPaneClosed(ThisAddIn.Instance.FormulaAuditPane);

        /// <summary>
        /// Returns null when the range has no formula, no cells, an empty formula or address, or a
        /// parse result without children.
        /// </summary>
        internal static FormulaTreeNode ParseFormulaTree(Microsoft.Office.Interop.Excel.Range range, bool isDrillDown = false, bool onlyForLocation = false, bool onlyVisibleSheets = false)
        {
            Microsoft.Office.Interop.Excel.Range cells = null;
            Microsoft.Office.Interop.Excel.Range cell = null;
            try
            {
                // HasFormula arrives as a dynamic COM value, so COMUtil converts it to bool first.
                if (range == null || !COMUtil.GetBoolFromDynamic(range.HasFormula))
                    return null;
                cells = range.Cells;
                if (cells == null || cells.Count <= 0)
                    return null;
                // Range indexing is 1-based, so [1, 1] is the top-left cell.
                cell = (Microsoft.Office.Interop.Excel.Range)cells[1, 1];
                if (cell == null)
                    return null;
                string formula = Convert.ToString(cell.Formula);
                // Text is the displayed, formatted value, passed to the tree beside the raw
                // formula.
                string text = Convert.ToString(cell.Text).Trim();
                string cellAddress = Convert.ToString(cell.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing));
                if (string.IsNullOrEmpty(formula) || string.IsNullOrEmpty(cellAddress))
                    return null;
                ParseTreeNode parseTreeNode = ExcelFormulaParser.SkipToRelevant(ExcelFormulaParser.Parse(formula), false);
                if (parseTreeNode == null || parseTreeNode.ChildNodes.Count <= 0)
                    return null;
                FormulaTreeNode tree = FormulaTreeParser.CreateTree(range, text, formula, parseTreeNode, isDrillDown);
                // Both tree steps receive the whole range, although only its top-left cell was
                // parsed.
                return FormulaTreeParser.GetCleanTree(range, tree);
            }
            finally
            {
                // Only cells and cell are released here; the range passed in stays the caller's to
                // release.
                if (cells != null)
                    Marshal.ReleaseComObject(cells);
                if (cell != null)
                    Marshal.ReleaseComObject(cell);
            }
        }

        internal static void ShowFormulaTree(bool fromSelectionChange = false)
        {
            Microsoft.Office.Interop.Excel.Range range = ExcelUtil.GetSelectedRange();
            Microsoft.Office.Interop.Excel.Range cells = null;
            try
            {
                // Keeping Cells in a variable lets the finally block release it, which an inline
                // range.Cells would not allow.
                cells = range != null ? range.Cells : null;
                if (range == null || cells == null)
                {
                    // For selection-change calls, invalid selections end quietly; only explicit
                    // calls show the known error.
                    if (fromSelectionChange)
                        return;
                    Notifications.ShowKnownError(KnownError.NoCellSelection, KnownTitle.None);
                }
                else if (cells.Count != 1)
                {
                    if (fromSelectionChange)
                        return;
                    Notifications.ShowKnownError(KnownError.MultipleCellsSelected, KnownTitle.None);
                }
                else if (ExcelUtil.FormulaHidden(range))
                {
                    if (fromSelectionChange)
                        return;
                    Notifications.ShowKnownError(KnownError.HiddenCellSelected, KnownTitle.None);
                }
                else
                {
                    // Defaults leave drill-down off; a null result leaves the pane unchanged.
                    var tree = ParseFormulaTree(range);
                    if (tree == null)
                        return;
                    string formula = tree.GetRootFormula();
                    TaskPaneController.WithTaskPane<FormulaAuditPane>(ThisAddIn.Instance.FormulaAuditPane, (pane) =>
                    {
                        if (pane == null)
                            return;
                        // The pane gets the root formula together with the tree it came from.
                        pane.UpdateData(formula, tree);
                    }, false, false, null);
                }
            }
            finally
            {
                // Unlike in ParseFormulaTree, this range was obtained here, so it is released
                // here.
                if (range != null)
                    Marshal.ReleaseComObject(range);
                if (cells != null)
                    Marshal.ReleaseComObject(cells);
            }
        }
    }
}
