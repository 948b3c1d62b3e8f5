using IxreLio.Common.Util;

namespace IxreLio.Common.ExcelLinks
{
    using Excel = Microsoft.Office.Interop.Excel;

    public static class ExcelLinkSourceController
    {
        public static RefersTo ParseChartAddress(Excel.Shape s, Excel.Worksheet ws )
        {
            Excel.Range r = null;
            RefersTo rt = new RefersTo()
            {
                Sheet = ws.Name,
                Address = (r = ExcelUtil.GetChartRange(s))?.Address[true, true],
                ChartName = s.Name,
                IsEmpty = true,
                TopLeftText = ""
            };

            try
            {
                rt.IsEmpty = string.IsNullOrEmpty(rt.Sheet) || string.IsNullOrEmpty(rt.Address);
                return rt;
            }
            finally
            {
                if (r!= null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(r);
                }
            }
        }

        public static RefersTo GetNameAddress(Excel.Name n)
        {
            RefersTo rt = new RefersTo()
            {
                Sheet = null,
                Address = null,
                ChartName = null,
                IsEmpty = true,
                TopLeftText = "",
            };

            if (n == null)
            {
                return rt;
            }

            Excel.Range s = null;

            Excel.Range cells = null;
            Excel.Range range= null;
            Excel.Worksheet ws = null;

            try
            {
                try
                {
                    s = n.RefersToRange;
                }
                catch
                {
                    // The name refers to a constant or a formula, not to a range
                    return rt;
                }

                if (s == null)
                {
                    return rt;
                }

                try
                {
                    cells = s.Cells;
                    range = (Excel.Range)cells?[1, 1];
                    rt.TopLeftText = System.Convert.ToString(range?.Text);
                }
                catch
                {
                    // Swallow if this can't be parsed, it basically means
                    // there's some very bad data in this cell
                }

                //Set the Address
                rt.Address = s.Address[true, true];

                //Get Sheet Name Object
                ws = (Excel.Worksheet)s.Parent;

                if (ws == null)
                {
                    return rt;
                }

                //Set the name, and address if we can get it
                rt.Sheet = ws.Name;

                //Check if it is empty
                rt.IsEmpty = string.IsNullOrEmpty(rt.Sheet) || string.IsNullOrEmpty(rt.Address);
                return rt;
            }
            finally
            {
                if (ws != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                }

                if (range != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(range);
                }

                if (cells != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(cells);
                }

                if (s != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(s);
                }
            }
        }
        
        public static RefersTo ParseNameAddress(string address)
        {
            RefersTo rt = new RefersTo()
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
                return rt;
            }

            var parts = address.Split(new[] { '!' });

            if (parts == null || parts.Length < 2)
            {
                //Spliting didn't work out, so probably a bad name,
                //but still not a bad range, so we don't cause more
                //problems by dealing with invalid names
                return rt;
            }

            var n = parts[0]?.Replace("\"", "")?.Replace("'", "")?.Replace("=", "");
            var a = parts[1]?.Replace("\"", "");
            rt.Sheet = n;
            rt.Address = a;
                    
            //Check if it is empty
            rt.IsEmpty = string.IsNullOrEmpty(rt.Sheet) || string.IsNullOrEmpty(rt.Address);
            return rt;
        }
    }
}
