using IxreLio.Common.Util;

namespace IxreLio.Common.ExcelLinks
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Builds RefersTo values from a chart shape, from a defined name, or from a name's refers-to
    /// text.
    /// </summary>
    public static class ExcelLinkSourceController
    {
        public static RefersTo ParseChartAddress(Excel.Shape shape, Excel.Worksheet ws )
        {
            Excel.Range chartRange = null;
            // chartRange is assigned inside the initializer so finally can release it.
            // Address[true, true] is absolute, e.g. $B$2:$D$10. A chart without a range leaves
            // Address null.
            RefersTo refersTo = new RefersTo()
            {
                Sheet = ws.Name,
                Address = (chartRange = ExcelUtil.GetChartRange(shape))?.Address[true, true],
                ChartName = shape.Name,
                IsEmpty = true,
                TopLeftText = ""
            };

            try
            {
                // A sheet or address that is null or empty marks the result empty, so a chart
                // without a range yields IsEmpty true.
                refersTo.IsEmpty = string.IsNullOrEmpty(refersTo.Sheet) || string.IsNullOrEmpty(refersTo.Address);
                return refersTo;
            }
            finally
            {
                if (chartRange!= null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(chartRange);
                }
            }
        }

        public static RefersTo GetNameAddress(Excel.Name name)
        {
            // This value is returned unchanged, with IsEmpty true, when the name is null, does not
            // refer to a range, or yields no worksheet.
            RefersTo refersTo = new RefersTo()
            {
                Sheet = null,
                Address = null,
                ChartName = null,
                IsEmpty = true,
                TopLeftText = "",
            };

            if (name == null)
            {
                return refersTo;
            }

            Excel.Range nameRange = null;

            Excel.Range cells = null;
            Excel.Range topLeftCell= null;
            Excel.Worksheet ws = null;

            try
            {
                try
                {
                    nameRange = name.RefersToRange;
                }
                catch
                {
                    // The name refers to a constant or a formula, not to a range
                    return refersTo;
                }

                if (nameRange == null)
                {
                    return refersTo;
                }

                try
                {
                    cells = nameRange.Cells;
                    topLeftCell = (Excel.Range)cells?[1, 1];
                    // Text is what the top-left cell displays. If reading it fails, TopLeftText
                    // stays "" and the address is still read.
                    refersTo.TopLeftText = System.Convert.ToString(topLeftCell?.Text);
                }
                catch
                {
                    // Swallow if this can't be parsed, it basically means
                    // there's some very bad data in this cell
                }

                //Set the Address
                refersTo.Address = nameRange.Address[true, true];

                //Get Sheet Name Object
                ws = (Excel.Worksheet)nameRange.Parent;

                // The address is already set here, but IsEmpty stays true because the sheet is
                // missing.
                if (ws == null)
                {
                    return refersTo;
                }

                //Set the name, and address if we can get it
                refersTo.Sheet = ws.Name;

                //Check if it is empty
                refersTo.IsEmpty = string.IsNullOrEmpty(refersTo.Sheet) || string.IsNullOrEmpty(refersTo.Address);
                return refersTo;
            }
            finally
            {
                if (ws != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                }

                if (topLeftCell != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(topLeftCell);
                }

                if (cells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cells);
                }

                if (nameRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(nameRange);
                }
            }
        }
        
        public static RefersTo ParseNameAddress(string address)
        {
            RefersTo refersTo = new RefersTo()
            {
                Sheet = null,
                Address = null,
                IsEmpty = true,
                TopLeftText = ""
            };

            if (string.IsNullOrEmpty(address))
            {
                //Nothing to parse, it's an empty range, but not technically
                //the same fault as something with a global name
                return refersTo;
            }

            // Only the first two parts are used. For example, ='Sheet 1'!$A$1:$B$2 gives sheet
            // Sheet 1 once quotes, apostrophes and = are stripped, and address $A$1:$B$2. Text
            // after a second '!' is dropped.
            var parts = address.Split(new[] { '!' });

            if (parts == null || parts.Length < 2)
            {
                //Spliting didn't work out, so probably a bad name,
                //but still not a bad range, so we don't cause more
                //problems by dealing with invalid names
                return refersTo;
            }

            refersTo.Sheet = parts[0]?.Replace("\"", "")?.Replace("'", "")?.Replace("=", "");
            // Only double quotes are removed from the address, so the $ signs stay.
            refersTo.Address = parts[1]?.Replace("\"", "");
                    
            //Check if it is empty
            refersTo.IsEmpty = string.IsNullOrEmpty(refersTo.Sheet) || string.IsNullOrEmpty(refersTo.Address);
            return refersTo;
        }
    }
}
