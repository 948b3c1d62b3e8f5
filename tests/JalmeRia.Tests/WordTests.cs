/*
 * Runs the add-in's Word commands against a workbook and a document written as JSON files. Each
 * test opens Book.xlsx in Excel, opens a document whose fields and inline shapes carry link ids
 * into that workbook, and starts the add-in in Word. It then clicks ribbon buttons and checks the
 * saved JSON, the texts of message boxes, the update report and task panes, and the button states.
 * Click answers message boxes through Dialogs.Answer while a timer closes the modal update report.
 * Dispose shuts the add-in down and quits both applications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxreLio;
using IxreLio.Common.Util;
using IxreLio.Word.Links.Update;
using Newtonsoft.Json.Linq;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;
using WD = Microsoft.Office.Interop.Word;

namespace JalmeRia.Tests
{
    /// <summary>Word: refresh, go to source, source info, links on page, field shading, selection change, on linked objects of a workbook.</summary>
    public class WordTests : IDisposable
    {
        /// <summary>
        /// Sheet Data holds 10 in B1 and 4 in B2, named ___VVRNG_T1 and ___VVRNG_P1, plus a chart
        /// over that data. The workbook opens on sheet Other, so going to the source must visibly
        /// switch the active sheet to Data.
        /// </summary>
        private const string Book = @"{""type"":""workbook"",""activeSheet"":""Other"",""names"":[{""name"":""___VVRNG_T1"",""refersTo"":""=Data!$B$1""},{""name"":""___VVRNG_P1"",""refersTo"":""=Data!$A$1:$B$2""}],
""sheets"":[{""name"":""Data"",""cells"":{""A1"":""Sales"",""B1"":10,""A2"":""Cost"",""B2"":4},
""shapes"":[{""name"":""Chart 1"",""type"":""chart"",""topLeftCell"":""D2"",""altText"":""___VVCHRT1"",""series"":[""=SERIES(Data!$A$1,Data!$A$1:$A$2,Data!$B$1:$B$2,1)""]}]},{""name"":""Other""}]}";

        // page 1: "Value: " + linked text (REF field holding the link id, DOCVARIABLE showing it) + linked picture; page 2: linked chart
        private const string Doc = @"{""type"":""document"",""text"":""Intro\rValue: 10\r\r\fPage two\r\r"",""variables"":{""___VVRNG_T1"":""10""},
""fields"":[{""start"":13,""code"":""LINK1"",""result"":""""},{""start"":13,""code"":"" DOCVARIABLE ___VVRNG_T1 \\* MERGEFORMAT "",""result"":""10""}],
""inlineShapes"":[{""position"":16,""alternativeText"":""LINK2"",""picture"":{""kind"":""picture"",""source"":""[Book.xlsx]Data!$A$1:$B$2"",""cells"":[[""Sales"",""10""],[""Cost"",""4""]]}},
{""position"":27,""alternativeText"":""LINK3"",""picture"":{""kind"":""picture"",""source"":""old chart""}}]}";

        private readonly XL.Application xl = new XL.Application();
        private readonly XL.Workbook wb;
        private readonly WD.Application wd = new WD.Application();
        private WD.Document doc;
        /// <summary>
        /// Stays null until Open runs, hence the null-conditional call in Dispose.
        /// </summary>
        private ThisAddIn addin;

        public WordTests()
        {
            // The workbook is opened before any document, because Link reads wb.FullName and
            // wb.Name.
            wb = xl.Workbooks.Open(TestHost.File("Book.xlsx", Book));
        }

        public void Dispose()
        {
            addin?.StandInShutdown();
            wd.Quit();
            xl.Quit();
        }

        /// <summary>
        /// Joins the link id parts with "#.#": full path, workbook name, sheet Data, range or chart
        /// name, address, a time, a user and the type (1 for the text and picture links, 2 for the
        /// chart). Backslashes are doubled because the id is spliced into a JSON string literal, so
        /// a path such as C:\t\Book.xlsx must appear as C:\\t\\Book.xlsx to parse back unchanged.
        /// </summary>
        private string Link(string name, string address, int type) =>
            string.Join("#.#", wb.FullName, wb.Name, "Data", name, address, "10:00 01.01.2025", "user", type.ToString()).Replace("\\", "\\\\");

        /// <summary>Opens the document (linked unless told otherwise), starts the add-in in Word and selects characters [start, end).</summary>
        private void Open(int start = 0, int end = 0, bool linked = true)
        {
            // In the text, "10" sits at characters 13–14, the picture at 16, the page break at 17
            // and the chart at 27 on page two. LINK1 becomes the first field's code, while LINK2
            // and LINK3 become the alternative texts of the picture and the chart. The unlinked
            // variant has two pages of plain text and no fields or shapes.
            string json = linked ? Doc.Replace("LINK1", Link("___VVRNG_T1", "$B$1", 1)).Replace("LINK2", Link("___VVRNG_P1", "$A$1:$B$2", 1)).Replace("LINK3", Link("___VVCHRT1", "Chart 1", 2))
                : @"{""type"":""document"",""text"":""Intro\r\fPage two\r""}";
            doc = wd.Documents.Open(TestHost.File("Doc.docx", json));
            addin = TestHost.Start(wd, ADXOfficeHostApp.ohaWord);
            // The selection is set only after startup, so the default (0, 0) puts the caret at the
            // start of page one.
            wd.StandInSelect(start, end);
        }

        /// <summary>
        /// Changes the source after the document was written with 10 and 4, so a refreshed item
        /// shows 99 and 5 while an untouched one keeps the old values.
        /// </summary>
        private void SetSource(double b1, double b2)
        {
            var ws = (XL.Worksheet)wb.Worksheets["Data"];
            ws.Range["B1"].Value = b1;
            ws.Range["B2"].Value = b2;
        }

        /// <summary>Clicks the button, answers the message boxes and closes the update report; returns every text shown.</summary>
        private List<string> Click(string caption, DialogResult answer = DialogResult.OK)
        {
            var texts = new List<string>();
            // A WinForms timer ticks on the UI thread and still fires while a modal dialog runs
            // its own message loop, so it can close the update report that would otherwise block
            // the click.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the matching forms first, because closing a form changes
                // Application.OpenForms while it is being enumerated.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name == "UpdateStatusForm").ToList())
                {
                    texts.AddRange(Texts(form));
                    form.Close();
                }
            };
            timer.Start();
            try { texts.AddRange(Dialogs.Answer(() => TestHost.Button(addin, caption).StandInClick(), answer)); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }

        /// <summary>
        /// Walks the control tree depth first. Labels and buttons give their Text, list boxes give
        /// their items, and list views give one line per row with its non-empty subitems joined by
        /// spaces. For example, a row with the subitems Images, 1, 0 and 1 becomes "Images 1 0 1".
        /// </summary>
        private static IEnumerable<string> Texts(Control c) =>
            (c is Label || c is Button ? new[] { c.Text } : c is ListBox l ? l.Items.Cast<object>().Select(i => i.ToString())
                : c is ListView v ? v.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).Where(x => x != ""))) : new string[0])
            .Concat(c.Controls.Cast<Control>().SelectMany(Texts));

        /// <summary>
        /// Only visible pane instances count, so a hidden pane yields an empty list.
        /// </summary>
        private static List<string> Pane(ADXTaskPane p) => p.StandInInstances.Where(x => x.Visible).SelectMany(x => Texts(x.Control)).ToList();

        private JObject Saved()
        {
            doc.Save();
            // Saving and re-reading the file shows exactly what the add-in wrote into the
            // document.
            return JObject.Parse(File.ReadAllText(doc.FullName));
        }

        /// <summary>
        /// Flattens the picture's cells row by row, so [["Sales","10"],["Cost","4"]] becomes
        /// "Sales,10,Cost,4".
        /// </summary>
        private static string Cells(JObject d, int i) => string.Join(",", d["inlineShapes"][i]["picture"]["cells"].SelectMany(r => r).Select(c => (string)c));

        [Fact]
        public void RefreshPageRecopiesTheLinksOnThePageAndReportsTheCounts()
        {
            Open();
            SetSource(99, 5);
            var shown = Click("Refresh Page");
            var d = Saved();
            Assert.StartsWith("Intro\rValue: 99\r", (string)d["text"]);
            Assert.Equal("Sales,99,Cost,5", Cells(d, 0));
            // The chart is on page two, so a page refresh leaves it untouched and its source stays
            // "old chart".
            Assert.Equal("old chart", (string)d["inlineShapes"][1]["picture"]["source"]);
            Assert.Contains("ALL DONE", shown);
            // Read with the busy-clipboard test below, the three numbers of a report row are
            // updated, failed and total.
            Assert.Contains("Images 1 0 1", shown);
            Assert.Contains("Texts 1 0 1", shown);
            Assert.Contains("Total 2 0 2", shown);
        }

        [Fact]
        public void RefreshAllAsksThenRecopiesEveryLinkIncludingCharts()
        {
            Open();
            SetSource(99, 5);
            // Refresh All shows a confirmation first, which Yes accepts. It also covers the
            // page-two chart, so the total rises to 3.
            var shown = Click("Refresh All", DialogResult.Yes);
            var d = Saved();
            Assert.Contains(shown, t => t.StartsWith("Are you sure?"));
            Assert.StartsWith("Intro\rValue: 99\r", (string)d["text"]);
            Assert.Equal("Sales,99,Cost,5", Cells(d, 0));
            Assert.EndsWith("Data!Chart 1", (string)d["inlineShapes"][1]["picture"]["source"]);
            Assert.Contains("Charts 1 0 1", shown);
            Assert.Contains("Total 3 0 3", shown);
        }

        [Fact]
        public void RefreshSelectionUpdatesOnlyTheSelectedText()
        {
            // The caret at 14 sits inside the linked "10", so only that field refreshes while the
            // picture keeps 10 and 4.
            Open(14, 14);
            SetSource(99, 5);
            var shown = Click("Refresh Selection");
            var d = Saved();
            Assert.StartsWith("Intro\rValue: 99\r", (string)d["text"]);
            Assert.Equal("Sales,10,Cost,4", Cells(d, 0));
            Assert.Contains(shown, t => t.Contains("updated from [Data] $B$1"));
            // Refreshing must keep both fields, the link field and the DOCVARIABLE field showing
            // its value.
            Assert.Equal(2, d["fields"].Count());
        }

        [Fact]
        public void RefreshOfAPictureWhileTheClipboardIsBusyKeepsThePicture()
        {
            // Character 16 is the linked picture.
            Open(16, 17);
            SetSource(99, 5);
            // The setting is static and shared, so it is reset in finally.
            OfficeStandIn.Clipboard.BusyPastes = 100; // another program holds the clipboard: every paste fails
            List<string> shown;
            try { shown = Click("Refresh Selection"); }
            finally { OfficeStandIn.Clipboard.BusyPastes = 0; }
            var d = Saved();
            Assert.Equal(2, d["inlineShapes"].Count());
            Assert.Equal("Sales,10,Cost,4", Cells(d, 0));
            Assert.Contains("Images 0 1 1", shown);
        }

        [Fact]
        public void GoToSourceActivatesTheSourceRangeInExcel()
        {
            Open();
            // Word collections start at 1, so this is the linked picture over $A$1:$B$2.
            wd.StandInSelect(doc.InlineShapes[1]);
            // An empty list means the command raised no message box.
            Assert.Empty(Click("Go to Source"));
            Assert.Equal("Data", xl.ActiveSheet.Name);
            Assert.Equal("$A$1:$B$2", ((XL.Range)xl.Selection).get_Address());
        }

        [Fact]
        public void SourceInfoShowsTheSelectedLinkAndFollowsTheSelection()
        {
            Open();
            wd.StandInSelect(doc.InlineShapes[1]);
            Click("Source Info");
            var pane = Pane(addin.LinkInfoPane);
            Assert.Contains(wb.Name, pane);
            Assert.Contains("$A$1:$B$2", pane);
            Assert.Contains("Reconnect", pane);
            // Without another click, moving the caret into the text link switches the pane to that
            // link's address.
            wd.StandInSelect(14, 14);
            Assert.Contains("$B$1", Pane(addin.LinkInfoPane));
        }

        [Fact]
        public void LinksOnPageListsTheLinksOfThePage()
        {
            Open();
            Click("Links on Page");
            var rows = Pane(addin.LinksOnItemPane).Where(t => t.Contains("[Data]")).ToList();
            // The chart on page two is left out, leaving the field and the picture of page one.
            Assert.Equal(2, rows.Count);
            Assert.Contains(rows, r => r.EndsWith("[Data] $B$1"));
            Assert.Contains(rows, r => r.EndsWith("[Data] $A$1:$B$2"));
            Click("Refresh Page");
            Assert.Empty(Pane(addin.LinksOnItemPane));
            // The newly opened document has no links, so the next click shows a message instead of
            // rows.
            doc = wd.Documents.Open(TestHost.File("Other.docx", @"{""type"":""document"",""text"":""Other\r""}"));
            Assert.Contains(Click("Links on Page"), t => t.StartsWith("No Links found."));
        }

        [Fact]
        public void RelocatingTheTextLinkWritesTheNewSheetAndUndoTheOldOne()
        {
            Open(14, 14);
            ((XL.Worksheet)wb.Worksheets["Other"]).Range["B1"].Value = 55;
            Click("Source Info");
            IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
            // Finds the relocate control by type name anywhere inside the visible Link Info pane.
            var tab = All(addin.LinkInfoPane.StandInInstances.Single(x => x.Visible).Control).First(c => c.GetType().Name == "RelocateLink");
            // Raises Click by invoking Button's non-public OnClick through reflection. Any message
            // box it opens is answered Yes.
            void Press(string text) => Dialogs.Answer(() => typeof(Button).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(All(tab).OfType<Button>().First(b => b.Text == text), new object[] { EventArgs.Empty }), DialogResult.Yes);
            // Fetch Selection reads the Excel selection, so Other!B1 must be selected first.
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Other"]).Range["B1"]);
            Press("Fetch Selection");
            Press("Reconnect");
            // The first field's code holds the link id, so its sheet part shows where the link now
            // points.
            Assert.Contains("#.#Other#.#", (string)Saved()["fields"][0]["code"]);
            Press("Undo");
            Assert.Contains("#.#Data#.#", (string)Saved()["fields"][0]["code"]);
        }

        [Fact]
        public void HideShowFieldsSwitchesTheShadingAndTheLabel()
        {
            Open();
            // TestHost.Button matches the Caption, which stays fixed while the label reported to
            // Office alternates. The same button object is therefore read after each click.
            var button = TestHost.Button(addin, "Switch to Print Mode");
            Click("Switch to Print Mode");
            Assert.Equal(WD.WdFieldShading.wdFieldShadingAlways, wd.ActiveWindow.View.FieldShading);
            Assert.Equal("Hide Fields", button.StandInGetProperty(ADXRibbonControlPropertyType.ctpLabel));
            Click("Switch to Print Mode");
            Assert.Equal(WD.WdFieldShading.wdFieldShadingNever, wd.ActiveWindow.View.FieldShading);
            Assert.Equal("Show Fields", button.StandInGetProperty(ADXRibbonControlPropertyType.ctpLabel));
        }

        [Theory]
        [InlineData(14, 15, true)]
        [InlineData(16, 17, true)]
        [InlineData(0, 5, false)]
        [InlineData(7, 7, false)]
        public void SelectionChangeSetsTheLinkedStateOfTheButtons(int start, int end, bool linked)
        {
            // The document opens with the caret at 0 and is reselected afterwards, so the buttons
            // must follow a selection change. The cases are the field (14–15), the picture
            // (16–17), plain "Intro" (0–5) and a caret inside "Value" (7).
            Open(0, 0);
            wd.StandInSelect(start, end);
            Assert.Equal(linked, TestHost.Button(addin, "Go to Source").StandInGetProperty(ADXRibbonControlPropertyType.ctpEnabled));
            Assert.Equal(linked, TestHost.Button(addin, "Refresh Selection").StandInGetProperty(ADXRibbonControlPropertyType.ctpEnabled));
        }

        [Theory]
        [InlineData("Refresh Page", true, false, "No links found.")]
        [InlineData("Refresh Page", false, true, "Excel needs to be open for this function to work properly.")]
        [InlineData("Links on Page", true, false, "No Links found.")]
        public void JobsSayWhyTheyCannotRun(string caption, bool excelOpen, bool linked, string message)
        {
            Open(linked: linked);
            // Quitting Excel while the document still holds links must produce the Excel-required
            // message instead of a refresh.
            if (!excelOpen) xl.Quit();
            Assert.Contains(Click(caption), t => t.StartsWith(message));
        }

        [Fact]
        public void OnlyFieldsAndPicturesHoldingALinkIdAreLinkedItems()
        {
            Open();
            object value = "x", type = WD.WdFieldType.wdFieldDocVariable, text = "plain", keep = true;
            // Adds a DOCVARIABLE field whose code is plain text and renames the picture's
            // alternative text to "Logo". Neither holds a link id, and neither does the document's
            // existing DOCVARIABLE field, so only the link field and the chart remain.
            doc.Fields.Add(doc.Range(6, 6), ref type, ref text, ref keep);
            doc.InlineShapes[1].AlternativeText = "Logo";
            Assert.Equal(new[] { "WordField", "WordInlineChart" }, WdUpdateController.GetUpdateables().Select(u => u.Type.ToString()).OrderBy(x => x));
        }

        [Theory]
        [InlineData(0, "WordField,WordInlineImage")]
        [InlineData(21, "WordInlineChart")]
        public void ThePageOfTheSelectionBoundsThePageLinks(int at, string types)
        {
            Open(at, at);
            // Passing true limits the result to the page holding the selection. Caret 0 is on page
            // one (field and picture), and caret 21 falls after the page break at 17, so only the
            // chart is found.
            Assert.Equal(types, string.Join(",", WdUpdateController.GetUpdateables(true).Select(u => u.Type.ToString()).OrderBy(x => x)));
        }
    }
}
