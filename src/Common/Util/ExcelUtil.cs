/*
 * Wraps Excel COM interop behind null-returning lookups for the application, workbooks,
 * worksheets, ranges, names, shapes, charts, pivot tables and format conditions, plus bulk reads
 * and writes of cell content and last-used-row/column detection. Lookups chain: most callers go
 * through GetWorksheet, which goes through GetWorkbook and GetExcelApp, and each step releases the
 * intermediate COM objects it fetched in a finally block while handing the requested object to the
 * caller. Missing sheets, names or items come back as null (or -1 for the numeric helpers) rather
 * than as exceptions in most methods. Callers own every COM object they receive and must release
 * it themselves.
 */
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
			// Uses the host application when running as the add-in; release is set only when the
			// app had to be obtained separately, so callers must not release the shared host
			// instance.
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
		internal static Microsoft.Office.Interop.Excel.Range GetRange(this ExcelItem item)
		{
			if (item == null) return null;
			// Workbook name is optional here, so an item without one resolves against the active
			// workbook.
			return GetRange(item.WorksheetName, item.RangeAddress, item.WorkbookName);
		}

		internal static Microsoft.Office.Interop.Excel.Range GetRange(string worksheetName, string rangeAddress, string workbookName = null)
		{
			Worksheet sheet = null;
			try
			{
				// The worksheet is only an intermediate step; it is released in finally while the
				// returned Range stays usable by the caller.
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

				// Looks up the chart sheet by name in the workbook's Charts collection only, so
				// ordinary worksheets with that name are not found.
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

		internal static string GetTopLeftCellValue(string workbookName, string worksheetName, string address)
		{
			// An empty address yields null before any COM object is fetched.
			if (string.IsNullOrEmpty(address)) return null;
			var sheet = ExcelUtil.GetWorksheet(worksheetName, workbookName);
			// A null worksheet name returns null even though GetWorksheet would have resolved the
			// active sheet for it.
			if (worksheetName == null || sheet == null) return null;
			Microsoft.Office.Interop.Excel.Range range = null;
			Microsoft.Office.Interop.Excel.Range cells = null;
			Microsoft.Office.Interop.Excel.Range topLeftCell = null;
			try
			{
				range = sheet.Range[address];
				if (range == null) return null;
				cells = range.Cells;
				if (cells == null) return null;
				// Cells is 1-based, so [1, 1] is the top-left cell of a multi-cell address such as
				// "B2:D4", which gives B2.
				topLeftCell = cells[1, 1];
				if (topLeftCell == null) return null;

				// Text is the formatted display string, so a value of 0.5 shown as a percentage
				// comes back as "50%", not "0.5".
				return Convert.ToString(topLeftCell.Text);
			}
			finally
			{
				if (range != null)
					Marshal.ReleaseComObject(range);
				if (cells != null)
					Marshal.ReleaseComObject(cells);
				if (topLeftCell != null)
					Marshal.ReleaseComObject(topLeftCell);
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
		internal static Microsoft.Office.Interop.Excel.Name GetName(ExcelItem item)
		{
			if (item == null) return null;
			if (string.IsNullOrEmpty(item.Name))
				return null;
			//we need a name to be able to get the object, otherwise we have to enumerate the collection 
			//and get all names to find a match - too time-consuming..

			Names names;
			// Global names live in the workbook's Names collection; otherwise the name is looked
			// up in the sheet-scoped collection of the item's worksheet.
			if (item.IsGlobalName)
				names = GetNames(item.WorkbookName, NameSource.Workbook);
			else
				names = GetNames(item.WorksheetName, NameSource.Worksheet, item.WorkbookName);
			if (names == null) return null;

			try
			{
				// Names.Item throws when the name does not exist; the catch turns that into null,
				// and finally still releases the collection.
				return names.Item(item.Name);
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
			// The meaning of name depends on source: a workbook name for Workbook, a worksheet
			// name for Worksheet, and it is ignored for App.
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
						// Application-level names, independent of any workbook.
						return xlApp.Names;
					case NameSource.Workbook:
						wb = GetWorkbook(name);
						if (wb == null) return null;
						// The workbook is released in finally, while the Names collection returned
						// from it stays with the caller.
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
				// With no name the active workbook is returned straight away, before the try
				// block, so the application is not released on this path.
				return xlApp.ActiveWorkbook;
			}

			try
			{
				if (xlApp == null) return null;
				wbs = xlApp.Workbooks;
				if (wbs == null || wbs.Count <= 0) return null;

				// Workbooks[name] throws for an unknown name; the empty catch makes that fall
				// through to the null return.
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
		internal static Shape GetShape(ExcelItem item)
		{
			// Tries the fast ID lookup first and falls back to matching by alternative text or
			// position when there is no ID or it matches nothing.
			Shape shape = null;
			if (item == null) return null;
			//if we have the shape id, we can use index
			if (item.ShapeID > 0)
				shape = GetShape(item.ShapeID, item.WorksheetName, item.WorkbookName);
			if (shape != null)
				return shape;
			return GetShape(item.AlternativeText, item.Top, item.Left, item.WorksheetName, item.WorkbookName);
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
				// Shapes is 1-based, so the loop runs from 1 to Count inclusive.
				for (int i = 1; i <= shapes.Count; i++)
				{
					// Each shape is released at the end of its iteration unless release is cleared
					// because it is being returned to the caller.
					Shape shape = null;
					bool release = true;
					try
					{
						shape = shapes.Item(i);
						if (shape == null) continue;
						// An alternative-text match wins; with a null or empty text, only the
						// position test below can match.
						if (!string.IsNullOrEmpty(alternativeText)
							&& alternativeText.Equals(shape.AlternativeText))
						{
							release = false;
							return shape;
						}

						// Position uses exact double equality on both Top and Left, so a shape
						// moved by any fraction of a point no longer matches.
						if (shape.Top != top)
							continue;
						if (shape.Left != left)
							continue;
						release = false;
						return shape;
					}
					finally
					{
						if (release && shape != null)
							Marshal.ReleaseComObject(shape);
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
				// Scans every shape comparing its ID, releasing each shape that does not match so
				// that only the returned one stays alive.
				foreach (Shape shape in shapes)
				{
					if (shape.ID == id) return shape;
					Marshal.ReleaseComObject(shape);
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
		internal static Worksheet GetWorksheet(ExcelItem item)
		{
			if (item == null) return null;
			return GetWorksheet(item.WorksheetName, item.WorkbookName);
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

				// No workbook name means the active workbook, the one the action is coming from.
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
					// The active sheet is cast to Worksheet; if it is a chart sheet the cast
					// throws, and the empty catch turns that into null.
					return (Worksheet)wb.ActiveSheet;
				}
				sheets = wb.Sheets;
				if (sheets == null || sheets.Count <= 0) return null;

				// An unknown sheet name throws from the indexer and also ends up as the null
				// return.
				return (Worksheet)sheets[sheetname];
			}
			catch
			{
				
			}
			finally
			{
				if (sheets != null)
					Marshal.ReleaseComObject(sheets);

				// The workbook is released here even when it came from GetWorkbook, because this
				// method owns that reference; the returned worksheet stays valid.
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
		/// <summary>
		/// Value2 returns raw values without currency or date conversion; Formula returns formula
		/// text. Any other ContentType, or any COM error, gives null.
		/// </summary>
		private static dynamic GetCellContent(Microsoft.Office.Interop.Excel.Range range, ContentType type)
		{
			try
			{
				switch (type)
				{
					//values
					case ContentType.Values:
						return range.Value2;
					case ContentType.Formulas:
						return range.Formula;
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
				// The target is anchored at the top-left cell of whatever object is passed, so a
				// Worksheet is written starting at A1 and a Range starting at its first cell.
				all = withCells.Cells as Microsoft.Office.Interop.Excel.Range;
				if (all == null) return;
				firstCell = all[1, 1] as Microsoft.Office.Interop.Excel.Range;
				if (firstCell == null) return;
				var rowCount = values.GetLength(0);
				var colCount = values.GetLength(1);
				// Resizes to the array's shape so the whole block is written in one COM call; for
				// example, a 3x2 array anchored at A1 fills A1:B3.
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
			// rowStart and colStart are 1-based offsets inside withCells, so 0 or negative values
			// are rejected.
			if (rowStart <= 0 || colStart <= 0) return null;

			Microsoft.Office.Interop.Excel.Range cells = null;
			Microsoft.Office.Interop.Excel.Range firstCell = null;
			Microsoft.Office.Interop.Excel.Range sized = null;
			Microsoft.Office.Interop.Excel.Range rows = null;
			Microsoft.Office.Interop.Excel.Range cols = null;
			try
			{
				cells = withCells.Cells as Microsoft.Office.Interop.Excel.Range;
				if (cells == null) return null;
				firstCell = cells[rowStart, colStart] as Microsoft.Office.Interop.Excel.Range;
				if (firstCell == null) return null;

				// Both sizes at most 1 means a single cell; its scalar is wrapped in a 1-based 1x1
				// array so callers always index [1, 1] the same way as with multi-cell results.
				if (resizeRows <= 1 && resizeCols <= 1)
				{
					object[,] singleCell = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
					singleCell[1, 1] = GetCellContent(firstCell, valueType);
					return singleCell;
				}

				rows = cells.Rows as Microsoft.Office.Interop.Excel.Range;
				cols = cells.Columns as Microsoft.Office.Interop.Excel.Range;
				// If only one dimension was given, the other becomes 1; for example, resizeRows 5
				// and resizeCols 0 reads a 5x1 column.
				resizeRows = Math.Max(resizeRows, 1);
				resizeCols = Math.Max(resizeCols, 1);
				// Each size is clamped to the total row or column count of withCells, not to what
				// remains after the start offset; a 10-row range read from row 3 with 20 requested
				// rows gives 10 rows starting at row 3.
				if (resizeRows > rows.Count || resizeCols > cols.Count)
				{
					sized = firstCell.Resize[Math.Min(resizeRows, rows.Count), Math.Min(resizeCols, cols.Count)];
				}
				else
					sized = firstCell.Resize[resizeRows, resizeCols];
				if (sized == null) return null;
				var content = GetCellContent(sized, valueType);
				if (content == null) return null;
				// A multi-cell Value2 or Formula comes back from Excel as a 1-based
				// two-dimensional object array.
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
				if (cells != null)
					Marshal.ReleaseComObject(cells);
				if (firstCell != null)
					Marshal.ReleaseComObject(firstCell);
				if (sized != null)
					Marshal.ReleaseComObject(sized);
			}
			return null;
		}

		internal static bool CheckNameCountForUserApproval(Microsoft.Office.Interop.Excel.Workbook wb)
		{
			// Up to 1000 names passes silently; 1001 to 9999 asks the user; 10000 or more is
			// refused.
			const int MAX_NAMES = 1000;
			const int MAX_NAMES_LIMIT = 10000;

			// A null workbook is treated as approved.
			if (wb == null) return true;
			
			Microsoft.Office.Interop.Excel.Names names = null;
			try
			{
				//Prevent operation on workbooks with lots of names (the operations will work, but they will be very slow (especially creating names))
				names = wb.Names;
				if (names == null || names.Count <= MAX_NAMES) return true;
				
				var nameCount = names.Count;
				var message = string.Format("You have over {0} named Ranges in your selected file.", nameCount);
				// For example, 1500 names shows a Yes/No warning and returns true only on Yes.
				if (nameCount < MAX_NAMES_LIMIT)
				{
					message += " Please be aware that the action you selected might take a bit longer because of this. You can use our FileCleaner tool to remove some of those names to speed up this process.\n\nDo you still want to update?";
					var result = MessageBox.Show(message, "Too many links", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					return result == DialogResult.Yes;
				}
				else
				{
					message += " Please use our FileCleaner tool in Excel to remove some of those names first before you can use this feature.";
					// Blocking case: the user is only informed, and the operation is always
					// refused.
					MessageBox.Show(message, "Too many links", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
			}
			finally
			{
				if (names != null)
					Marshal.ReleaseComObject(names);
			}
		}
		#endregion

		#region FORMULA ADDIN
		internal static string GetRangeText(Microsoft.Office.Interop.Excel.Range range)
		{
			if (range == null) return null;
			try
			{
				// Uses the displayed text, trimmed; empty text and COM errors both become null.
				string text = Convert.ToString(range.Text);
				if (string.IsNullOrEmpty(text)) return null;
				return text.Trim();
			}
			catch
			{
				return null;
			}

		}
		
		internal static Microsoft.Office.Interop.Excel.Range GetHighlightRange(Microsoft.Office.Interop.Excel.Range range)
		{
			// Shifts the highlight up to 5 rows up and 4 columns left so that cells before the
			// target are shown too.
			int rowOffset = 5;
			int columnOffset = 4;
			try
			{
				if (range.Row == 0)
					rowOffset = 0;
				else if (range.Row <= rowOffset)
					rowOffset = range.Row - 1;

				if (range.Column == 0)
					columnOffset = 0;
				else if (range.Column <= columnOffset)
					columnOffset = range.Column - 1;
				//Added offset to highlight the parent cell also while clickthrough action
			}
			catch
			{
			}

			try
			{
				// Offset moves the range without changing its size. Any failure here, including a
				// null range, returns null.
				var highlight = range.Offset[-rowOffset, -columnOffset];
				if (highlight == null) return range;
				return highlight;
			}
			catch
			{
			}
			return null;
		}

		internal static Microsoft.Office.Interop.Excel.PivotTable GetPivotTable(int tableId, string worksheetName = null, string workbookName = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet worksheet = null;
			PivotTables pivotTables = null;
			worksheet = GetWorksheet(worksheetName, workbookName);
			if (worksheet == null) return null;

			try
			{
				// PivotTables() without arguments returns the sheet's collection; tableId is
				// passed to Item as an integer index.
				pivotTables = worksheet.PivotTables();
				if (pivotTables == null || pivotTables.Count <= 0) return null;
				return pivotTables.Item(tableId);
			}
			finally
			{
				if (worksheet != null)
					Marshal.ReleaseComObject(worksheet);
				if (pivotTables != null)
					Marshal.ReleaseComObject(pivotTables);
			}
		}

		internal static Microsoft.Office.Interop.Excel.FormatCondition GetFormatCondition(int formatId, string worksheetName = null, string workbookName = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet worksheet = null;
			worksheet = GetWorksheet(worksheetName, workbookName);
			if (worksheet == null) return null;
			Microsoft.Office.Interop.Excel.Range cells = null;
			Microsoft.Office.Interop.Excel.FormatConditions formatConditions = null;
			try
			{
				// Format conditions are read from the whole sheet's Cells and picked by index.
				cells = worksheet.Cells;
				if (cells == null) return null;
				formatConditions = cells.FormatConditions;
				if (formatConditions == null || formatConditions.Count <= 0) return null;
				return (FormatCondition)formatConditions.Item(formatId);
			}
			finally
			{
				if (worksheet != null)
					Marshal.ReleaseComObject(worksheet);
				if (cells != null)
					Marshal.ReleaseComObject(cells);
				if (formatConditions != null)
					Marshal.ReleaseComObject(formatConditions);
			}
		}

		internal static Microsoft.Office.Interop.Excel.Series GetChartSeries(int seriesId, int chartId, string worksheetName = null, string workbookName = null)
		{
			Microsoft.Office.Interop.Excel.Worksheet worksheet = null;
			ChartObjects chartObjects = null;
			ChartObject chartObject = null;
			Microsoft.Office.Interop.Excel.Chart chart = null;
			SeriesCollection seriesCollection = null;
			worksheet = GetWorksheet(worksheetName, workbookName);
			if (worksheet == null) return null;

			try
			{
				chartObjects = worksheet.ChartObjects();
				if (chartObjects == null || chartObjects.Count <= 0) return null;
				// chartId indexes the sheet's embedded chart objects and seriesId indexes that
				// chart's series; any COM error returns null.
				chartObject = (ChartObject)chartObjects.Item(chartId);
				if (chartObject == null) return null;
				chart = chartObject.Chart;
				if (chart == null) return null;
				seriesCollection = chart.SeriesCollection();
				if (seriesCollection == null || seriesCollection.Count <= 0) return null;
				return seriesCollection.Item(seriesId);
			}
			catch
			{
				return null;
			}
			finally
			{
				if (worksheet != null)
					Marshal.ReleaseComObject(worksheet);
				if (chartObject != null)
					Marshal.ReleaseComObject(chartObject);
				if (chart != null)
					Marshal.ReleaseComObject(chart);
				if (seriesCollection != null)
					Marshal.ReleaseComObject(seriesCollection);
				if (chartObjects != null)
					Marshal.ReleaseComObject(chartObjects);
			}

		}

		internal static Microsoft.Office.Interop.Excel.Range GetChartRange(this Shape shape)
		{
			Microsoft.Office.Interop.Excel.Range topLeft = null;
			Microsoft.Office.Interop.Excel.Range bottomRight = null;
			bool releaseTopLeft = false;
			bool releaseBottomRight = false;
			try
			{
				if (shape == null) return null;
				topLeft = shape.TopLeftCell;
				bottomRight = shape.BottomRightCell;
				// Without a bottom-right cell the top-left cell is returned unreleased, because it
				// is the caller's result.
				if (bottomRight == null) return topLeft;
				releaseTopLeft = true;
				releaseBottomRight = true;
				// Inclusive span: a chart covering B2 to D5 gives 5 - 2 + 1 = 4 rows and 4 - 2 + 1
				// = 3 columns, so the result is B2:D5.
				var rowCount = bottomRight.Row - topLeft.Row + 1;
				var colCount = bottomRight.Column - topLeft.Column + 1;
				// Resize creates a new Range, so both corner cells can be released in finally.
				return topLeft.Resize[rowCount, colCount];
			}
			finally
			{
				if (releaseTopLeft && topLeft != null)
					Marshal.ReleaseComObject(topLeft);
				if (releaseBottomRight && bottomRight != null)
					Marshal.ReleaseComObject(bottomRight);
			}
		}

		internal static string GetHighlightRangeAddress(Microsoft.Office.Interop.Excel.Range range, Microsoft.Office.Interop.Excel.XlReferenceStyle refStyle = Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1)
		{
			Microsoft.Office.Interop.Excel.Range highlight = null;
			try
			{
				// Returns the absolute address (for example "$F$1") of the shifted highlight
				// range, or of the original range if there is no highlight.
				highlight = GetHighlightRange(range);
				if (highlight == null)
					return range.Address[true, true, refStyle];
				return highlight.Address[true, true, refStyle];
			}
			catch
			{

			}
			finally
			{
				if (highlight != null)
					Marshal.ReleaseComObject(highlight);
			}
			return null;
		}
		#endregion

		#region LAST ROW

		private static int FindLastCellNumber(dynamic withCells, LastCellType type = LastCellType.Column, XlFindLookIn lookIn = XlFindLookIn.xlFormulas)
		{
			Microsoft.Office.Interop.Excel.Range found = null, cells = null, firstCell = null;
			try
			{
				if (withCells == null) return -1;
				// Works for any object with Cells, such as a worksheet or a range.
				cells = withCells.Cells;
				if (cells == null) return -1;
				firstCell = cells[1, 1];

				// Searching for "*" backwards from the first cell wraps around to the last
				// non-empty cell. The LastCellType value is passed unchanged as SearchOrder, so
				// its underlying values must match Excel's search orders.
				found = cells.Find(
					What: "*",
					After: firstCell,
					LookIn: lookIn,
					LookAt: XlLookAt.xlPart,
					SearchOrder: type,
					SearchDirection: XlSearchDirection.xlPrevious,
					MatchCase: false,
					MatchByte: false,
					SearchFormat: false
				);

				if (found == null) return -1;
				// Returns -1 when nothing is found or Find fails, otherwise a 1-based row or
				// column, so the result is never 0.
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
				if (cells != null)
					Marshal.ReleaseComObject(cells);
				if (firstCell != null)
					Marshal.ReleaseComObject(firstCell);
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
			// If the first lookIn finds nothing, the search is retried once with the other mode
			// (values instead of formulas, or the reverse).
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
			Microsoft.Office.Interop.Excel.Range usedRange = null;
			Microsoft.Office.Interop.Excel.Range rowsOrColumns = null;
			try
			{
				usedRange = ws.UsedRange;
				if (usedRange == null) return -1;
				rowsOrColumns = type == LastCellType.Column ? usedRange.Columns : usedRange.Rows;
				if (rowsOrColumns == null) return -1;
				// UsedRange need not start at row or column 1, so its start index is added to its
				// count; a used range of C5:F20 gives 3 + 4 - 1 = 6 for columns.
				return (type == LastCellType.Column ? usedRange.Column : usedRange.Row) + rowsOrColumns.Count - 1;
			}
			finally
			{
				if (usedRange != null)
					Marshal.ReleaseComObject(usedRange);
				if (rowsOrColumns != null)
					Marshal.ReleaseComObject(rowsOrColumns);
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
			// The used range is always computed, because it is the fallback and, when
			// forceUsedRange is set, the only source.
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
		internal static bool IsSheetLocked(Microsoft.Office.Interop.Excel.Worksheet worksheet)
		{
			// Reports only whether contents are protected, not whether the sheet has other
			// protection.
			return worksheet.ProtectContents;
		}
		//Check if the formula of the range is hidden on a protected sheet
		internal static bool FormulaHidden(Microsoft.Office.Interop.Excel.Range range)
		{
			if (range == null) return false;
			Microsoft.Office.Interop.Excel.Worksheet sheet = null;
			try
			{
				sheet = range.Worksheet;
				// A formula is treated as hidden only when the cell has FormulaHidden set, is
				// Locked, and its sheet has contents protected; if any one of these is false the
				// result is false.
				if (!COMUtil.GetBoolFromDynamic(range.FormulaHidden))
					return false;
				if (!COMUtil.GetBoolFromDynamic(range.Locked))
					return false;
				if (sheet == null) return false;
				return COMUtil.GetBoolFromDynamic(sheet.ProtectContents);
			}
			finally
			{
				if (sheet != null)
					Marshal.ReleaseComObject(sheet);
			}
		}

		#region SELECTION
		internal static Microsoft.Office.Interop.Excel.Range GetSelectedRange()
		{
			Microsoft.Office.Interop.Excel._Application app;
			var release = false;

			app = GetExcelApp(out release);

			object selection = null;
			bool releaseSelection = false;
			try
			{
				// Selection can be a shape, chart or other non-range object, and those yield null.
				selection = app.Selection;
				if (selection == null) return null;
				if (!COMUtil.IsRange(selection)) return null;
				try
				{
					// The selection is handed to the caller as the result, so it is kept out of
					// the release in finally.
					releaseSelection = false;
					return (Microsoft.Office.Interop.Excel.Range)selection;
				}
				catch (Exception ex)
				{
					ErrorLogger.LogError(ex, MethodSource.Library);
				}
				return null;
			}
			finally
			{
				// The application is released only when GetExcelApp obtained it separately, never
				// the add-in's host instance.
				if (app != null && release)
					Marshal.ReleaseComObject(app);
				if (releaseSelection)
					if (selection != null)
						Marshal.ReleaseComObject(selection);
			}
		}

		internal static Microsoft.Office.Interop.Excel.Range GetRangeFromSelection(dynamic selection)
		{
			if (selection == null) return null;
			// Same range check as GetSelectedRange, for a selection object the caller already has;
			// cast failures are logged and give null.
			if (!COMUtil.IsRange(selection)) return null;
			try
			{
				return (Microsoft.Office.Interop.Excel.Range)selection;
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
