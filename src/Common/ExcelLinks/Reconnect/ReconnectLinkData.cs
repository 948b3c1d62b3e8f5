/*
 * Holds a snapshot of the Excel location a link points to (range address, workbook, sheet, chart
 * shape ID) plus a text value. One constructor builds it from a selection's address and optional
 * chart. The other builds it from an existing Updateable link, and can mark it as an unlinked link
 * instead. IsIdentical compares two snapshots field by field, and IsValid marks whether a snapshot
 * can be used.
 */
using System;
using Microsoft.Office.Interop.Excel;
using IxreLio.Common.Errors;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.ExcelLinks.Reconnect.ReconnectOptions.Tabs;
using IxreLio.Common.Links;
using IxreLio.Common.Links.Updating;
using IxreLio.Common.UX;
using IxreLio.Common.Util;
using IxreLio.Excel.Selection;

namespace IxreLio.Common.ExcelLinks.Reconnect
{
    internal class ReconnectLinkData : ExcelItem
    {
        internal String RangeValue { get; private set; }

        internal Boolean IsValid { get; private set; }

        internal ExportableChart Chart { get; private set; }

        internal ExcelLinkList UnlinkedLink { get; private set; }
        internal Boolean IsUnlinkedLink { get; private set; }

        /// <summary>
        /// When the chart has its own range address, that address replaces rangeAddress. The
        /// top-left cell value is read only when there is no chart; a failed read is logged and
        /// leaves RangeValue null. IsValid is always true from this constructor.
        /// </summary>
        public ReconnectLinkData(String rangeAddress, String workbookName, String worksheetName, ExportableChart chart)
        {
            try
            {
                RangeAddress = rangeAddress;
                if (chart != null && !String.IsNullOrEmpty(chart.RangeAddress))
                {
                    RangeAddress = chart.RangeAddress;
                }
            }
            catch
            {
                // The object could be deleted
            }
            WorkbookName = workbookName;
            WorksheetName = worksheetName;
            Chart = chart;
            try
            {
                if (chart != null)
                {
                    ShapeID = chart.ShapeID;
                }
            }
            catch
            {
                // The object could be deleted
            }

            if (chart == null)
            {
                try
                {
                    RangeValue = ExcelUtil.GetTopLeftCellValue(workbookName, worksheetName, rangeAddress);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogError(e, false);
                }
            }
            IsValid = true;
        }

        /// <summary>
        /// Starts invalid. A link without a source stays invalid if Link is null; otherwise it
        /// becomes an unlinked entry built from the link's string form. A link with a source copies
        /// address, sheet and workbook from it, and takes its validity from the chart when the
        /// source is a chart.
        /// </summary>
        public ReconnectLinkData(Updateable link)
        {
            IsValid = false;
            FillValueFromLink(link);
            if (!link.HasSource)
            {
                if (link.Link == null)
                {
                    return;
                }
                IsValid = true;
                IsUnlinkedLink = true;
                UnlinkedLink = new ExcelLinkList(link.Link.ToString(), true);
            }
            else
            {
                RangeAddress = link.Link.Address;
                if (link.Link.Source != null && link.Link.Source.ChartSource != null)
                {
                    Chart = new ExportableChart(link.Link.Source.ChartSource, true);
                    ShapeID = Chart.ShapeID;
                    IsValid = Chart.IsValid;
                }
                else
                {
                    IsValid = true;
                }

                WorksheetName = link.Link.Sheet;
                WorkbookName = link.Link.Source.WorkbookName;
            }
        }

        /// <summary>
        /// True only for PPText or WordField links whose RangeValue is null or empty; a null link
        /// or any other type gives false.
        /// </summary>
        internal Boolean IsEmpty(Updateable link)
        {
            return link != null && ((link.Type == ObjectType.PPText || link.Type == ObjectType.WordField) && String.IsNullOrEmpty(RangeValue));
        }

        /// <summary>
        /// Only PPText and WordField links have a text value. If reading it throws, the value
        /// becomes an empty string rather than null.
        /// </summary>
        private void FillValueFromLink(Updateable link)
        {
            if (link == null || (link.Type != ObjectType.PPText && link.Type != ObjectType.WordField))
            {
                return;
            }

            try
            {
                switch (link.Type)
                {
                    case ObjectType.PPText:
                        RangeValue = link.Hyperlink.Text;
                        break;
                    case ObjectType.WordField:
                        RangeValue = link.WDRangeText;
                        break;
                }
            }
            catch
            {
                RangeValue = "";
            }
        }

        /// <summary>
        /// Compares validity, range address, sheet, workbook and shape ID; RangeValue, Chart and
        /// the unlinked state are not compared. String.Equals here is ordinal and case-sensitive,
        /// so "Sheet1" and "sheet1" differ, while two null names match.
        /// </summary>
        public Boolean IsIdentical(ReconnectLinkData data)
        {
            if (data.IsValid != IsValid)
            {
                return false;
            }
            if (!String.Equals(data.RangeAddress, RangeAddress))
            {
                return false;
            }
            if (!String.Equals(data.WorksheetName, WorksheetName))
            {
                return false;
            }
            if (!String.Equals(data.WorkbookName, WorkbookName))
            {
                return false;
            }
            if (data.ShapeID != ShapeID)
            {
                return false;
            }
            return true;
        }
    }
}
