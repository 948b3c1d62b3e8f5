// Stand-in for PowerPoint's file format: presentations are read and written as one plain JSON format, whatever the extension.
//
// {"type":"presentation","width":960,"height":540,
//  "properties":{"name":value,...},            custom document properties (bool, number or string)
//  "tags":{"NAME":"value"},
//  "slides":[{"id":256,"name":"Slide1","layout":"Title and Content","tags":{},
//    "shapes":[{"id":2,"name":"Title 1","kind":"text"|"picture"|"table"|"group","placeholder":"title"|"body"(optional),
//      "left":0,"top":0,"width":100,"height":50,"tags":{},"alternativeText":"","title":"",
//      "text":[{"text":"..","hyperlink":{"address":"","subAddress":"","screenTip":""}}],   text: runs (a plain string is read too)
//      "picture":{"kind":"picture","source":"[Book.xlsx]Sheet1!$A$1:$B$2","text":"","cells":[["a","b"]],
//                 "crop":{"pictureWidth":..,"pictureHeight":..,"offsetX":..,"offsetY":..}},
//      "table":[[cell,...],...],   each cell: text runs as above
//      "shapes":[...]              group items
//    }]}]}
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Reads and writes a presentation as the JSON format in the header. Load parses the file and
    /// sets the slide size, falling back to 960 by 540 when absent. It turns each property into a
    /// custom document property typed from its JSON token, then appends slides in order through
    /// Slides.Insert with the layout found by name. Shapes are built recursively by ReadShape,
    /// which raises the slide's NextShapeId past every id it reads, and text runs are appended to
    /// the body, with each hyperlink recorded as a LinkSpan at its start offset. Save writes the
    /// same objects back, and WriteRuns splits each body at its links sorted by start, so "ab" with
    /// a link on "b" becomes a plain run "a", then a linked run "b".
    /// </summary>
    internal static class PresentationFile
    {
        internal static void Load(Presentation p, string file)
        {
            var o = JObject.Parse(File.ReadAllText(file));
            if ((string)o["type"] != "presentation") throw new IOException(file + " is not a presentation.");
            p.SlideWidth = (float?)o["width"] ?? 960;
            p.SlideHeight = (float?)o["height"] ?? 540;
            var props = (DocumentProperties)p.CustomDocumentProperties;
            foreach (var kv in (JObject)o["properties"] ?? new JObject())
            {
                var t = kv.Value.Type == JTokenType.Boolean ? MsoDocProperties.msoPropertyTypeBoolean : kv.Value.Type == JTokenType.Integer ? MsoDocProperties.msoPropertyTypeNumber
                    : kv.Value.Type == JTokenType.Float ? MsoDocProperties.msoPropertyTypeFloat : MsoDocProperties.msoPropertyTypeString;
                props.Add(kv.Key, false, t, ((JValue)kv.Value).Value);
            }
            ReadTags(p.Tags, o["tags"]);
            foreach (JObject so in (JArray)o["slides"] ?? new JArray())
            {
                var s = p.Slides.Insert(p.Slides.Count + 1, p.SlideMaster.CustomLayouts.Find((string)so["layout"] ?? "Blank"), (int?)so["id"] ?? p.NextSlideId);
                s.Name = (string)so["name"] ?? s.Name;
                ReadTags(s.Tags, so["tags"]);
                foreach (JObject sh in (JArray)so["shapes"] ?? new JArray()) s.Shapes.List.Add(ReadShape(s, null, sh));
            }
        }

        private static Shape ReadShape(Slide s, Shape container, JObject o)
        {
            string kind = (string)o["kind"] ?? "text";
            int id = (int?)o["id"] ?? s.NextShapeId;
            s.NextShapeId = System.Math.Max(s.NextShapeId, id + 1);
            var sh = new Shape(s, container, kind)
            {
                Id = id, Name = (string)o["name"] ?? kind + " " + id, Placeholder = (string)o["placeholder"],
                Left = (float?)o["left"] ?? 0, Top = (float?)o["top"] ?? 0, Width = (float?)o["width"] ?? 100, Height = (float?)o["height"] ?? 100,
                AlternativeText = (string)o["alternativeText"] ?? "", Title = (string)o["title"] ?? ""
            };
            ReadTags(sh.Tags, o["tags"]);
            if (sh.Body != null) ReadRuns(sh.Body, o["text"]);
            if (o["picture"] is JObject pic)
            {
                sh.Picture = new ClipItem { Kind = (string)pic["kind"] ?? "picture", Source = (string)pic["source"], Text = (string)pic["text"], Width = sh.Width, Height = sh.Height,
                    Cells = pic["cells"]?.ToObject<List<List<string>>>() ?? new List<List<string>>() };
                if (pic["crop"] is JObject c)
                    sh.CropData = new Crop { PictureWidth = (float)c["pictureWidth"], PictureHeight = (float)c["pictureHeight"], PictureOffsetX = (float)c["offsetX"], PictureOffsetY = (float)c["offsetY"] };
            }
            if (o["table"] is JArray rows && rows.Count > 0)
            {
                sh.TableData = new Table(sh, rows.Count, ((JArray)rows[0]).Count);
                for (int r = 0; r < rows.Count; r++)
                    for (int c = 0; c < ((JArray)rows[r]).Count && c < sh.TableData.Cells[r].Count; c++)
                        ReadRuns(sh.TableData.Cells[r][c].Shape.Body, rows[r][c]);
            }
            foreach (JObject item in (JArray)o["shapes"] ?? new JArray()) sh.Items.Add(ReadShape(s, sh, item));
            return sh;
        }

        private static void ReadRuns(TextBody b, JToken t)
        {
            if (t == null) return;
            if (t.Type == JTokenType.String) { b.Text = (string)t; return; }
            foreach (JObject run in (JArray)t)
            {
                string text = (string)run["text"] ?? "";
                if (run["hyperlink"] is JObject h && text.Length > 0)
                    b.Links.Add(new LinkSpan { Start = b.Text.Length, Length = text.Length, Address = (string)h["address"] ?? "", SubAddress = (string)h["subAddress"] ?? "", ScreenTip = (string)h["screenTip"] ?? "" });
                b.Text += text;
            }
        }

        private static void ReadTags(Tags tags, JToken t)
        {
            foreach (var kv in (JObject)t ?? new JObject()) tags.Add(kv.Key, (string)kv.Value);
        }

        internal static void Save(Presentation p, string file)
        {
            var props = new JObject();
            foreach (var d in ((DocumentProperties)p.CustomDocumentProperties).Items) props[d.Name] = d.Value == null ? JValue.CreateNull() : new JValue((object)d.Value);
            var o = new JObject
            {
                ["type"] = "presentation", ["width"] = p.SlideWidth, ["height"] = p.SlideHeight, ["properties"] = props, ["tags"] = WriteTags(p.Tags),
                ["slides"] = new JArray(p.Slides.List.Select(s => new JObject
                {
                    ["id"] = s.SlideID, ["name"] = s.Name, ["layout"] = s.CustomLayout.Name, ["tags"] = WriteTags(s.Tags),
                    ["shapes"] = new JArray(s.Shapes.List.Select(WriteShape))
                }))
            };
            File.WriteAllText(file, o.ToString(Formatting.Indented));
        }

        private static JObject WriteShape(Shape s)
        {
            var o = new JObject { ["id"] = s.Id, ["name"] = s.Name, ["kind"] = s.Kind };
            if (s.Placeholder != null) o["placeholder"] = s.Placeholder;
            o["left"] = s.Left; o["top"] = s.Top; o["width"] = s.Width; o["height"] = s.Height;
            o["tags"] = WriteTags(s.Tags); o["alternativeText"] = s.AlternativeText; o["title"] = s.Title;
            if (s.Body != null) o["text"] = WriteRuns(s.Body);
            if (s.Picture != null)
            {
                var pic = new JObject { ["kind"] = s.Picture.Kind, ["source"] = s.Picture.Source, ["text"] = s.Picture.Text, ["cells"] = JArray.FromObject(s.Picture.Cells) };
                if (s.CropData != null)
                    pic["crop"] = new JObject { ["pictureWidth"] = s.CropData.PictureWidth, ["pictureHeight"] = s.CropData.PictureHeight, ["offsetX"] = s.CropData.PictureOffsetX, ["offsetY"] = s.CropData.PictureOffsetY };
                o["picture"] = pic;
            }
            if (s.TableData != null) o["table"] = new JArray(s.TableData.Cells.Select(r => new JArray(r.Select(c => WriteRuns(c.Shape.Body)))));
            if (s.Items.Count > 0) o["shapes"] = new JArray(s.Items.Select(WriteShape));
            return o;
        }

        private static JArray WriteRuns(TextBody b)
        {
            var runs = new JArray();
            int pos = 0;
            foreach (var l in b.Links.OrderBy(l => l.Start).Concat(new[] { new LinkSpan { Start = b.Text.Length } }))
            {
                if (l.Start > pos) runs.Add(new JObject { ["text"] = b.Text.Substring(pos, l.Start - pos) });
                if (l.Length > 0)
                    runs.Add(new JObject { ["text"] = b.Text.Substring(l.Start, l.Length), ["hyperlink"] = new JObject { ["address"] = l.Address, ["subAddress"] = l.SubAddress, ["screenTip"] = l.ScreenTip } });
                pos = System.Math.Max(pos, l.Start + l.Length);
            }
            return runs;
        }

        private static JObject WriteTags(Tags t)
        {
            var o = new JObject();
            foreach (var kv in t.List) o[kv.Key] = kv.Value;
            return o;
        }
    }
}
