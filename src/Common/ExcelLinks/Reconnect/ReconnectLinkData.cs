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

        public ReconnectLinkData(String rangeAddress, String wbName, String wsName, ExportableChart ch)
        {
            try
            {
                RangeAddress = rangeAddress;
                if (ch != null && !String.IsNullOrEmpty(ch.RangeAddress))
                {
                    RangeAddress = ch.RangeAddress;
                }
            }
            catch
            {
                // The object could be deleted
            }
            WorkbookName = wbName;
            WorksheetName = wsName;
            Chart = ch;
            try
            {
                if (ch != null)
                {
                    ShapeID = ch.ShapeID;
                }
            }
            catch
            {
                // The object could be deleted
            }

            if (ch == null)
            {
                try
                {
                    RangeValue = ExcelUtil.GetTopLeftCellValue(wbName, wsName, rangeAddress);
                }
                catch (Exception e)
                {
                    ErrorLogger.LogError(e, false);
                }
            }
            IsValid = true;
        }

        public ReconnectLinkData(Updateable l)
        {
            IsValid = false;
            FillValueFromLink(l);
            if (!l.HasSource)
            {
                if (l.Link == null)
                {
                    return;
                }
                IsValid = true;
                IsUnlinkedLink = true;
                UnlinkedLink = new ExcelLinkList(l.Link.ToString(), true);
            }
            else
            {
                RangeAddress = l.Link.Address;
                if (l.Link.Source != null && l.Link.Source.ChartSource != null)
                {
                    Chart = new ExportableChart(l.Link.Source.ChartSource, true);
                    ShapeID = Chart.ShapeID;
                    IsValid = Chart.IsValid;
                }
                else
                {
                    IsValid = true;
                }

                WorksheetName = l.Link.Sheet;
                WorkbookName = l.Link.Source.WorkbookName;
            }
        }

        internal Boolean IsEmpty(Updateable link)
        {
            return link != null && ((link.Type == ObjectType.PPText || link.Type == ObjectType.WordField) && String.IsNullOrEmpty(RangeValue));
        }

        private void FillValueFromLink(Updateable u)
        {
            if (u == null || (u.Type != ObjectType.PPText && u.Type != ObjectType.WordField))
            {
                return;
            }

            try
            {
                switch (u.Type)
                {
                    case ObjectType.PPText:
                        RangeValue = u.Hyperlink.Text;
                        break;
                    case ObjectType.WordField:
                        RangeValue = u.WDRangeText;
                        break;
                }
            }
            catch
            {
                RangeValue = "";
            }
        }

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
