/*
 * Finds, in the workbooks open in a running Excel instance, every chart or defined name that
 * matches this link's Name, and records each match as an ExcelLink in Sources. The inherited Type
 * decides what is matched. Refresh gets the application, starts a new Sources list, calls
 * FillSourceCharts or FillSourceRanges, and then sets FileIsOpen from whether anything was found.
 * The first match becomes Source and is passed to Update while its workbook is still live; later
 * matches are only added to Sources, which is what HasDuplicates counts. Each COM object taken
 * during a scan is released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxreLio.Common.Errors;
using IxreLio.Common.Util;

namespace IxreLio.Common.ExcelLinks
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Pairs the inherited Name and Type of one link with all the open-workbook matches that
    /// Refresh finds for it.
    /// </summary>
    internal class ExcelLinkList: ExcelLink
    {
        public bool CanUpdate
        {
            get
            {
                // An update needs exactly one usable match: Source must be set, Sources must hold
                // no second entry, and Source must be valid for the link's Type.
                return HasSources && !HasDuplicates && FirstSourceIsValid;
            }
        }

        public bool HasSourcesOpen
        {
            get
            {
                // Sources is null if Refresh never ran, for example after constructing with
                // doNotRefresh, or if every Refresh so far found no Excel application.
                return Sources != null && Sources.Count > 0;
            }
        }

        public bool HasDuplicates
        {
            get
            {
                // More than one entry means the same name was found in several places, for example
                // in two open workbooks that both define it; Source still points to the first one
                // found.
                return Sources != null && Sources.Count > 1;
            }
        }

        public bool HasSources
        {
            get
            {
                // Reads Source rather than Sources, so it does not reflect how many matches the
                // last scan counted.
                return Source != null;
            }
        }

        public bool FirstSourceIsValid
        {
            get
            {
                // The rules for each link type live in ExcelLinkSource.IsValid; here the check is
                // made against this link's inherited Type.
                return HasSources && Source.IsValid(Type);
            }
        }

        /// <summary>
        /// Set to false when no Excel application is available, and after a completed scan to
        /// whether anything matched; an empty workbook list or an exception during the scan leaves
        /// the previous value in place.
        /// </summary>
        public bool FileIsOpen { get; private set; }

        /// <summary>
        /// Replaced by a new list on each Refresh that reaches an Excel application; if no
        /// application is found, the old list is kept.
        /// </summary>
        public List<ExcelLink> Sources { get; private set; }

        /// <summary>
        /// doNotRefresh builds the object without touching Excel; Sources then stays null and
        /// FileIsOpen stays false until Refresh is called.
        /// </summary>
        public ExcelLinkList(string linkId, bool doNotRefresh = false) : base(linkId)
        {
            if (doNotRefresh)
            {
                return;
            }

            Refresh();
        }

        public void Refresh()
        {
            bool shouldQuit;
            // shouldQuit reports whether this call owns the application reference; the reference
            // is released in the finally block only in that case.
            var app = ExcelUtil.GetExcelApp(out shouldQuit);
            Excel.Workbooks workbooks = null;
            if (app == null)
            {
                FileIsOpen = false;
                return;
            }

            // The new list is created before the try, so an early return or a swallowed exception
            // leaves an empty list rather than the previous results.
            Sources = new List<ExcelLink>();
            try
            {
                workbooks = app.Workbooks;

                if (workbooks == null || workbooks.Count <= 0)
                {
                    return;
                }

                // Only the Chart and Range types are scanned; any other Type leaves Sources empty,
                // so FileIsOpen ends up false.
                switch (Type)
                {
                    case LinkType.Chart:
                        FillSourceCharts(workbooks);
                        break;
                    case LinkType.Range:
                        FillSourceRanges(workbooks);
                        break;
                    default:
                        break;
                }

                FileIsOpen = Sources.Count > 0;
            }
            catch
            {
                // Ignore
            }
            finally
            {
                if (app != null && shouldQuit)
                {
                    Marshal.ReleaseComObject(app);
                }

                if (workbooks != null)
                {
                    Marshal.ReleaseComObject(workbooks);
                }
            }
        }

        /// <summary>
        /// Walks workbooks, then worksheets, then shapes, using Excel's 1-based indices, and
        /// matches shapes that contain a chart whose alternative text equals Name. Each level has
        /// its own try/finally, so a failing workbook, sheet or shape is skipped and its COM
        /// objects are still released.
        /// </summary>
        private void FillSourceCharts(Excel.Workbooks workbooks)
        {
            // Only the first match becomes Source and triggers Update. For example, if Book1 and
            // Book2 both hold a matching chart, Book1's chart (the lower workbook index) sets
            // Source and Book2's is only added to Sources.
            var sourcesTaken = 0;

            for (int wbIndex = 1; wbIndex <= workbooks.Count; wbIndex++)
            {
                Excel.Workbook wb = null;
                Excel.Sheets wss = null;
                try
                {
                    wb = workbooks[wbIndex];

                    if (wb == null)
                    {
                        continue;
                    }

                    wss = wb.Worksheets;

                    if (wss == null || wss.Count <= 0)
                    {
                        continue;
                    }

                    for (int j = 1; j <= wss.Count; j++)
                    {
                        Excel.Worksheet ws = null;
                        Excel.Shapes shapes = null;
                        try
                        {
                            ws = (Excel.Worksheet)wss[j];

                            if (ws == null)
                            {
                                continue;
                            }

                            shapes = ws.Shapes;

                            if (shapes == null || shapes.Count <= 0)
                            {
                                continue;
                            }

                            for (int x = 1; x <= shapes.Count; x++)
                            {
                                Excel.Shape s = null;
                                try
                                {
                                    s = shapes.Item(x);
                                    if (s == null)
                                    {
                                        continue;
                                    }

                                    // Shapes without a chart, such as pictures or text boxes, are
                                    // never candidates.
                                    if (s.HasChart != Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        continue;
                                    }

                                    // Matching uses the shape's alternative text with an exact,
                                    // case-sensitive comparison; a shape whose text cannot be read
                                    // throws here and is skipped by the catch below.
                                    if (!s.AlternativeText.Equals(Name))
                                    {
                                        continue;
                                    }

                                    RefersTo chartAddress = ExcelLinkSourceController.ParseChartAddress(s, ws);

                                    ExcelLinkSource linkSource = new ExcelLinkSource(wb, ws, s, chartAddress);
                                    var link = new ExcelLink(this, linkSource);
                                    Sources.Add(link);

                                    if (sourcesTaken != 0)
                                    {
                                        continue;
                                    }

                                    Source = linkSource;

                                    // Update runs while wb is still unreleased; the release
                                    // happens in the workbook-level finally block.
                                    Update(wb, chartAddress);

                                    ++sourcesTaken;
                                }
                                catch
                                {
                                    // ignored
                                }
                                finally
                                {
                                    if (s != null)
                                    {
                                        // A continue inside the try still runs this finally, so
                                        // skipped shapes are released as well.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                        finally
                        {
                            if (ws != null)
                            {
                                Marshal.ReleaseComObject(ws);
                            }

                            if (shapes != null)
                            {
                                Marshal.ReleaseComObject(shapes);
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    if (wb != null)
                    {
                        Marshal.ReleaseComObject(wb);
                    }

                    if (wss != null)
                    {
                        Marshal.ReleaseComObject(wss);
                    }
                }
            }
        }

        /// <summary>
        /// For each workbook, looks up the defined name that equals Name. Names that refer to #REF
        /// and sheet-scoped copies are deleted, and the lookup is repeated until a workbook-scope
        /// name remains or the lookup fails.
        /// </summary>
        private void FillSourceRanges(Excel.Workbooks workbooks)
        {
            var sourcesTaken = 0;
            // The workbook count is read once, before the loop starts.
            var numberOfWbs = workbooks.Count;
            for (int wbIndex = 1; wbIndex <= numberOfWbs; wbIndex++)
            {
                Excel.Workbook wb = null;
                Excel.Names names = null;
                // This try has no catch. An exception that is not handled inside it, for example
                // from the #REF delete, leaves the method after the releases below and is
                // swallowed by Refresh, which ends the whole scan.
                try
                {
                    wb = workbooks[wbIndex];

                    if (wb == null)
                    {
                        continue;
                    }

                    names = wb.Names;

                    if (names == null || names.Count <= 0)
                    {
                        continue;
                    }

                    var foundGlobalName = false;
                    Excel.Name name = null;
                    string refersTo = null;
                    string nameText;
                    // Each pass asks the Names collection for Name again. Deleting the entry just
                    // returned lets the next lookup reach another entry with the same text, so the
                    // loop works through duplicates one at a time.
                    do
                    {
                        // These are reset on every pass so that text from a deleted name does not
                        // decide the checks for the next one.
                        nameText = null;
                        foundGlobalName = false;
                        name = GetName(names);
                        if (name == null)
                        {
                            // A null name means this workbook has no usable entry left; the check
                            // after the loop then skips the workbook.
                            break;
                        }

                        try
                        {
                            nameText = name.Name;
                            refersTo = Convert.ToString(name.RefersTo);
                        }
                        catch (Exception e)
                        {
                            ErrorLogger.LogError(e, MethodSource.Library, false, $"FillSourceRanges");
                        }
                        
                        if (string.IsNullOrEmpty(refersTo) || string.IsNullOrEmpty(nameText))
                        {
                            //If the name can't be read or is empty, keep looking
                            continue;
                        }

                        // A formula containing #REF points at deleted cells. The name is removed
                        // and the lookup runs again.
                        if (refersTo.Contains("#REF"))
                        {
                            //Name that refers to a range that doesn't exist means something is wrong with this workbook,
                            //so we delete that name
                            name.Delete();
                            foundGlobalName = false;
                            continue;
                        }

                        //We've found a name, now we need to see if it's a global name or not
                        //If it is a global name we can stop looking, since only 1 name with a
                        //given can exist per workbook in the global scope
                        foundGlobalName = NameIsGlobal(name);
                        // Loop exit with a workbook-scope name in hand.
                        if (foundGlobalName)
                        {
                            //We've found a global name, so now we break to continue with
                            //that name
                            break;
                        }

                        //If we've found a name that isn't global, we delete it
                        try
                        {
                            name.Delete();
                            Marshal.ReleaseComObject(name);
                            continue;
                        }
                        catch
                        {
                            //Swallow because we failed to delete, keep name and stop looking: it would be fetched again
                            break;
                        }

                    } while (!foundGlobalName);

                    // Skips workbooks where the lookup ended without a name.
                    if (name == null)
                    {
                        continue;
                    }

                    //We've found a global name, so we get the address it refers to
                    RefersTo address = ExcelLinkSourceController.GetNameAddress(name);

                    //Even though we have a global name, it might not actually refer
                    //to a range, so we try and parse the name a different way
                    if (address.IsEmpty)
                    {
                        // Fallback that parses the formula text itself. For example,
                        // "=Sheet1!$A$1" splits at "!" into "=Sheet1" and "$A$1", which gives
                        // Sheet "Sheet1" and Address "$A$1".
                        address = ExcelLinkSourceController.ParseNameAddress(refersTo);
                    }

                    //We've found at least one range so we set up a link source
                    ExcelLinkSource linkSource = new ExcelLinkSource(wb, name, address);

                    //Set up a link
                    var link = new ExcelLink(this, linkSource);
                    Sources.Add(link);
                    
                    // As with charts, only the first workbook with a match sets Source and calls
                    // Update.
                    if (sourcesTaken != 0)
                    {
                        continue;
                    }

                    Source = linkSource;

                    Update(wb, address);
                    
                    ++sourcesTaken;
                }
                finally
                {
                    if (wb != null)
                    {
                        Marshal.ReleaseComObject(wb);
                    }

                    if (names != null)
                    {
                        Marshal.ReleaseComObject(names);
                    }
                }
            }
        }

        /// <summary>
        /// Names.Item throws when no name matches, so a missing name comes back as null instead of
        /// an exception.
        /// </summary>
        private Excel.Name GetName(Excel.Names names)
        {
            try
            {
                return names.Item(Name);
            }
            catch
            {
                // Swallow, obviously doesn't match
            }

            return null;
        }

        /// <summary>
        /// Decides whether a name has workbook scope. The text is checked first: sheet-scope names
        /// read like "Sheet1!MyName", and #REF marks a broken name. After that, the name's Parent
        /// is inspected, and the parent object is released in the finally block.
        /// </summary>
        private bool NameIsGlobal(Excel.Name name)
        {
            object parent = null;

            try
            {
                var nameText = name.Name;

                if (string.IsNullOrEmpty(nameText))
                {
                    return false;
                }

                //Local names in Excel are returned with their Worksheet prefixed so we ckeck to see if
                //there are any characters that indicate the name is prefixed with anything
                if (nameText.Contains("!"))
                {
                    //Looks like local name found
                    return false;
                }

                if (nameText.Contains("#REF"))
                {
                    //Name refers to a Range that doesn't exist, which can't be valid
                    return false;
                }

                //The only way to determine whether a name is a global name or a worksheet name is to see the type of the parent
                parent = name.Parent;
                if (parent == null)
                {
                    return false;
                }
                
                // A sheet-scope name's Parent is its worksheet; any parent that is not reported as
                // a Worksheet counts as workbook scope.
                if (COMUtil.GetType(parent) == ComType.Worksheet)
                {
                    return false;
                }

                return true;
            }
            finally
            {
                if (parent != null && Marshal.IsComObject(parent))
                {
                    Marshal.ReleaseComObject(parent);
                }
            }
        }

        /// <summary>
        /// Compares the string form of this link's chart source with the string form of the given
        /// chart; the result is false when there is no source, the source holds no chart, or the
        /// argument is null.
        /// </summary>
        internal bool IsSource(Links.ExportableChart chartItem)
        {
            if (Source == null)
            {
                return false;
            }

            if (Source.ChartSource == null)
            {
                return false;
            }

            if (chartItem == null)
            {
                return false;
            }

            return Source.ChartSource.ToString().Equals(chartItem.ToString());
        }
    }
}
