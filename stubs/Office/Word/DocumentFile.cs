// Stand-in for Word's file format: documents are read and written as one plain JSON format, whatever the extension.
//
// {"type":"document",
//  "text":"First paragraph\rSecond\f(page 2)\r",     paragraphs end with \r, manual page breaks are \f
//  "variables":{"name":"value"},
//  "fields":[{"start":16,"code":" DOCVARIABLE x \\* MERGEFORMAT ","result":"shown text"}],   the result is text[start, start+result.length)
//  "inlineShapes":[{"position":5,"alternativeText":"","width":200,"height":100,
//                   "picture":{"kind":"picture","source":"[Book.xlsx]Sheet1!$A$1:$B$2","text":"","cells":[["a","b"]]}}],
//  "shapes":[{"anchor":0,"left":0,"top":0,"width":200,"height":100,"alternativeText":"","picture":{...}}],
//  "bookmarks":{"name":{"start":0,"end":5}},
//  "tables":[{"start":0,"end":10}]}
// Every position counts characters of "text"; an inline shape sits before the character at its position.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Word
{
    internal static class DocumentFile
    {
        internal static void Load(Document d, string file)
        {
            var o = JObject.Parse(File.ReadAllText(file));
            if ((string)o["type"] != "document") throw new IOException(file + " is not a document.");
            string text = (string)o["text"] ?? "";
            var inl = ((JArray)o["inlineShapes"] ?? new JArray()).Cast<JObject>().OrderBy(i => (int?)i["position"] ?? 0).ToList();
            var plainPos = inl.Select(i => System.Math.Min(text.Length, (int?)i["position"] ?? 0)).ToList();
            for (int k = 0; k < inl.Count; k++) text = text.Insert(plainPos[k] + k, _Document.InlineMark.ToString());
            d.Text = text;
            int Map(int p) => p + plainPos.Count(q => q < p);
            for (int k = 0; k < inl.Count; k++)
            {
                var i = inl[k];
                d.InlineList.Add(new InlineShape(d, plainPos[k] + k)
                {
                    AlternativeText = (string)i["alternativeText"] ?? "", Width = (float?)i["width"] ?? 200, Height = (float?)i["height"] ?? 100, Picture = ReadPicture(i["picture"])
                });
            }
            foreach (var kv in (JObject)o["variables"] ?? new JObject()) d.VariableList.Add(new KeyValuePair<string, string>(kv.Key, (string)kv.Value));
            foreach (JObject f in (JArray)o["fields"] ?? new JArray())
            {
                int s = (int?)f["start"] ?? 0, len = ((string)f["result"] ?? "").Length;
                d.FieldList.Add(new FieldData { Code = (string)f["code"] ?? "", Span = new Span { Start = Map(s), End = Map(s + len) } });
            }
            foreach (JObject s in (JArray)o["shapes"] ?? new JArray())
                d.ShapeList.Add(new Shape(d, Map((int?)s["anchor"] ?? 0))
                {
                    Left = (float?)s["left"] ?? 0, Top = (float?)s["top"] ?? 0, Width = (float?)s["width"] ?? 200, Height = (float?)s["height"] ?? 100,
                    AlternativeText = (string)s["alternativeText"] ?? "", Picture = ReadPicture(s["picture"])
                });
            foreach (var kv in (JObject)o["bookmarks"] ?? new JObject())
                d.BookmarkList[kv.Key] = new Span { Start = Map((int)kv.Value["start"]), End = Map((int)kv.Value["end"]) };
            foreach (JObject t in (JArray)o["tables"] ?? new JArray())
                d.TableList.Add(new Span { Start = Map((int)t["start"]), End = Map((int)t["end"]) });
        }

        private static ClipItem ReadPicture(JToken t) => t is JObject p
            ? new ClipItem { Kind = (string)p["kind"] ?? "picture", Source = (string)p["source"], Text = (string)p["text"], Cells = p["cells"]?.ToObject<List<List<string>>>() ?? new List<List<string>>() }
            : null;

        private static JToken WritePicture(ClipItem p) => p == null ? (JToken)JValue.CreateNull()
            : new JObject { ["kind"] = p.Kind, ["source"] = p.Source, ["text"] = p.Text, ["cells"] = JArray.FromObject(p.Cells) };

        internal static void Save(Document d, string file)
        {
            var marks = Enumerable.Range(0, d.Text.Length).Where(i => d.Text[i] == _Document.InlineMark).ToList();
            int Plain(int i) => i - marks.Count(m => m < i);
            var vars = new JObject();
            foreach (var v in d.VariableList) vars[v.Key] = v.Value;
            var bms = new JObject();
            foreach (var b in d.BookmarkList) bms[b.Key] = new JObject { ["start"] = Plain(b.Value.Start), ["end"] = Plain(b.Value.End) };
            var o = new JObject
            {
                ["type"] = "document",
                ["text"] = d.Text.Replace(_Document.InlineMark.ToString(), ""),
                ["variables"] = vars,
                ["fields"] = new JArray(d.FieldList.OrderBy(f => f.Span.Start).Select(f => new JObject
                {
                    ["start"] = Plain(f.Span.Start), ["code"] = f.Code, ["result"] = d.Text.Substring(f.Span.Start, f.Span.End - f.Span.Start).Replace(_Document.InlineMark.ToString(), "")
                })),
                ["inlineShapes"] = new JArray(d.InlineList.OrderBy(i => i.Span.Start).Select(i => new JObject
                {
                    ["position"] = Plain(i.Span.Start), ["alternativeText"] = i.AlternativeText, ["width"] = i.Width, ["height"] = i.Height, ["picture"] = WritePicture(i.Picture)
                })),
                ["shapes"] = new JArray(d.ShapeList.Select(s => new JObject
                {
                    ["anchor"] = Plain(s.Anchor_.Start), ["left"] = s.Left, ["top"] = s.Top, ["width"] = s.Width, ["height"] = s.Height,
                    ["alternativeText"] = s.AlternativeText, ["picture"] = WritePicture(s.Picture)
                })),
                ["bookmarks"] = bms,
                ["tables"] = new JArray(d.TableList.Select(t => new JObject { ["start"] = Plain(t.Start), ["end"] = Plain(t.End) }))
            };
            File.WriteAllText(file, o.ToString(Formatting.Indented));
        }
    }
}
