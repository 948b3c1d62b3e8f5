/*
 * Holds one reference to a range or chart in a workbook, and turns it into and back from a text id
 * whose eight fields are joined by "#.#". ToString writes the id and ParseString reads it back in
 * the same field order, so the two must change together. Relocate points a link at a new place,
 * either from a ReconnectLinkData, whose workbook, sheet and range COM objects are looked up and
 * released here, or directly from Excel objects. It keeps a copy of the old Source in
 * PreviousSource first. GoToSource activates the matching file, sheet and range or chart through
 * Source.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.Errors;
using IxreLio.Common.ExcelLinks.Reconnect;
using IxreLio.Common.Links;
using IxreLio.Common.Util;
using Enumerable = System.Linq.Enumerable;

namespace IxreLio.Common.ExcelLinks
{
    internal class ExcelLink
    {
        /// <summary>
        /// Number of fields in the text id. ParseString ignores ids with fewer parts than this and
        /// leaves every property at its default.
        /// </summary>
        private const int Properties = 8;
        private const string PropertySeparator = "#.#";
        private const string DateFormat = "HH:mm dd.MM.yyyy";
        public ExcelLinkSource Source { get; set; }
        public ExcelLinkSource PreviousSource { get; set; }
        /// <summary>
        /// Shown place of the target: Sheet "Data" and Address "B2:C5" give "[Data] B2:C5", and an
        /// empty Sheet gives the address alone.
        /// </summary>
        public string Location => string.IsNullOrEmpty(Sheet) ? Address : $"[{Sheet}] {Address}";

        public LinkVersion Version { get; set; }

        public string Path { get; set; } = "No Path";
        public string Filename { get; set; } = "No Filename";
        public string Sheet { get; set; } = "No Sheet";
        public string Name { get; set; } = "No Name";
        public string Address { get; set; } = "No Address";
        public string User { get; set; } = "No User";
        public string Date { get; set; } = "No Date";

        public LinkType Type { get; set; } = LinkType.None;
        public bool IsValid => Validate();
        /// <summary>
        /// Only ParseString sets this to false, when the id has no separator. It stays true for an
        /// empty id and for ids that are too short.
        /// </summary>
        public bool IsLink { get; private set; } = true;
        public ExcelLink(string path, string filename, string sheet, string name, string address, LinkType type)
        {
            Type = type;
            Name = name;
            Path = path;
            Filename = filename;
            Sheet = sheet;
            Address = address;
            // Stamps Date with the current local time and User with the Windows user name, so
            // every link built here carries fresh metadata, including copies made by the source
            // constructor.
            UpdateMetadata();
        }
        public ExcelLink(string linkId)
        {
            ParseString(linkId);
        }
        /// <summary>
        /// Copies the fields of another link, then moves it to the given source. Path and file come
        /// from the source workbook, while sheet and address change only when the source's RefersTo
        /// is not empty.
        /// </summary>
        public ExcelLink(ExcelLink copy, ExcelLinkSource source)
            : this (copy.Path, copy.Filename, copy.Sheet, copy.Name, copy.Address, copy.Type)
        {
            Path = source.WorkbookPath;
            Filename = source.WorkbookName;
            UpdateAddress(source.RefersTo);
            Source = source;
        }
        /// <summary>
        /// Activates the source file and sheet first. With SourceType.Item, a Range link then goes
        /// to its range and every other type goes to its chart, while SourceType.Sheet stops at the
        /// sheet. Without a Source nothing happens, and a message box appears only when silent is
        /// false.
        /// </summary>
        public void GoToSource(SourceType type = SourceType.Item, bool silent = true)
        {
            if(Source == null)
            {
                if (!silent)
                {
                    MessageBox.Show("No source for this link could be found. Please make sure the source file is open in E.", "JalmeRia Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            Source.GoToFile();
            Source.GoToSheet();

            switch (type)
            {
                case SourceType.Item:
                    if (Type == LinkType.Range)
                    {
                        Source.GoToRange();
                        return;
                    }
                    Source.GoToChart();
                    break;

                case SourceType.Sheet:
                    Source.GoToSheet();
                    break;
            }
        }
        /// <summary>
        /// Fills the properties from an id made by ToString: "p#.#f#.#s#.#n#.#A1#.#d#.#u#.#1" sets
        /// Path to "p" and Type to the enum value 1. Parts past the eighth are ignored, and a
        /// non-numeric eighth part makes Convert.ToInt32 throw. Version is set to First only here.
        /// </summary>
        public void ParseString(string linkId)
        {
            if (string.IsNullOrEmpty(linkId))
            {
                return;
            }

            if (!linkId.Contains(PropertySeparator))
            {
                IsLink = false;
                return;
            }

            string[] parts = ParseProperties(linkId);
            if(parts == null || parts.Length < Properties)
            {
                return;
            }
            Path = parts[0];
            Filename = parts[1];
            Sheet = parts[2];
            Name = parts[3];
            Address = parts[4];
            Date = parts[5];
            User = parts[6];
            Type = (LinkType) Convert.ToInt32(parts[7]);
            Version = LinkVersion.First;
        }
        /// <summary>
        /// Copies the workbook's full path and name into Path and Filename. A null workbook changes
        /// nothing, and an exception ends the update silently, possibly after Path has already been
        /// set.
        /// </summary>
        internal void UpdateSource(Workbook wb)
        {
            try
            {
                if (wb == null)
                {
                    return;
                }
                Path = wb.FullName;
                Filename = wb.Name;
            }
            catch
            {
                // ignored
            }

        }
        internal void UpdateDateToLastWriteTime()
        {
            try
            {
                // Uses the same format and culture as UpdateMetadata, so both kinds of Date text
                // look alike. Failures are logged and Date keeps its old value.
                Date = File.GetLastWriteTime(Path).ToString(DateFormat, CultureInfo.GetCultureInfo("en-US"));
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library, false, "UpdateDateToLastWriteTime");
            }
        }
        internal void UpdateAddress(RefersTo refersTo)
        {
            // An empty RefersTo leaves the current sheet and address untouched.
            if (refersTo.IsEmpty)
            {
                return;
            }

            Sheet = refersTo.Sheet;
            Address = refersTo.Address;
        }
        
        /// <summary>
        /// Restores every serialized field from an earlier snapshot and leaves Version, Source,
        /// PreviousSource and IsLink as they are. A null snapshot throws on the first read, before
        /// anything changes, and the method returns false.
        /// </summary>
        internal bool Revert(ExcelLink oldState)
        {
            try
            {
                Path = oldState.Path;
                Filename = oldState.Filename;
                Sheet = oldState.Sheet;
                Name = oldState.Name;
                Address = oldState.Address;
                Date = oldState.Date;
                User = oldState.User;
                Type = oldState.Type;
                return true;
            }
            catch
            {
            }

            return false;
        }
        /// <summary>
        /// Resolves the workbook and worksheet by name. It takes the chart path when a chart is
        /// given or no range address exists, and otherwise reads the range from the sheet. The
        /// finally block releases each COM object looked up here after the inner Relocate has used
        /// it, on every return path.
        /// </summary>
        internal bool Relocate(ReconnectLinkData data)
        {
            if(data == null)
            {
                return false;
            }
            Workbook wb = ExcelUtil.GetWorkbook(data.WorkbookName);
            Microsoft.Office.Interop.Excel.Worksheet ws = ExcelUtil.GetWorksheet(data.WorksheetName, data.WorkbookName);
            Microsoft.Office.Interop.Excel.Range range = null;

            try
            {
                if(wb == null || ws == null)
                {
                    return false;
                }

                if(string.IsNullOrEmpty(data.RangeAddress) || data.Chart != null)
                {
                    return Relocate(wb, ws, chart: data.Chart);
                }
                range = ws.get_Range(data.RangeAddress);

                if(range == null)
                {
                    return false;
                }

                return Relocate(wb, ws, range);
            }
            finally
            {
                if(wb != null)
                {
                    Marshal.ReleaseComObject(wb);
                }
                if(ws != null)
                {
                    Marshal.ReleaseComObject(ws);
                }
                if(range != null)
                {
                    Marshal.ReleaseComObject(range);
                }
            }

        }
        /// <summary>
        /// Records the current Source in PreviousSource, then creates a named export for a Chart or
        /// Range link and takes its name and address together with the sheet name. Any other link
        /// type, a missing chart or range, an empty export or an exception gives false. Path and
        /// Filename are updated from wb before the export is made, so they stay changed even when
        /// the export comes back empty.
        /// </summary>
        internal bool Relocate(Workbook wb, Microsoft.Office.Interop.Excel.Worksheet ws, Microsoft.Office.Interop.Excel.Range range = null, ExportableChart chart = null)
        {
            try
            {
                PreviousSource = new ExcelLinkSource(Source);

                ExportIDController.NamedExport export;
                switch (Type)
                {
                    case LinkType.Chart:
                        if (chart == null)
                        {
                            return false;
                        }
                        UpdateSource(wb);
                        export = ExportIDController.NameExportChart(chart);
                        if (export.IsEmpty)
                        {
                            return false;
                        }
                        Name = export.Name;
                        Address = export.Address;
                        Sheet = ws.Name;
                        return true;

                    case LinkType.Range:
                        if (range == null)
                        {
                            return false;
                        }
                        UpdateSource(wb);
                        export = ExportIDController.NameExportRange(range, ws, wb, Type);
                        if (export.IsEmpty)
                        {
                            return false;
                        }
                        Name = export.Name;
                        Address = export.Address;
                        Sheet = ws.Name;
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Applies a workbook and target in one call: path and file come from the workbook, then
        /// sheet and address unless the target is empty.
        /// </summary>
        public void Update(Workbook wb, RefersTo refersTo)
        {
            UpdateSource(wb);
            UpdateAddress(refersTo);
        }

        public void UpdateMetadata()
        {
            Date = DateTime.Now.ToString(DateFormat, CultureInfo.GetCultureInfo("en-US"));
            User = Environment.UserName;
        }
        private string[] ParseProperties(string linkId)
        {
            return string.IsNullOrEmpty(linkId) ? null : linkId.Split(new[] { PropertySeparator }, StringSplitOptions.None);
        }
        /// <summary>
        /// Address is not checked, and the "No ..." defaults count as filled. A link made only of
        /// defaults therefore fails solely because Type is None.
        /// </summary>
        private bool Validate()
        {
            return !(string.IsNullOrEmpty(Path) 
                     || string.IsNullOrEmpty(Filename) 
                     || string.IsNullOrEmpty(Name)
                     || string.IsNullOrEmpty(Date)
                     || string.IsNullOrEmpty(Sheet)
                     || string.IsNullOrEmpty(User) 
                     || Type == LinkType.None);
        }
        /// <summary>
        /// Writes the eight fields in the order ParseString reads them, with Type as its integer
        /// value. Version and Source are not part of the id.
        /// </summary>
        public override string ToString()
        {

            string[] values = { Path, Filename, Sheet, Name, Address, Date, User, Convert.ToString((int) Type)};

            return String.Join(PropertySeparator, values);
        }
    }
}
