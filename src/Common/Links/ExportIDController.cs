/*
 * Assigns identifying names to exported Excel charts and ranges, and writes link text onto
 * PowerPoint and Word objects. A chart's identifier is stored in its shape's alternative text, and
 * a range's identifier becomes a workbook-level defined name; both come from CreateNameHash and
 * are returned with the object's address in a NamedExport. Before naming a range, IsDuplicate
 * scans the workbook's names so that an existing name for the same reference is reused rather than
 * added again. The other methods store an ExcelLink's string form in a PowerPoint tag, a hyperlink
 * screen tip, a Word field code or Word shape alternative text, and report success as a bool.
 * Several methods release the COM objects they fetch in finally blocks.
 */
using System;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using IxreLio.Common.Errors;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;

namespace IxreLio.Common.Links
{
    internal static class ExportIDController
    {
        /// <summary>
        /// Result of naming an export: Name is the generated or reused identifier, Address is the
        /// shape name for charts or the A1 address for ranges, and IsEmpty is true when either of
        /// them is missing.
        /// </summary>
        public struct NamedExport
        {
            public string Name;
            public string Address;

            public bool IsEmpty;
        }

        internal static NamedExport NameExportChart(ExportableChart chart)
        {
            // Starts out empty, so an early return reports that nothing was named.
            NamedExport chartInfo = new NamedExport { Name = null, Address = null, IsEmpty = true };

            Shape s = null;
            Chart c = null;
            Worksheet w = null;

            try
            {
                //Get the chart the shape belongs to, so that we can use
                // its Chart Name for unique naming
                s = chart.GetShape();
                c = chart.GetChart();
                w = ExcelUtil.GetWorksheet(chart);

                // Without a shape there is nowhere to store the identifier; the finally block
                // still releases the chart and worksheet if they were obtained.
                if (s == null)
                {
                    return chartInfo;
                }


                //Get the Shape object that represents the chart image
                string altText = s.AlternativeText;
                chartInfo.Address = s.Name;

                //Adding the link as alternative text, so that the html interpreter
                // knows where to add the hyperlink
                if (string.IsNullOrEmpty(altText))
                {
                    // Workbook name plus chart name is the hash input, but the timestamp in
                    // CreateNameHash makes the identifier differ from one second to the next, so
                    // it is generated only once and kept in the alt text.
                    string workbookName = chart.WorkbookName;
                    string chartName = c.Name;
                    string linkID = CreateNameHash(workbookName + chartName, LinkType.Chart);

                    if (!string.IsNullOrEmpty(linkID))
                    {
                        s.AlternativeText = linkID;
                        chartInfo.Name = linkID;
                    }
                }
                else
                {
                    // Reusing existing alt text keeps the chart's identifier stable across
                    // repeated exports.
                    chartInfo.Name = altText;
                }

                chartInfo.IsEmpty = string.IsNullOrEmpty(chartInfo.Name) || string.IsNullOrEmpty(chartInfo.Address);

                return chartInfo;
            }
            finally
            {
                if (c != null)
                {
                    Marshal.ReleaseComObject(c);
                }

                if (w != null)
                {
                    Marshal.ReleaseComObject(w);
                }

                if (s != null)
                {
                    Marshal.ReleaseComObject(s);
                }
            }
        }


        public static NamedExport NameExportRange(Range r, Worksheet worksheet, Workbook workbook, LinkType exportType)
        {
            NamedExport rangeInfo = new NamedExport { Name = null, Address = null, IsEmpty = true };

            if (r == null || worksheet == null)
            {
                return rangeInfo;
            }

            //Name the range if it has no name
            
            string sheetAddress = r.get_Address(Type.Missing,Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
            // Bare sheet names matching the pattern are used as they are, and others are quoted
            // with inner apostrophes doubled, e.g. Sales stays Sales, "Q1 Data" becomes 'Q1 Data',
            // and It's becomes 'It''s'.
            string sheetName = Regex.IsMatch(worksheet.Name, @"^[A-Za-z_][\w\.]*$") ? worksheet.Name : "'" + worksheet.Name.Replace("'", "''") + "'";
            // With default absolute addressing this yields e.g. Sales!$A$1:$B$3, the form
            // IsDuplicate compares against each name's RefersTo once an equals sign is put in
            // front.
            string refersTo = sheetName + "!" + sheetAddress;

            rangeInfo.Address = sheetAddress;
            
            if (!IsDuplicate(workbook, refersTo, out string existingName) && !string.IsNullOrEmpty(refersTo))
            {
                string newName = CreateNameHash(refersTo, exportType);

                if (!string.IsNullOrEmpty(newName)) 
                {
                    // Adds a visible workbook-level name that points at the range itself.
                    workbook.Names.Add(newName,  r, false);
                    rangeInfo.Name = newName;
                }
            }
            else
            {
                // Reuses the name that already refers to this exact reference, so repeated exports
                // do not pile up names.
                rangeInfo.Name = existingName;
            }

            rangeInfo.IsEmpty = string.IsNullOrEmpty(rangeInfo.Name) || string.IsNullOrEmpty(rangeInfo.Address);

            return rangeInfo;
        }


        /// <summary>
        /// Returns true with the first name whose RefersTo text equals "=" + refersTo, e.g.
        /// "=Sales!$A$1:$B$3"; any COM error ends the scan and the method reports no duplicate.
        /// </summary>
        private static bool IsDuplicate(Workbook wb, string refersTo, out string existingName)
        {
            existingName = null;
            Names names = null;

            try
            {
                names = wb.Names;

                if (names == null || names.Count <= 0)
                {
                    return false;
                }

                // The Names collection is 1-based.
                for (int i = 1; i <= names.Count; i++)
                {
                    Name n = null;
                    try
                    {
                        n = names.Item(i);

                        if (n.RefersTo == null || !Convert.ToString(n.RefersTo).Equals("=" + refersTo))
                        {
                            continue;
                        }

                        existingName = n.Name;
                        return true;
                    }
                    finally
                    {
                        // Each Name is released every time round the loop, including on the early
                        // return.
                        if (n != null)
                        {
                            Marshal.ReleaseComObject(n);
                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {
                if (names != null)
                {
                    Marshal.ReleaseComObject(names);
                }
            }

            return false;
        }

        /// <summary>
        /// Generates a name for the exported item from a type prefix, a hash of the given text and the current time, and the export type
        /// </summary>
        private static string CreateNameHash(string name, LinkType exportType)
        {
            // The sortable "s" format gives yyyy-MM-ddTHH:mm:ss with a fixed culture, so the hash
            // input does not depend on regional settings.
            string time = DateTime.Now.ToString("s", CultureInfo.GetCultureInfo("en-US"));

            string hashResult = null;
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                string hashInput = name + time;
                byte[] inputBytes = Encoding.ASCII.GetBytes(hashInput);
                // BitConverter gives dash-separated uppercase hex pairs; removing the dashes
                // leaves 64 hex characters for the 32-byte digest.
                hashResult = BitConverter.ToString(sha256.ComputeHash(inputBytes)).Replace("-", "");
            }

            // Range exports get one prefix, and every other LinkType gets the chart prefix.
            string prefix = exportType == LinkType.Range ? "___VVRNG_" : "___VVCHRT";

            if (!string.IsNullOrEmpty(hashResult))
            {
                // The D format writes the enum's numeric value, so the result is prefix, 64 hex
                // characters, then the type number.
                return string.Format("{0}{1}{2:D}", prefix, hashResult, exportType);
            }

            return null;
        }

        /// <summary>
        /// The target is dynamic so that any PowerPoint object exposing Tags can be passed; a
        /// missing member or any COM failure lands in the empty catch and returns false.
        /// </summary>
        internal static bool AddTagToPpShape(dynamic withTags, ExcelLink link)
        {
            Microsoft.Office.Interop.PowerPoint.Tags tags = null;

            try
            {
                if (withTags == null)
                {
                    return false;
                }

                tags = withTags.Tags;

                if (tags == null)
                {
                    return false;
                }



                // Deleting the key first leaves the tag holding only the latest link text.
                tags.Delete("$$JALMERIALINK$$");
                tags.Add("$$JALMERIALINK$$", link.ToString());

                return true;
            }
            catch
            {

            }
            finally
            {
                if (tags != null)
                {
                    Marshal.ReleaseComObject(tags);
                }
            }

            return false;

        }

        internal static bool AddLinkIdToPpHyperlink(Microsoft.Office.Interop.PowerPoint.Hyperlink h, ExcelLink link)
        {
            try
            {
                // The link text is kept in the hyperlink's screen tip, and any failure to set it
                // returns false.
                h.ScreenTip = link.ToString();
                return true;
            }
            catch
            {

            }


            return false;
        }

        internal static bool AddLinkIdToWordField(Microsoft.Office.Interop.Word.Field field, ExcelLink link)
        {
            Microsoft.Office.Interop.Word.Range r = null;

            try
            {
                r = field.Code;

                if (r == null)
                {
                    return false;
                }

                // Replaces the field's whole code text with the link string.
                r.Text = link.ToString();

                return true;
            }
            catch
            {

            }
            finally
            {
                if (r != null)
                {
                    Marshal.ReleaseComObject(r);
                }
            }



            return false;
        }

        /// <summary>
        /// When both shapes are given only sh is written, and inlineSh is ignored.
        /// </summary>
        internal static bool AddTagToWordShapeOrInlineShape(ExcelLink link, Microsoft.Office.Interop.Word.Shape sh = null, Microsoft.Office.Interop.Word.InlineShape inlineSh = null)
        {
            try
            {

                if (sh == null && inlineSh == null)
                {
                    return false;
                }

                bool success = false;
                // Up to five attempts are made, and each one is verified by reading the value
                // back.
                int retries = 5;
                int retryCount = 0;

                string data = link.ToString();
                do
                {

                    try
                    {
                        if (sh != null)
                        {
                            // Clearing the text before writing makes the read-back test the new
                            // write rather than a value left from before.
                            sh.AlternativeText = null;
                            sh.AlternativeText = data;
                            success = sh.AlternativeText.Equals(data);
                        }
                        else if (inlineSh != null)
                        {
                            inlineSh.AlternativeText = null;
                            inlineSh.AlternativeText = data;
                            success = inlineSh.AlternativeText.Equals(data);
                        }

                        if (success)
                        {
                            return true;
                        }

                    }
                    catch (Exception e)
                    {
                        // Failures are logged each time without stopping the loop, and a null
                        // read-back fails here too; after five failed attempts the method returns
                        // false.
                        ErrorLogger.LogError(e, MethodSource.Library, false, "AddTagToWordShapeOrInlineShape");
                        success = false;
                    }

                    retryCount++;

                } while (retryCount < retries && !success);

            }
            catch
            {

            }

            return false;

        }



    }
}
