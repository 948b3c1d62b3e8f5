// Stand-in for Microsoft Excel's file formats: Workbooks.Open reads and Workbook.Save/SaveAs write this one plain JSON format,
// whatever the file's extension:
// {"type":"workbook","activeSheet":"Sheet1",
//  "names":[{"name":"x","refersTo":"=Sheet1!$A$1","visible":true}],                      (workbook-level names)
//  "sheets":[{"name":"Sheet1","visible":true,"veryHidden":false,"tabColor":255,"protected":false,"password":null,"autoFilter":false,
//    "cells":{"A1":{"formula":"=B1*2","value":4,"numberFormat":"0.00","validation":"=List","locked":true,"formulaHidden":false,
//                   "style":{"Interior.Color":255,"Font.Bold":true}}},                       (value: number, text, true/false, "#DIV/0!"...)
//    "hiddenRows":[3],"hiddenColumns":[2],"rowHeights":{"3":20},"columnWidths":{"2":12},"names":[...sheet-level names...],
//    "shapes":[{"name":"Chart 1","type":"chart","id":1025,"left":10,"top":20,"width":300,"height":200,"topLeftCell":"B2",
//               "altText":"","title":"","series":["=SERIES(Sheet1!$B$1,Sheet1!$A$2:$A$4,Sheet1!$B$2:$B$4,1)"],
//               "formula":"=Sheet1!$A$1:$B$2",                                            (linked picture source)
//               "source":"[Book.xlsx]Sheet1!$A$1:$B$2","cells":[["a","b"]],               (a pasted picture: what it shows)
//               "items":[...group members...]}]}]}
// Only "name" is needed per sheet and per shape; a shape without left/top is placed at its topLeftCell. "type" is one of
// chart, picture, linkedPicture, rectangle, group, diagram, media, textbox.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    internal static class WorkbookFile
    {
        public static void Read(Workbook wb, string json)
        {
            var root = JObject.Parse(json);
            foreach (JObject js in root["sheets"] as JArray ?? new JArray())
            {
                var ws = wb.InsertSheet((string)js["name"], wb.WsList.Count);
                ws.Visible = (bool?)js["veryHidden"] == true ? XlSheetVisibility.xlSheetVeryHidden
                    : (bool?)js["visible"] == false ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVisible;
                if (js["tabColor"] != null && js["tabColor"].Type != JTokenType.Null) ws.Tab.Color = (double)js["tabColor"];
                if ((bool?)js["protected"] == true) ws.Protect((string)js["password"]);
                ws.AutoFilterMode = (bool?)js["autoFilter"] ?? false;
                foreach (var p in js["cells"] as JObject ?? new JObject())
                {
                    var a = Area.Parse(p.Key);
                    var d = ws.GetOrAdd(a.R1, a.C1);
                    var jc = p.Value as JObject;
                    if (jc == null) { SetText(d, p.Value); continue; }
                    var f = (string)jc["formula"];
                    if (!string.IsNullOrEmpty(f)) d.Formula = f.StartsWith("=") ? f : "=" + f;
                    if (jc["value"] != null) SetText(d, jc["value"]);
                    d.NumberFormat = (string)jc["numberFormat"];
                    d.Validation = (string)jc["validation"];
                    d.Locked = (bool?)jc["locked"] ?? true;
                    d.FormulaHidden = (bool?)jc["formulaHidden"] ?? false;
                    // JSON integers become double, the type Excel returns for colour properties
                    // such as Interior.Color.
                    foreach (var s in jc["style"] as JObject ?? new JObject()) d.Style[s.Key] = ((JValue)s.Value).Value is long l ? (double)l : ((JValue)s.Value).Value;
                }
                foreach (var r in js["hiddenRows"] ?? new JArray()) ws.HiddenRows.Add((int)r);
                foreach (var c in js["hiddenColumns"] ?? new JArray()) ws.HiddenCols.Add((int)c);
                foreach (var p in js["rowHeights"] as JObject ?? new JObject()) ws.RowHeights[int.Parse(p.Key)] = (double)p.Value;
                foreach (var p in js["columnWidths"] as JObject ?? new JObject()) ws.ColWidths[int.Parse(p.Key)] = (double)p.Value;
                foreach (JObject jsh in js["shapes"] as JArray ?? new JArray()) ws.ShapeList.Add(ReadShape(ws, jsh));
            }
            if (wb.WsList.Count == 0) wb.InsertSheet("Sheet1", 0);
            ReadNames(wb, null, root["names"]);
            foreach (JObject js in root["sheets"] as JArray ?? new JArray()) ReadNames(wb, wb.FindSheet((string)js["name"]), js["names"]);
            var active = root["activeSheet"] != null ? wb.FindSheet((string)root["activeSheet"]) : null;
            wb.ActiveWs = active ?? wb.WsList.FirstOrDefault(w => w.Visible == XlSheetVisibility.xlSheetVisible) ?? wb.WsList[0];
            wb.Calc.Changed();
        }

        private static void SetText(CellData d, JToken v)
        {
            if (v.Type == JTokenType.String && ((string)v).StartsWith("=") && d.Formula == null) { d.Formula = (string)v; return; }
            d.Value = v.Type == JTokenType.Null ? null : v.Type == JTokenType.String ? (object)ErrorCodes.FromText((string)v) ?? (string)v
                : v.Type == JTokenType.Boolean ? (object)(bool)v : (double)v;
        }

        private static Shape ReadShape(Worksheet ws, JObject j)
        {
            var s = new Shape(ws, (string)j["type"] ?? "picture", (string)j["name"]);
            if (j["id"] != null) { s.ID = (int)j["id"]; ws.NextShapeId = Math.Max(ws.NextShapeId, s.ID + 1); }
            var tl = j["topLeftCell"] != null ? Area.Parse((string)j["topLeftCell"]) : null;
            s.Left = j["left"] != null ? (float)j["left"] : tl != null ? (float)ws.ColLeft(tl.C1) : 0;
            s.Top = j["top"] != null ? (float)j["top"] : tl != null ? (float)ws.RowTop(tl.R1) : 0;
            s.Width = (float?)j["width"] ?? 100;
            s.Height = (float?)j["height"] ?? 50;
            s.AlternativeText = (string)j["altText"] ?? "";
            s.Title = (string)j["title"] ?? "";
            s.Formula = (string)j["formula"];
            foreach (var f in j["series"] ?? new JArray()) s.Series.Add(new Series(s) { Formula = (string)f });
            if (j["source"] != null)
                s.Clip = new ClipItem { Kind = "picture", Source = (string)j["source"], Cells = j["cells"]?.ToObject<List<List<string>>>() ?? new List<List<string>>(), Width = s.Width, Height = s.Height };
            foreach (JObject i in j["items"] as JArray ?? new JArray()) s.Items.Add(ReadShape(ws, i));
            return s;
        }

        private static void ReadNames(Workbook wb, Worksheet scope, JToken names)
        {
            foreach (JObject n in names as JArray ?? new JArray())
            {
                var name = new Name(wb, scope, (string)n["name"]) { RefersTo = (string)n["refersTo"], Visible = (bool?)n["visible"] ?? true };
                if (!name.RefersTo.StartsWith("=")) name.RefersTo = "=" + name.RefersTo;
                wb.NameList.Add(name);
            }
        }

        public static string Write(Workbook wb)
        {
            var root = new JObject { ["type"] = "workbook", ["activeSheet"] = wb.ActiveWs?.Name, ["names"] = Names(wb, null) };
            var sheets = new JArray();
            foreach (var ws in wb.WsList)
            {
                var cells = new JObject();
                foreach (var p in ws.CellMap.Where(p => !p.Value.IsEmpty).OrderBy(p => p.Key.Item1).ThenBy(p => p.Key.Item2))
                {
                    var d = p.Value;
                    var jc = new JObject();
                    if (d.Formula != null) jc["formula"] = d.Formula;
                    var v = d.Formula != null ? wb.Calc.Value(ws, p.Key.Item1, p.Key.Item2) : d.Value;
                    if (v != null) jc["value"] = v is int e && ErrorCodes.ToText(e) != null ? ErrorCodes.ToText(e) : JToken.FromObject(v);
                    if (d.NumberFormat != null) jc["numberFormat"] = d.NumberFormat;
                    if (d.Validation != null) jc["validation"] = d.Validation;
                    if (!d.Locked) jc["locked"] = false;
                    if (d.FormulaHidden) jc["formulaHidden"] = true;
                    if (d.Style.Count > 0) jc["style"] = JObject.FromObject(d.Style);
                    cells[Area.ColName(p.Key.Item2) + p.Key.Item1] = jc;
                }
                var js = new JObject
                {
                    ["name"] = ws.Name,
                    ["visible"] = ws.Visible == XlSheetVisibility.xlSheetVisible,
                    ["tabColor"] = ws.Tab.Color is bool ? null : JToken.FromObject(ws.Tab.Color),
                    ["protected"] = ws.ProtectContents,
                    ["autoFilter"] = ws.AutoFilterMode,
                    ["cells"] = cells,
                    ["hiddenRows"] = new JArray(ws.HiddenRows.OrderBy(x => x)),
                    ["hiddenColumns"] = new JArray(ws.HiddenCols.OrderBy(x => x)),
                    ["rowHeights"] = JObject.FromObject(ws.RowHeights.ToDictionary(p => p.Key.ToString(), p => p.Value)),
                    ["columnWidths"] = JObject.FromObject(ws.ColWidths.ToDictionary(p => p.Key.ToString(), p => p.Value)),
                    ["names"] = Names(wb, ws),
                    ["shapes"] = new JArray(ws.ShapeList.Select(WriteShape)),
                };
                if (ws.Visible == XlSheetVisibility.xlSheetVeryHidden) js["veryHidden"] = true;
                // The sheet password is kept as given, so a reopened sheet needs that same
                // password to Unprotect. Excel files store only a hash of it.
                if (ws.Password != null) js["password"] = ws.Password;
                sheets.Add(js);
            }
            root["sheets"] = sheets;
            return root.ToString(Formatting.Indented);
        }

        private static JObject WriteShape(Shape s)
        {
            var j = new JObject
            {
                ["name"] = s.Name, ["type"] = s.Kind, ["id"] = s.ID, ["left"] = s.Left, ["top"] = s.Top, ["width"] = s.Width, ["height"] = s.Height,
                ["topLeftCell"] = s.TopLeftCell.get_Address(false, false), ["altText"] = s.AlternativeText, ["title"] = s.Title,
            };
            if (s.Series.Count > 0) j["series"] = new JArray(s.Series.Select(x => x.Formula));
            if (s.Formula != null) j["formula"] = s.Formula;
            if (s.Clip != null) { j["source"] = s.Clip.Source; j["cells"] = JToken.FromObject(s.Clip.Cells); }
            if (s.Items.Count > 0) j["items"] = new JArray(s.Items.Select(WriteShape));
            return j;
        }

        private static JArray Names(Workbook wb, Worksheet scope) =>
            new JArray(wb.NameList.Where(n => n.Scope == scope).Select(n => new JObject { ["name"] = n.ShortName, ["refersTo"] = Convert.ToString(n.RefersTo), ["visible"] = n.Visible }));
    }
}
