using BrightIdeasSoftware;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxreLio.Common.Errors;
using IxreLio.Excel.Selection;

namespace IxreLio.Excel.FileCleaner
{
    /// <summary>
    /// Base for the views shown in the file cleaner list. Subclasses supply the items, any extra
    /// columns and the filter menu entries. GetBaseViewColumns supplies the three leading columns
    /// every view shares.
    /// </summary>
    public abstract class CleaningNodeView
    {
        /// <summary>
        /// Get a list of all CleaningNodes to be cleaned.
        /// </summary>
        /// <returns></returns>
        public abstract List<CleaningNode> GetItems(ProgressBarController progress);

        /// <summary>
        /// Returns an OlvColumn list to be appended in addition to the base columns.
        /// </summary>
        /// <returns></returns>
        public abstract List<OLVColumn> GetViewColumns();

        /// <summary>
        /// Returns a list of buttons and filter dropdowns to appear in the right click filter menu.
        /// </summary>
        /// <param name="filterController"></param>
        /// <returns></returns>
        public abstract ToolStripMenuItem[] GetFilterItems(FilterController filterController);


        /// <summary>
        /// Returns columns common to all view types: DeleteItem, Name, and Source
        /// </summary>
        /// <returns></returns>
        public List<OLVColumn> GetBaseViewColumns()
        {
            // Any failure is logged and the method returns null, so callers must be ready for a
            // null list instead of an empty one.
            try
            {
                List<OLVColumn> returnList = new List<OLVColumn>();

                // TriState is off, so a row's delete box is only ever checked or unchecked.
                // IsEditable lets the user toggle it directly in the list.
                OLVColumn deleteItemColumn = new OLVColumn
                {
                    Text = "",
                    AspectName = "DeleteItem",
                    CheckBoxes = true,
                    IsEditable = true,
                    Width = 25,
                    TriStateCheckBoxes = false

                };

                OLVColumn nameColumn = new OLVColumn
                {
                    Text = "Name",
                    AspectName = "Name",
                    Width = 300,
                    MinimumWidth = 100,
                    FillsFreeSpace = true
                };

                OLVColumn sourceColumn = new OLVColumn
                {
                    Text = "Source / Sheet",
                    AspectName = "Source",
                    Width = 250
                };

                // The order of adding sets the on-screen column order: checkbox, then name, then
                // source.
                returnList.Add(deleteItemColumn);
                returnList.Add(nameColumn);
                returnList.Add(sourceColumn);

                return returnList;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Library);
            }
            return null;
        }

    }

    public static class FileCleaningController
    {
        internal static void ShowFileCleaningPane()
        {
            Common.UI.TaskPanes.TaskPaneController.ToggleTaskPane(ThisAddIn.Instance.FileCleanerPane, true);
        }

        internal static bool IsCurrentNameCountAProblem()
        {
            // The limit is inclusive: exactly 1000 names already counts as a problem. A null Names
            // collection counts as no problem.
            int maxNames = 1000;
            Microsoft.Office.Interop.Excel.Names names = IxreLio.Common.Util.ExcelUtil.GetNames();
            try
            {
                return (names != null) && (names.Count >= maxNames);
            }
            finally
            {
                // Released in finally so the COM reference is dropped even when reading Count
                // throws.
                if (names != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(names);
            }
        }


        /// <summary>
        /// Returns a toolstrip menu item that when clicked, will give the user sub-menu items to filter on based on the toolstrip sub items.
        /// </summary>
        /// <param name="filterController"></param>
        /// <param name="title"></param>
        /// <param name="propertyName"></param>
        /// <param name="toolstripSubitems"></param>
        /// <returns></returns>
        internal static ToolStripMenuItem GetFilterItem(FilterController filterController, string title, string propertyName, 
            Dictionary<string, object> toolstripSubitems)
        {
            ToolStripMenuItem item = new ToolStripMenuItem
            {
                Text = title
            };
            // Each sub-item's click handler adds a filter using the title as the group, the key as
            // its label and the value as the filter value. Each loop pass gets its own kvp, so
            // every handler keeps its own pair.
            foreach (var kvp in toolstripSubitems)
            {
                var subItem = new ToolStripMenuItem { Text = kvp.Key };
                subItem.Click += (sender, e) => filterController.AddFilter(title, propertyName, kvp.Key, kvp.Value, false);
                item.DropDownItems.Add(subItem);
            }
            return item;
        }
    }
}
