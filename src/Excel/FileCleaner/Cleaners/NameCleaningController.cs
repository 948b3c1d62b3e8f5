using BrightIdeasSoftware;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxreLio.Excel.FileCleaner.Cleaners
{
    /// <summary>
    /// Controller that handles the cleaning of Excel names
    /// </summary>
    public class NameCleaningController : CleaningNodeView
    {
        /// <summary>
        /// Builds one NameNode per name returned for NameSource.Workbook, skipping names that the
        /// add-in or Excel manages itself. Returns an empty list when GetWorkbook returns null.
        /// </summary>
        public override List<CleaningNode> GetItems(ProgressBarController progress)
        {
            List<CleaningNode> nodes = new List<CleaningNode>();
            Microsoft.Office.Interop.Excel.Workbook wb = ExcelUtil.GetWorkbook();
            if (wb == null)
            {
                return nodes;
            }
            // Workbook level names
            // Use names from the workbook
            Microsoft.Office.Interop.Excel.Names names = ExcelUtil.GetNames(wb.Name, NameSource.Workbook);
            try
            {
                // Count is read once. Nothing in the loop deletes names, so the indexes stay
                // valid.
                int count = names.Count;
                progress.SetMaximum(count);
                // Excel collections are 1-based, so i runs from 1 to Count inclusive.
                for (int i = 1; i <= count; i++)
                {
                    Microsoft.Office.Interop.Excel.Name excelName = null;
                    try
                    {
                        excelName = names.Item(Index: i);
                        if (excelName == null)
                        {
                            // A continue inside try still runs the finally. Skipped and failed
                            // names never call Increment, so the bar can stop short of its maximum
                            // until Finish completes it.
                            continue;
                        }
                        string name = excelName.Name;
                        if (string.IsNullOrEmpty(name))
                        {
                            continue;
                        }
                        // Ignored names:
                        // Functions with _xlfn. prefix (begin with _xlfn. )
                        // Names used by the add-in itself (contain __VV or begin with vv.)
                        // The built-in print area, print titles and AutoFilter names
                        if (!name.Contains("_xlfn.")
                            && !name.ToUpper().Contains("__VV")
                            && !name.ToLower().StartsWith("vv.")
                            && !name.EndsWith("Print_Area")
                            && !name.EndsWith("Print_Titles")
                            && !name.EndsWith("_FilterDatabase"))
                        {
                            // Delete later looks the name up again from ExcelSource, because
                            // excelName itself is released in the finally below.
                            nodes.Add(new NameNode(excelName, wb));
                        }
                        progress.Increment();
                    }
                    catch (Exception e)
                    {
                        ErrorLogger.LogError(e, MethodSource.Excel, hardError: false);
                        continue;
                    }
                    finally
                    {
                        if (excelName != null)
                        {
                            Marshal.ReleaseComObject(excelName);
                        }
                    }
                }
                progress.Finish();
            }
            finally
            {
                // wb and names are released here whether or not the loop completes.
                if (wb != null)
                {
                    Marshal.ReleaseComObject(wb);
                }
                if (names != null)
                {
                    Marshal.ReleaseComObject(names);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Gets the additional columns besides Item and Danger.
        /// (Item and Danger are always shown)
        /// </summary>
        /// <returns>Additional columns besides Item and Danger</returns>
        public override List<OLVColumn> GetViewColumns()
        {
            List<OLVColumn> cols = new List<OLVColumn>();
            cols.AddRange(GetBaseViewColumns());
            // Each AspectName must match a NameNode property name exactly. The four columns follow
            // the base columns in this order, which NameNode.GetTooltip relies on for its cases 3
            // to 6.
            var errorColumn = new OLVColumn { Text = "ERR", AspectName = "IsBroken", CheckBoxes = true, IsEditable = false, Width = 40 };
            var globalColumn = new OLVColumn { Text = "WBL", AspectName = "IsGlobal", CheckBoxes = true, IsEditable = false, Width = 40 };
            var visibleColumn = new OLVColumn { Text = "VIS", AspectName = "IsVisible", CheckBoxes = true, IsEditable = false, Width = 40 };
            var externalColumn = new OLVColumn { Text = "EXT", AspectName = "IsExternalLink", CheckBoxes = true, IsEditable = false, Width = 40 };
            cols.Add(errorColumn);
            cols.Add(globalColumn);
            cols.Add(visibleColumn);
            cols.Add(externalColumn);
            return cols;
        }

        public override ToolStripMenuItem[] GetFilterItems(FilterController filterController)
        {
            // nameof ties each filter to its NameNode property. Each dictionary maps a menu label
            // to the property value that label keeps.
            var smartFilter = FileCleaningController.GetFilterItem(filterController, "Smart Filter", nameof(NameNode.IsSmartBroken), new Dictionary<string, object>
            {
                { "Smart WRONG", true },
                { "Smart OK", false }
            });
            var errorFilter = FileCleaningController.GetFilterItem(filterController, "Value/Reference", nameof(NameNode.IsBroken), new Dictionary<string, object>
            {
                { "Has Error(s)", true },
                { "No Error(s)", false }
            });
            var visibleFilter = FileCleaningController.GetFilterItem(filterController, "Visible/Hidden", nameof(NameNode.IsVisible), new Dictionary<string, object>
            {
                { "Is Visible", true },
                { "Is Hidden", false }
            });
            var levelFilter = FileCleaningController.GetFilterItem(filterController, "Worksheet/Workbook Level", nameof(NameNode.IsGlobal), new Dictionary<string, object>
            {
                { "Workbook Level", true },
                { "Worksheet Level", false }
            });
            var externalFilter = FileCleaningController.GetFilterItem(filterController, "External Links", nameof(NameNode.IsExternalLink), new Dictionary<string, object>
            {
                { "External Links", true },
                { "No External Links", false }
            });
            return new List<ToolStripMenuItem> { smartFilter, errorFilter, visibleFilter, levelFilter, externalFilter }.ToArray();
        }
    }

    /// <summary>
    /// Node that stores name information
    /// </summary>
    public class NameNode : CleaningNode
    {
        /// <summary>
        /// True if the Name points to an external reference
        /// </summary>
        public bool IsExternalLink { get; private set; }

        /// <summary>
        /// True if the name contains a #REF error or a name that does not exist
        /// </summary>
        public bool IsBroken { get; private set; }

        /// <summary>
        /// True if the name is valid for the entire workbook, false if it is valid only in a specific worksheet
        /// </summary>
        public bool IsGlobal { get; private set; }

        /// <summary>
        /// True if the Name is visible
        /// </summary>
        public bool IsVisible { get; private set; }

        /// <summary>
        /// True if the name points to nothing, i.e simply does: =
        /// </summary>
        public bool HasNoReference { get; private set; }

        /// <summary>
        /// True if IsExternalLink or IsBroken is true. This helps the user to more easily see potentially unwanted names
        /// </summary>
        public bool IsSmartBroken { get; private set; }

        /// <summary>
        /// Reads every value from source up front. An empty RefersTo sets HasNoReference and
        /// returns early, so IsBroken, IsExternalLink and IsSmartBroken stay false for that name.
        /// </summary>
        public NameNode(Microsoft.Office.Interop.Excel.Name source, Microsoft.Office.Interop.Excel.Workbook wb)
        {
            this.Name = source.Name;
            this.ExcelSource = new ExcelItem(source, null, wb);
            this.IsVisible = source.Visible;
            this.Source = Convert.ToString(source.RefersTo);
            this.Tooltip = "Deletes the name";
            this.IsGlobal = this.ExcelSource.IsGlobalName;
            if (string.IsNullOrEmpty(Source))
            {
                this.HasNoReference = true;
                return;
            }
            else
            {
                this.HasNoReference = false;
            }
            this.IsBroken = CheckBroken();
            this.IsExternalLink = CheckExternalLink();
            this.IsSmartBroken = this.IsBroken || this.IsExternalLink;
        }

        /// <summary>
        /// Any reference without a sheet qualifier counts as broken: =Sheet1!$A$1 passes, while =5
        /// or =A1*2 is flagged.
        /// </summary>
        private bool CheckIsBrokenRangeName()
        {
            try
            {
                // ! Indicates that the range points to a worksheet
                // If no ! is included the name is treated as broken
                return Source.LastIndexOf('!') < 0;
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Excel, hardError: false);
            }
            return false;
        }

        // Link characters: \ and a / between single quotes (a path or address; a sheet name holds neither, and outside quotes / divides)
        private bool CheckExternalLink()
        {
            try
            {
                // Splitting on ' leaves the quoted pieces at odd indexes. For example,
                // ='C:\Data\[B.xlsx]S'!A1 contains a backslash and counts as external;
                // =Sheet1!A1/2 does not, since its / is outside quotes.
                return Source.Split('\'').Where((part, i) => i % 2 == 1).Any(part => part.Contains("/")) || Source.Contains(@"\");
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Excel, hardError: false);
            }
            return false;
        }

        private bool CheckBroken()
        {
            try
            {
                // Any # counts, so both =#REF! and =Sheet1!#REF! are broken. If the check itself
                // throws, the name is reported as broken instead of being hidden from the list.
                return Source.Contains("#") || CheckIsBrokenRangeName();
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Excel, hardError: false);
                return true;
            }
        }

        public override void Delete()
        {
            Microsoft.Office.Interop.Excel.Name excelName = ExcelUtil.GetName(this.ExcelSource);
            try
            {
                // A name that cannot be found again is left alone.
                excelName?.Delete();
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Excel, hardError: false);
            }
            finally
            {
                if (excelName != null)
                {
                    Marshal.ReleaseComObject(excelName);
                }
            }
        }

        /// <summary>
        /// Indexes 3 to 6 follow the column order set in NameCleaningController.GetViewColumns:
        /// ERR, WBL, VIS, EXT.
        /// </summary>
        public override string GetTooltip(int columnIndex)
        {
            switch (columnIndex)
            {
                case 3:
                    return "Name contains an error";
                case 4:
                    return "Workbook level name (valid in the entire file)";
                case 5:
                    return "Name is visible";
                case 6:
                    return "Name links to an external file";
                default:
                    return string.Empty;
            }
        }
    }
}
