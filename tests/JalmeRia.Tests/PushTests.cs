/*
 * These tests run the add-in in Excel and push the selection into a PowerPoint or Word instance
 * started by Open. A test first calls Open, which sets the workbook, the target application and
 * document, and the add-in. Push then selects in Excel, clicks a ribbon button and returns the
 * messages answered by Dialogs.Answer. Saved and Pasted read the target back as JSON and parse the
 * stored link, a PowerPoint tag or Word alternative text, into an ExcelLink. Other tests call
 * ExportIDController and ExcelLink directly to check range naming and link parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxreLio;
using IxreLio.Common.ExcelLinks;
using IxreLio.Common.Links;
using IxreLio.Common.UX;
using Newtonsoft.Json.Linq;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;
using PP = Microsoft.Office.Interop.PowerPoint;
using WD = Microsoft.Office.Interop.Word;

namespace JalmeRia.Tests
{
    /// <summary>Push to PowerPoint / Push to Word (Excel): ExcelExportController.Export into a running target application.</summary>
    public class PushTests : IDisposable
    {
        /// <summary>
        /// Sheet Data holds Sales 10 and Cost 4 in A1:B2, plus a chart anchored at D2 whose one
        /// series reads those cells.
        /// </summary>
        private const string Book = @"{""type"":""workbook"",""sheets"":[{""name"":""Data"",""cells"":{""A1"":""Sales"",""B1"":10,""A2"":""Cost"",""B2"":4},
""shapes"":[{""name"":""Chart 1"",""type"":""chart"",""topLeftCell"":""D2"",""width"":300,""height"":200,""series"":[""=SERIES(Data!$A$1,Data!$A$1:$A$2,Data!$B$1:$B$2,1)""]}]}]}";
        /// <summary>
        /// One slide with the text "Sales: ", the place a pushed cell is appended to.
        /// </summary>
        private const string Deck = @"{""type"":""presentation"",""slides"":[{""name"":""S1"",""shapes"":[{""id"":2,""name"":""Note"",""text"":""Sales: ""}]}]}";
        /// <summary>
        /// Two paragraphs, "Intro" and "End", each closed by \r.
        /// </summary>
        private const string Doc = @"{""type"":""document"",""text"":""Intro\rEnd\r""}";

        private readonly XL.Application xl = new XL.Application();
        /// <summary>
        /// These fields stay null until Open sets them; Dispose uses ?. because a test may start no
        /// target or no add-in.
        /// </summary>
        private XL.Workbook wb;
        private ThisAddIn addin;
        private PP.Application pp;
        private PP.Presentation pres;
        private WD.Application wd;
        private WD.Document doc;

        public void Dispose()
        {
            addin?.StandInShutdown();
            pp?.Quit();
            wd?.Quit();
        }

        /// <summary>
        /// The first worksheet: Data in the saved book, or the default sheet of a new workbook.
        /// </summary>
        private XL.Worksheet Sheet => (XL.Worksheet)wb.Worksheets[1];

        /// <summary>Opens the workbook (saved unless told otherwise), the target application with a document, starts the add-in in Excel.</summary>
        private void Open(string target, bool saved = true)
        {
            // With saved false the workbook comes from Workbooks.Add and has never been saved, for
            // the FileNotSaved case.
            wb = saved ? xl.Workbooks.Open(TestHost.File("Book.xlsx", Book)) : xl.Workbooks.Add();
            // A null target starts neither PowerPoint nor Word, so only Excel runs.
            if (target == "PowerPoint") { pp = new PP.Application(); pres = pp.Presentations.Open(TestHost.File("Deck.pptx", Deck)); }
            if (target == "Word") { wd = new WD.Application(); doc = wd.Documents.Open(TestHost.File("Doc.docx", Doc)); }
            addin = TestHost.Start(xl, ADXOfficeHostApp.ohaExcel);
        }

        /// <summary>Selects in Excel, clicks the push button and answers its questions; returns the messages shown.</summary>
        private List<string> Push(string caption, object selection, DialogResult answer = DialogResult.No)
        {
            // Questions are answered No unless the test asks otherwise.
            xl.StandInSelect(selection);
            return Dialogs.Answer(() => TestHost.Button(addin, caption).StandInClick(), answer);
        }

        private JObject Saved()
        {
            // PowerPoint is checked first, and only the one open target is saved and read.
            if (pres != null) pres.Save(); else doc.Save();
            return JObject.Parse(File.ReadAllText(pres?.FullName ?? doc.FullName));
        }

        /// <summary>The one pasted picture in the target document and the link it carries (PowerPoint tag or Word alternative text).</summary>
        private ExcelLink Pasted(out JObject picture)
        {
            var root = Saved();
            var shape = pres != null
                ? root["slides"][0]["shapes"].Cast<JObject>().Single(s => (string)s["kind"] == "picture")
                : root["inlineShapes"].Cast<JObject>().Single();
            picture = (JObject)shape["picture"];
            return new ExcelLink((string)(pres != null ? shape["tags"][LinkConstants.PPTAG_LINKNAME] : shape["alternativeText"]));
        }

        [Theory]
        [InlineData("PowerPoint")]
        [InlineData("Word")]
        public void RangeIsPushedAsLinkedPicture(string target)
        {
            Open(target);
            // The target window is minimized before the push, and the last assert expects it
            // maximized afterwards.
            if (pp != null) pp.ActiveWindow.WindowState = PP.PpWindowState.ppWindowMinimized;
            else wd.ActiveWindow.WindowState = WD.WdWindowState.wdWindowStateMinimize;

            Assert.Empty(Push("Push Selection to " + target, Sheet.Range["A1:B2"]));

            var name = wb.Names.Item(1);
            Assert.Equal(1, wb.Names.Count);
            // The generated name is ___VVRNG_, 64 hexadecimal digits and a final 1; in the link
            // strings below, a range link has type 1.
            Assert.Matches("^___VVRNG_[0-9A-F]{64}1$", name.Name);
            Assert.Equal("=Data!$A$1:$B$2", name.RefersTo);
            var link = Pasted(out var picture);
            Assert.Equal(new[] { wb.FullName, wb.Name, "Data", name.Name, "$A$1:$B$2" }, new[] { link.Path, link.Filename, link.Sheet, link.Name, link.Address });
            Assert.Equal(LinkType.Range, link.Type);
            Assert.Equal("[" + wb.Name + "]Data!$A$1:$B$2", (string)picture["source"]);
            // Cells are tab-separated within a row, and rows are separated by newlines.
            Assert.Equal("Sales\t10\nCost\t4", (string)picture["text"]);
            // After the push, Excel's gridlines and background error checking must be on.
            Assert.True(xl.ActiveWindow.DisplayGridlines);
            Assert.True(xl.ErrorCheckingOptions.BackgroundChecking);
            Assert.True(pp != null ? pp.ActiveWindow.WindowState == PP.PpWindowState.ppWindowMaximized : wd.ActiveWindow.WindowState == WD.WdWindowState.wdWindowStateMaximize);
        }

        [Theory]
        [InlineData("PowerPoint")]
        [InlineData("Word")]
        public void ChartIsPushedAsLinkedPicture(string target)
        {
            Open(target);

            Assert.Empty(Push("Push Selection to " + target, Sheet.ChartObjects("Chart 1")));

            var chart = Sheet.Shapes.Item("Chart 1");
            // The chart's alternative text gets a generated ID ending in 2, the type number of
            // chart links, and the link uses it as the name with the chart's name as address.
            Assert.Matches("^___VVCHRT[0-9A-F]{64}2$", chart.AlternativeText);
            var link = Pasted(out var picture);
            Assert.Equal(new[] { chart.AlternativeText, "Chart 1", "Data" }, new[] { link.Name, link.Address, link.Sheet });
            Assert.Equal(LinkType.Chart, link.Type);
            Assert.Equal("[" + wb.Name + "]Data!Chart 1", (string)picture["source"]);
        }

        [Fact]
        public void CellIsPushedToPowerPointAsHyperlinkedText()
        {
            Open("PowerPoint");
            var note = pres.Slides[1].Shapes[1].TextFrame.TextRange;
            // Characters(Length + 1, 0) puts the cursor after the last character of "Sales: ".
            pp.StandInSelect(note.Characters(note.Length + 1, 0));

            var asked = Push("Push to PowerPoint", Sheet.Range["B1"], DialogResult.Yes);

            // The one question asked for a single cell is answered Yes, so the cell is pushed as
            // text.
            Assert.Equal(new[] { "You have selected a single cell. Do you want to export its contents as text instead of an image?" }, asked);
            var runs = (JArray)Saved()["slides"][0]["shapes"][0]["text"];
            Assert.Equal("Sales: 10", string.Concat(runs.Select(r => (string)r["text"])));
            var linked = runs.Single(r => r["hyperlink"] != null);
            Assert.Equal("10", (string)linked["text"]);
            // The linked run carries the fixed sub-address, and its screen tip holds the link
            // string.
            Assert.Equal(LinkConstants.PP_SUBADDRESS, (string)linked["hyperlink"]["subAddress"]);
            var link = new ExcelLink((string)linked["hyperlink"]["screenTip"]);
            Assert.Equal(wb.Names.Item(1).Name, link.Name);
            Assert.Equal("$B$1", link.Address);
        }

        [Fact]
        public void CellIsPushedIntoATableCellAtTheCursor()
        {
            Open("PowerPoint");
            // The cell text has two spaces between "Sales:" and "EUR".
            var cell = pp.Presentations.Open(TestHost.File("Table.pptx", @"{""type"":""presentation"",""slides"":[{""shapes"":[{""name"":""Table"",""kind"":""table"",""table"":[[""Sales:  EUR""]]}]}]}"))
                .Slides[1].Shapes[1].Table.Cell(1, 1).Shape.TextFrame;
            // Characters(8, 0) puts the cursor before the 8th character, between the two spaces,
            // so inserting 10 gives "Sales: 10 EUR".
            pp.StandInSelect(cell.TextRange.Characters(8, 0));

            Push("Push to PowerPoint", Sheet.Range["B1"], DialogResult.Yes);

            Assert.Equal("Sales: 10 EUR", cell.TextRange.Text);
        }

        [Fact]
        public void CellIsPushedToWordAsDocVariableWithFields()
        {
            Open("Word");
            // The insertion point is at position 5, right after "Intro", so both fields must start
            // at or after 5.
            wd.StandInSelect(5, 5);

            Push("Push to Word", Sheet.Range["B1"], DialogResult.Yes);

            var root = Saved();
            string name = wb.Names.Item(1).Name;
            // A document variable named after the range name holds the value 10.
            Assert.Equal("10", (string)root["variables"][name]);
            var fields = root["fields"].Cast<JObject>().ToList();
            Assert.Equal(2, fields.Count);
            Assert.All(fields, f => Assert.True((int)f["start"] >= 5));
            // One field shows the variable through DOCVARIABLE with result 10; the other field's
            // code holds the link string.
            Assert.Contains(fields, f => ((string)f["code"]).Trim().StartsWith("DOCVARIABLE " + name) && (string)f["result"] == "10");
            var link = new ExcelLink(fields.Select(f => (string)f["code"]).Single(c => c.Contains("#.#")));
            Assert.Equal(new[] { name, "$B$1" }, new[] { link.Name, link.Address });
            Assert.StartsWith("Intro", (string)root["text"]);
        }

        [Fact]
        public void RangeNameIsMadeOnceAndFoundAgain()
        {
            Open(null);
            // Naming the same range twice must reuse the first name, while B1 gets its own; the
            // workbook ends with two names.
            var first = ExportIDController.NameExportRange(Sheet.Range["A1:B2"], Sheet, wb, LinkType.Range);
            var again = ExportIDController.NameExportRange(Sheet.Range["A1:B2"], Sheet, wb, LinkType.Range);
            var other = ExportIDController.NameExportRange(Sheet.Range["B1"], Sheet, wb, LinkType.Range);

            Assert.False(first.IsEmpty);
            Assert.Equal(first.Name, again.Name);
            Assert.NotEqual(first.Name, other.Name);
            Assert.Equal("$B$1", other.Address);
            Assert.Equal(2, wb.Names.Count);
        }

        [Fact]
        public void RangeNameOfASheetWithASpaceIsFoundAgain()
        {
            Open(null);
            Sheet.Name = "My Data";
            // This name is added with visible false; the RefersTo of a sheet name with a space is
            // quoted, and the existing name must still be reused.
            wb.Names.Add("___VVRNG_EARLIER1", Sheet.Range["A1:B2"], false); // made by an earlier export; Excel quotes the sheet name
            Assert.Equal("___VVRNG_EARLIER1", ExportIDController.NameExportRange(Sheet.Range["A1:B2"], Sheet, wb, LinkType.Range).Name);
            Assert.Equal(1, wb.Names.Count);
        }

        /// <summary>
        /// Link strings are fields separated by "#.#"; the last field is the type (1 range, 2
        /// chart). A string with only three fields counts as a link but is not valid, and plain
        /// text is no link.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Books\Q1.xlsx#.#Q1.xlsx#.#Data#.#___VVRNG_AB1#.#$A$1:$B$2#.#15:00 10.12.2026#.#ann#.#1", true, "$A$1:$B$2", 1)]
        [InlineData(@"C:\Books\Q1.xlsx#.#Q1.xlsx#.#Data#.#___VVCHRTAB2#.#Chart 1#.#15:00 10.12.2026#.#ann#.#2", true, "Chart 1", 2)]
        [InlineData(@"C:\Books\Q1.xlsx#.#Q1.xlsx#.#Data", true, "No Address", 0)]
        [InlineData("plain screen tip", false, "No Address", 0)]
        public void LinkStringIsReadBack(string text, bool isLink, string address, int type)
        {
            var link = new ExcelLink(text);

            Assert.Equal(isLink, link.IsLink);
            Assert.Equal(address, link.Address);
            Assert.Equal(type, (int)link.Type);
            Assert.Equal(type != 0, link.IsValid);
            // A valid link turns back into exactly the text it was parsed from.
            if (link.IsValid) Assert.Equal(text, link.ToString());
        }

        [Theory]
        [InlineData("PowerPoint", "none", KnownError.NoWorkbookOpen)]
        [InlineData("Word", "unsaved", KnownError.FileNotSaved)]
        [InlineData("PowerPoint", "nothing", KnownError.NoExportSelection)]
        [InlineData(null, "range", KnownError.PPClosed)]
        [InlineData(null, "range", KnownError.WordClosed)]
        public void PushIsRefused(string running, string selection, KnownError error)
        {
            // Only the "unsaved" row opens an unsaved workbook; the rows with no running target
            // start neither application.
            Open(running, selection != "unsaved");
            // Starting and quitting each application makes sure neither PowerPoint nor Word is
            // running when the push happens.
            if (running == null) { new PP.Application().Quit(); new WD.Application().Quit(); }
            // The "none" row closes the workbook, so no workbook is open at the push.
            if (selection == "none") wb.Close();
            // The Word button is used for the WordClosed case and when Word is running; every
            // other row uses the PowerPoint button.
            string caption = error == KnownError.WordClosed || running == "Word" ? "Push Selection to Word" : "Push Selection to PowerPoint";

            // The "nothing" row selects null, so there is no export selection.
            var shown = Push(caption, selection == "range" || selection == "unsaved" ? Sheet.Range["A1:B2"] : null);

            Assert.Equal(Notifications.GetKnownErrorMessage(error), Assert.Single(shown).TrimEnd());
            // When a workbook is still open, a refused push must not leave a name behind.
            if (xl.Workbooks.Count > 0) Assert.Equal(0, wb.Names.Count);
        }
    }
}
