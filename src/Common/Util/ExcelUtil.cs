using System;
using IxreLio.Common.Errors;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IxreLio.Excel.Selection;

namespace IxreLio.Common.Util
{
	/// <summary>
	/// Static Utility methods and constants for Excel applications
	/// </summary>
	internal static class ExcelUtil
	{

		#region APPS

		/// <summary>
		/// Get a reference to an Excel application to work on. 
		/// This is the current instance if the Plugin/AddIn is running in Excel, otherwise it will create a new Excel instance
		/// Release must always be called
		/// </summary>
		/// <returns>application object</returns>
		internal static Microsoft.Office.Interop.Excel._Application GetExcelApp(out bool release)
		{
			var xlApp = ThisAddIn.Instance?.HostApplication as Microsoft.Office.Interop.Excel._Application;
			release = xlApp == null;

			if (xlApp == null)
				xlApp = COMUtil.GetCOMObject<Microsoft.Office.Interop.Excel._Application>(COMNames.Excel);

			return xlApp;
		}
		#endregion

		#region RANGE
		/// <summary>
		/// Get the excel range
		/// </summary>
		/// <returns></returns>
		internal static Microsoft.Office.Interop.Excel.Range GetRange(this ExcelItem i)
		{
			if (i == null) return null;
			return GetRange(i.WorksheetName, i.RangeAddress, i.WorkbookName);
		}

		internal static Microsoft.Office.Interop.Excel.Range GetRange(string worksheetName, string rangeAddress, string workbookName = null)
		{
			Worksheet sheet = null;
			try
			{
				sheet = GetWorksheet(worksheetName, workbookName);
				if (sheet == null) return null;
				return sheet.Range[rangeAddress];
			}
			finally
			{
				if (sheet != null)
					Marshal.ReleaseComObject(sheet);
			}
		}

		internal static Microsoft.Office.Interop.Excel.Chart GetChartSheet(string name, string wbName = null)
		{
			Microsoft.Office.Interop.Excel.Workbook wb = null;
			Sheets charts = null;
			try
			{
				wb = GetWorkbook(wbName);
				if (wb == null) return null;
				charts = wb.Charts;
				if (charts == null || charts.Count <= 0) return null;

				return (Chart)charts[name];
			}
			finally
			{
				if (wb != null)
					Marshal.ReleaseComObject(wb);
				if (charts != null)
					Marshal.ReleaseComObject(charts);
			}
		}

		internal static string GetTopLeftCellValue(string wb, string ws, string address)
		{
			if (string.IsNullOrEmpty(address)) return null;
			var sheet = ExcelUtil.GetWorksheet(ws, wb);
			if (ws == null || sheet == null) return null;
			Microsoft.Office.Interop.Excel.Range r = null;
			Microsoft.Office.Interop.Excel.Range c = null;
			Microsoft.Office.Interop.Excel.Range f = null;
			try
			{
				r = sheet.Range[address];
				if (r == null) return null;
				c = r.Cells;
				if (c == null) return null;
				f = c[1, 1];
				if (f == null) return null;

				return Convert.ToString(f.Text);
			}
			finally
			{
				if (r != null)
					Marshal.ReleaseComObject(r);
				if (c != null)
					Marshal.ReleaseComObject(c);
				if (f != null)
					Marshal.ReleaseComObject(f);
				if (sheet != null)
					Marshal.ReleaseComObject(sheet);
			}
		}
		#endregion

		#region NAMES

		/// <summary>
		/// Get the given name or naming source from excel (it its there)
		/// </summary>
		/// <returns>the name or null if not found (won't create it)</returns>
		internal static Microsoft.Office.Interop.Excel.Name GetName(ExcelItem i)
		{
			if (i == null) return null;
			if (string.IsNullOrEmpty(i.Name))
				return null;
			//we need a name to be able to get the object, otherwise we have to enumerate the collection 
			//and get all names to find a match - too time-consuming..

			Names names;
			if (i.IsGlobalName)
				names = GetNames(i.WorkbookName, NameSource.Workbook);
			else
				names = GetNames(i.WorksheetName, NameSource.Worksheet, i.WorkbookName);
			if (names == null) return null;

			try
			{
				return names.Item(i.Name);
			}
			catch
			{
				return null;
			}
			finally
			{
				if (names != null)
					Marshal.ReleaseComObject(names);
			}
		}

		/// <summary>
		/// Get the given name or naming source from excel (it its there)
		/// </summary>
		/// <returns>the name or null if not found</returns>
		internal static Microsoft.Office.Interop.Excel.Names GetNames(string name = null, NameSource source = NameSource.Workbook, string workbookName = null)
		{
			Microsoft.Office.Interop.Excel._Application xlApp;
			var release = false;
			xlApp = GetExcelApp(out release);

			Microsoft.Office.Interop.Excel.Workbook wb = null;
			Microsoft.Office.Interop.Excel.Worksheet ws = null;
			try
			{
				switch (source)
				{
					case NameSource.App:
						return xlApp.Names;
					case NameSource.Workbook:
						wb = GetWorkbook(name);
						if (wb == null) return null;
						return wb.Names;
					case NameSource.Worksheet:
						ws = GetWorksheet(name, workbookName);
						if (ws == null) return null;
						return ws.Names;
					default:
						return null;
				}
			}
			finally
			{
				if (wb != null)
					Marshal.ReleaseComObject(wb);
				if (release)
					if (xlApp != null)
						Marshal.ReleaseComObject(xlApp);
				if (ws != null)
					Marshal.ReleaseComObject(ws);
			}
		}
		#endregion

		#region WORKBOOK

		internal static Microsoft.Office.Interop.Excel.Workbook GetWorkbook(string name = null)
		{
			Microsoft.Office.Interop.Excel._Application xlApp;
			var release = false;
			xlApp = GetExcelApp(out release);
			//make sure app exists

			if (xlApp == null) return null;

			Workbooks wbs = null;
			
			if (string.IsNullOrEmpty(name))
			{
				return xlApp.ActiveWorkbook;
			}

			try
			{
				if (xlApp == null) return null;
				wbs = xlApp.Workbooks;
				if (wbs == null || wbs.Count <= 0) return null;

				return wbs[name];
			}
			catch
			{
				
			}
			finally
			{
				if (wbs != null)
					Marshal.ReleaseComObject(wbs);

				if (release)
					if (xlApp != null)
						Marshal.ReleaseComObject(xlApp);
			}

			return null;
		}
		#endregion

		#region SHAPE
		/// <summary>
		/// Get a shape from excel identified by its excel item
		/// </summary>
		/// <returns></returns>
		internal static Shape GetShape(ExcelItem i)
		{
			Shape s = null;
			if (i == null) return null;
			//if we have the shape id, we can use index
			if (i.ShapeID > 0)
				s = GetShape(i.ShapeID, i.WorksheetName, i.WorkbookName);
			if (s != null)
				return s;
			return GetShape(i.AlternativeText, i.Top, i.Left, i.WorksheetName, i.WorkbookName);
		}

		/// <summary>
		/// Get a shape from the current spreadsheet the shape is on
		/// </summary>
		/// <param name="alternativeText"></param>
		/// <param name="top"></param>
		/// <param name="left"></param>
		/// <returns></returns>
		internal static Shape GetShape(string alternativeText, double top, double left, string sheet = null, string wb = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet ws = null;
			Microsoft.Office.Interop.Excel.Shapes shapes = null;
			try
			{
				ws = GetWorksheet(sheet, wb);
				if (ws == null) return null;
				shapes = ws.Shapes;

				if (shapes == null || shapes.Count <= 0) return null;
				for (int i = 1; i <= shapes.Count; i++)
				{
					Shape s = null;
					bool release = true;
					try
					{
						s = shapes.Item(i);
						if (s == null) continue;
						if (!string.IsNullOrEmpty(alternativeText)
							&& alternativeText.Equals(s.AlternativeText))
						{
							release = false;
							return s;
						}

						if (s.Top != top)
							continue;
						if (s.Left != left)
							continue;
						release = false;
						return s;
					}
					finally
					{
						if (release && s != null)
							Marshal.ReleaseComObject(s);
					}
				}
				return null;
			}
			finally
			{
				if (ws != null)
					Marshal.ReleaseComObject(ws);
				if (shapes != null)
					Marshal.ReleaseComObject(shapes);
			}
		}

		internal static Shape GetShape(int id, string sheetname = null, string wbName = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet ws = null;
			Microsoft.Office.Interop.Excel.Shapes shapes = null;

			try
			{
				ws = GetWorksheet(sheetname, wbName);
				if (ws == null) return null;
				shapes = ws.Shapes;
				if (shapes == null || shapes.Count <= 0) return null;
				foreach (Shape s in shapes)
				{
					if (s.ID == id) return s;
					Marshal.ReleaseComObject(s);
				}
				return null;
			}
			finally
			{
				if (ws != null)
					Marshal.ReleaseComObject(ws);
				if (shapes != null)
					Marshal.ReleaseComObject(shapes);
			}
		}

		#endregion

		#region WORKSHEET
		/// <summary>
		/// Get the worksheet an item is on
		/// </summary>
		/// <returns></returns>
		internal static Worksheet GetWorksheet(ExcelItem i)
		{
			if (i == null) return null;
			return GetWorksheet(i.WorksheetName, i.WorkbookName);
		}

		internal static Worksheet GetWorksheet(string sheetname = null, string workbookName = null)
		{
			Microsoft.Office.Interop.Excel._Application xlApp;
			var release = false;
			xlApp = GetExcelApp(out release);
			//make sure app exists

			Microsoft.Office.Interop.Excel.Sheets sheets = null;
			Microsoft.Office.Interop.Excel.Workbook wb = null;

			try
			{
				if (xlApp == null) return null;

				if (string.IsNullOrEmpty(workbookName))
				{
					wb = xlApp.ActiveWorkbook;
					//try to get active workbook (the one the action is coming from)
				}
				else
				{
					wb = GetWorkbook(workbookName);
				}
				if (wb == null) return null;
				if (string.IsNullOrEmpty(sheetname))
				{
					return (Worksheet)wb.ActiveSheet;
				}
				sheets = wb.Sheets;
				if (sheets == null || sheets.Count <= 0) return null;

				return (Worksheet)sheets[sheetname];
			}
			catch
			{
				
			}
			finally
			{
				if (sheets != null)
					Marshal.ReleaseComObject(sheets);

				if (wb != null)
					Marshal.ReleaseComObject(wb);
				if (release)
					if (xlApp != null)
						Marshal.ReleaseComObject(xlApp);
			}

			return null;
		}

		#endregion

		#region CONTENT LOGIC
		private static dynamic GetCellContent(Microsoft.Office.Interop.Excel.Range r, ContentType t)
		{
			try
			{
				switch (t)
				{
					//values
					case ContentType.Values:
						return r.Value2;
					case ContentType.Formulas:
						return r.Formula;
				}
			}
			catch
			{

			}
			return null;
		}

		/// <summary>
		/// Set all cells in given range to values or formulas of given object
		/// </summary>
		/// <param name="values"></param>
		/// <param name="withCells">any Excel object that has a Cells object, i.e. Worksheet, or Range</param>
		/// <param name="type"></param>
		internal static void SetRangeContent(dynamic withCells, object[,] values, ContentType type = ContentType.Values)
		{
			Microsoft.Office.Interop.Excel.Range all = null;
			Microsoft.Office.Interop.Excel.Range sized = null;
			Microsoft.Office.Interop.Excel.Range firstCell = null;
			try
			{
				if (values == null) return;
				all = withCells.Cells as Microsoft.Office.Interop.Excel.Range;
				if (all == null) return;
				firstCell = all[1, 1] as Microsoft.Office.Interop.Excel.Range;
				if (firstCell == null) return;
				var rowCount = values.GetLength(0);
				var colCount = values.GetLength(1);
				sized = firstCell.Resize[rowCount, colCount];
				if (sized == null) return;

				switch (type)
				{
					//values
					case ContentType.Values:
						sized.Value2 = values;
						break;
					case ContentType.Formulas:
						sized.Formula = values;
						break;
				}

			}
			finally
			{
				if (all != null)
					Marshal.ReleaseComObject(all);
				if (sized != null)
					Marshal.ReleaseComObject(sized);
				if (firstCell != null)
					Marshal.ReleaseComObject(firstCell);
			}

		}

		/// <summary>
		/// Get all cell values/formulas of the given range
		/// </summary>
		/// <param name="withCells">AN Excel object that has the Cells object, i.e. Worksheet, or Range</param>
		/// <param name="valueType"></param>
		/// <returns></returns>
		internal static object[,] GetRangeContent(dynamic withCells, int rowStart = 1, int colStart = 1, int resizeRows = 0, int resizeCols = 0,  ContentType valueType = ContentType.Values)
		{
			if (rowStart <= 0 || colStart <= 0) return null;

			Microsoft.Office.Interop.Excel.Range r = null;
			Microsoft.Office.Interop.Excel.Range s = null;
			Microsoft.Office.Interop.Excel.Range s2 = null;
			Microsoft.Office.Interop.Excel.Range rows = null;
			Microsoft.Office.Interop.Excel.Range cols = null;
			try
			{
				r = withCells.Cells as Microsoft.Office.Interop.Excel.Range;
				if (r == null) return null;
				s = r[rowStart, colStart] as Microsoft.Office.Interop.Excel.Range;
				if (s == null) return null;

				if (resizeRows <= 1 && resizeCols <= 1)
				{
					object[,] r2 = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
					r2[1, 1] = GetCellContent(s, valueType);
					return r2;
				}

				rows = r.Rows as Microsoft.Office.Interop.Excel.Range;
				cols = r.Columns as Microsoft.Office.Interop.Excel.Range;
				resizeRows = Math.Max(resizeRows, 1);
				resizeCols = Math.Max(resizeCols, 1);
				if (resizeRows > rows.Count || resizeCols > cols.Count)
				{
					s2 = s.Resize[Math.Min(resizeRows, rows.Count), Math.Min(resizeCols, cols.Count)];
				}
				else
					s2 = s.Resize[resizeRows, resizeCols];
				if (s2 == null) return null;
				var content = GetCellContent(s2, valueType);
				if (content == null) return null;
				return (object[,])content;
			}
			catch
			{

			}
			finally
			{
				if (rows != null)
					Marshal.ReleaseComObject(rows);
				if (cols != null)
					Marshal.ReleaseComObject(cols);
				if (r != null)
					Marshal.ReleaseComObject(r);
				if (s != null)
					Marshal.ReleaseComObject(s);
				if (s2 != null)
					Marshal.ReleaseComObject(s2);
			}
			return null;
		}

		internal static bool CheckNameCountForUserApproval(Microsoft.Office.Interop.Excel.Workbook wb)
		{
			const int MAX_NAMES = 1000;
			const int MAX_NAMES_LIMIT = 10000;

			if (wb == null) return true;
			
			Microsoft.Office.Interop.Excel.Names ns = null;
			try
			{
				//Prevent operation on workbooks with lots of names (the operations will work, but they will be very slow (especially creating names))
				ns = wb.Names;
				if (ns == null || ns.Count <= MAX_NAMES) return true;
				
				var namecount = ns.Count;
				var message = string.Format("You have over {0} named Ranges in your selected file.", namecount);
				if (namecount < MAX_NAMES_LIMIT)
				{
					message += " Please be aware that the action you selected might take a bit longer because of this. You can use our FileCleaner tool to remove some of those names to speed up this process.\n\nDo you still want to update?";
					var result = MessageBox.Show(message, "Too many links", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					return result == DialogResult.Yes;
				}
				else
				{
					message += " Please use our FileCleaner tool in Excel to remove some of those names first before you can use this feature.";
					MessageBox.Show(message, "Too many links", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
			}
			finally
			{
				if (ns != null)
					Marshal.ReleaseComObject(ns);
			}
		}
		#endregion

		#region FORMULA ADDIN
		internal static string GetRangeText(Microsoft.Office.Interop.Excel.Range r)
		{
			if (r == null) return null;
			try
			{
				string t = Convert.ToString(r.Text);
				if (string.IsNullOrEmpty(t)) return null;
				return t.Trim();
			}
			catch
			{
				return null;
			}

		}
		
		internal static Microsoft.Office.Interop.Excel.Range GetHighlightRange(Microsoft.Office.Interop.Excel.Range r)
		{
			int MAX_OFFSET_ROW = 5;
			int MAX_OFFSET_COL = 4;
			try
			{
				if (r.Row == 0)
					MAX_OFFSET_ROW = 0;
				else if (r.Row <= MAX_OFFSET_ROW)
					MAX_OFFSET_ROW = r.Row - 1;

				if (r.Column == 0)
					MAX_OFFSET_COL = 0;
				else if (r.Column <= MAX_OFFSET_COL)
					MAX_OFFSET_COL = r.Column - 1;
				//Added offset to highlight the parent cell also while clickthrough action
			}
			catch
			{
			}

			try
			{
				var h = r.Offset[-MAX_OFFSET_ROW, -MAX_OFFSET_COL];
				if (h == null) return r;
				return h;
			}
			catch
			{
			}
			return null;
		}

		internal static Microsoft.Office.Interop.Excel.PivotTable GetPivotTable(int tableId, string wsName = null, string wb = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet ws = null;
			PivotTables pts = null;
			ws = GetWorksheet(wsName, wb);
			if (ws == null) return null;

			try
			{
				pts = ws.PivotTables();
				if (pts == null || pts.Count <= 0) return null;
				return pts.Item(tableId);
			}
			finally
			{
				if (ws != null)
					Marshal.ReleaseComObject(ws);
				if (pts != null)
					Marshal.ReleaseComObject(pts);
			}
		}

		internal static Microsoft.Office.Interop.Excel.FormatCondition GetFormatCondition(int formatId, string wsName = null, string wb = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet ws = null;
			ws = GetWorksheet(wsName, wb);
			if (ws == null) return null;
			Microsoft.Office.Interop.Excel.Range r = null;
			Microsoft.Office.Interop.Excel.FormatConditions fcs = null;
			try
			{
				r = ws.Cells;
				if (r == null) return null;
				fcs = r.FormatConditions;
				if (fcs == null || fcs.Count <= 0) return null;
				return (FormatCondition)fcs.Item(formatId);
			}
			finally
			{
				if (ws != null)
					Marshal.ReleaseComObject(ws);
				if (r != null)
					Marshal.ReleaseComObject(r);
				if (fcs != null)
					Marshal.ReleaseComObject(fcs);
			}
		}

		internal static Microsoft.Office.Interop.Excel.Series GetChartSeries(int seriesId, int chartId, string wsName = null, string wb = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet ws = null;
			ChartObjects cos = null;
			ChartObject co = null;
			Microsoft.Office.Interop.Excel.Chart c = null;
			SeriesCollection scoll = null;
			ws = GetWorksheet(wsName, wb);
			if (ws == null) return null;

			try
			{
				cos = ws.ChartObjects();
				if (cos == null || cos.Count <= 0) return null;
				co = (ChartObject)cos.Item(chartId);
				if (co == null) return null;
				c = co.Chart;
				if (c == null) return null;
				scoll = c.SeriesCollection();
				if (scoll == null || scoll.Count <= 0) return null;
				return scoll.Item(seriesId);
			}
			catch
			{
				return null;
			}
			finally
			{
				if (ws != null)
					Marshal.ReleaseComObject(ws);
				if (co != null)
					Marshal.ReleaseComObject(co);
				if (c != null)
					Marshal.ReleaseComObject(c);
				if (scoll != null)
					Marshal.ReleaseComObject(scoll);
				if (cos != null)
					Marshal.ReleaseComObject(cos);
			}

		}

		internal static Microsoft.Office.Interop.Excel.Range GetChartRange(this Shape sh)
		{
			Microsoft.Office.Interop.Excel.Range r1 = null;
			Microsoft.Office.Interop.Excel.Range r2 = null;
			bool release1 = false;
			bool release2 = false;
			try
			{
				if (sh == null) return null;
				r1 = sh.TopLeftCell;
				r2 = sh.BottomRightCell;
				if (r2 == null) return r1;
				release1 = true;
				release2 = true;
				var rowCount = r2.Row - r1.Row + 1;
				var colCount = r2.Column - r1.Column + 1;
				return r1.Resize[rowCount, colCount];
			}
			finally
			{
				if (release1 && r1 != null)
					Marshal.ReleaseComObject(r1);
				if (release2 && r2 != null)
					Marshal.ReleaseComObject(r2);
			}
		}

		internal static string GetHighlightRangeAddress(Microsoft.Office.Interop.Excel.Range r, Microsoft.Office.Interop.Excel.XlReferenceStyle refStyle = Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1)
		{
			Microsoft.Office.Interop.Excel.Range r2 = null;
			try
			{
				r2 = GetHighlightRange(r);
				if (r2 == null)
					return r.Address[true, true, refStyle];
				return r2.Address[true, true, refStyle];
			}
			catch
			{

			}
			finally
			{
				if (r2 != null)
					Marshal.ReleaseComObject(r2);
			}
			return null;
		}
		#endregion

		#region LAST ROW

		private static int FindLastCellNumber(dynamic withCells, LastCellType type = LastCellType.Column, XlFindLookIn lookIn = XlFindLookIn.xlFormulas)
		{
			Microsoft.Office.Interop.Excel.Range found = null, r = null, lastcell = null;
			try
			{
				if (withCells == null) return -1;
				r = withCells.Cells;
				if (r == null) return -1;
				lastcell = r[1, 1];

				found = r.Find(
					What: "*",
					After: lastcell,
					LookIn: lookIn,
					LookAt: XlLookAt.xlPart,
					SearchOrder: type,
					SearchDirection: XlSearchDirection.xlPrevious,
					MatchCase: false,
					MatchByte: false,
					SearchFormat: false
				);

				if (found == null) return -1;
				return type == LastCellType.Column ? found.Column : found.Row;
			}
			catch
			{
				return -1;
			}
			finally
			{
				if (found != null)
					Marshal.ReleaseComObject(found);
				if (r != null)
					Marshal.ReleaseComObject(r);
				if (lastcell != null)
					Marshal.ReleaseComObject(lastcell);
			}
		}

		/// <summary>
		/// Get the last column or row number that as been used in an Excel object (e.g. sheet, or range)
		/// </summary>
		/// <param name="withCells">Excel object as base object</param>
		/// <param name="type">whiche one do we need</param>
		/// <param name="lookIn">exclude or include formulas</param>
		/// <returns></returns>
		internal static int GetLastCellNumber(dynamic withCells, LastCellType type = LastCellType.Column, XlFindLookIn lookIn = XlFindLookIn.xlFormulas)
		{
			var res = FindLastCellNumber(withCells, type, lookIn);
			if (res > 0) return res;
			return FindLastCellNumber(withCells, type, lookIn == XlFindLookIn.xlValues ? XlFindLookIn.xlFormulas : XlFindLookIn.xlValues);
		}

		/// <summary>
		/// Get the last column number that has been used on a worksheet (should be same as UsedRange.Columns.Count, but its faster)
		/// </summary>
		/// <param name="ws">worksheet to check</param>
		/// <returns></returns>
		internal static int GetLastColumn(Microsoft.Office.Interop.Excel.Worksheet ws)
		{
			return GetLastCellNumber(ws, LastCellType.Column, XlFindLookIn.xlFormulas);
		}
		/// <summary>
		/// Get the last row number that has been used on a worksheet (should be same as UsedRange.Rows.Count, but its faster)
		/// </summary>
		/// <param name="ws">worksheet to check</param>
		/// <returns></returns>
		internal static int GetLastRow(Microsoft.Office.Interop.Excel.Worksheet ws)
		{
			return GetLastCellNumber(ws, LastCellType.Row, XlFindLookIn.xlFormulas);
		}

		internal static int GetLastCellNumberOfUsedRange(Microsoft.Office.Interop.Excel.Worksheet ws, LastCellType type = LastCellType.Column)
		{
			Microsoft.Office.Interop.Excel.Range r = null;
			Microsoft.Office.Interop.Excel.Range c = null;
			try
			{
				r = ws.UsedRange;
				if (r == null) return -1;
				c = type == LastCellType.Column ? r.Columns : r.Rows;
				if (c == null) return -1;
				return (type == LastCellType.Column ? r.Column : r.Row) + c.Count - 1;
			}
			finally
			{
				if (r != null)
					Marshal.ReleaseComObject(r);
				if (c != null)
					Marshal.ReleaseComObject(c);
			}
		}


		/// <summary>
		/// Get the last column or row number that as been used in an Excel Worksheet. If Find-method doesn't return a reasonable number, fall back to usedrange
		/// </summary>
		/// <param name="ws">Excel worksheet as base object</param>
		/// <param name="type">whiche one do we need</param>
		/// <param name="LookWhere">exclude or include formulas</param>
		/// <returns></returns>
		internal static int GetLastCellNumberWithFallback(Microsoft.Office.Interop.Excel.Worksheet ws, LastCellType type = LastCellType.Column, XlFindLookIn LookWhere = XlFindLookIn.xlValues, bool forceUsedRange = false)
		{
			var usedRange = GetLastCellNumberOfUsedRange(ws, type);

			if (!forceUsedRange)
			{
				var lastCell = GetLastCellNumber(ws, type, LookWhere);
				//check if there is a big difference between used range and actual usage by calculating ratio between used range and last cell - don't want to return an
				//abstract way too big number because of one cell far away...
				if (usedRange > lastCell && (usedRange / lastCell) < 3)
					return usedRange;
				if (lastCell > 0)
					return lastCell;
			}
			return usedRange;
		}
		#endregion
		internal static bool IsSheetLocked(Microsoft.Office.Interop.Excel.Worksheet w)
		{
			return w.ProtectContents;
		}
		//Check if the formula of the range is hidden on a protected sheet
		internal static bool FormulaHidden(Microsoft.Office.Interop.Excel.Range r)
		{
			if (r == null) return false;
			Microsoft.Office.Interop.Excel.Worksheet s = null;
			try
			{
				s = r.Worksheet;
				if (!COMUtil.GetBoolFromDynamic(r.FormulaHidden))
					return false;
				if (!COMUtil.GetBoolFromDynamic(r.Locked))
					return false;
				if (s == null) return false;
				return COMUtil.GetBoolFromDynamic(s.ProtectContents);
			}
			finally
			{
				if (s != null)
					Marshal.ReleaseComObject(s);
			}
		}

		#region SELECTION
		internal static Microsoft.Office.Interop.Excel.Range GetSelectedRange()
		{
			Microsoft.Office.Interop.Excel._Application app;
			var release = false;

			app = GetExcelApp(out release);

			object sel = null;
			bool releaseSel = false;
			try
			{
				sel = app.Selection;
				if (sel == null) return null;
				if (!COMUtil.IsRange(sel)) return null;
				try
				{
					releaseSel = false;
					return (Microsoft.Office.Interop.Excel.Range)sel;
				}
				catch (Exception ex)
				{
					ErrorLogger.LogError(ex, MethodSource.Library);
				}
				return null;
			}
			finally
			{
				if (app != null && release)
					Marshal.ReleaseComObject(app);
				if (releaseSel)
					if (sel != null)
						Marshal.ReleaseComObject(sel);
			}
		}

		internal static Microsoft.Office.Interop.Excel.Range GetRangeFromSelection(dynamic selection)
		{
			if (selection == null) return null;
			if (!COMUtil.IsRange(selection)) return null;
			try
			{
				var r = (Microsoft.Office.Interop.Excel.Range)selection;
				return r;
			}
			catch (Exception ex)
			{
				ErrorLogger.LogError(ex, MethodSource.Library);
			}
			return null;
		}



		#endregion
	}
}
