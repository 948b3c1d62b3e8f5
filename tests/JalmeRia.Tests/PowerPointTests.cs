/*
 * These tests drive the add-in inside PowerPoint against a workbook open in Excel. The constructor
 * writes a workbook with two hidden names and a two-slide deck. On slide 1, a picture carries a
 * link tag to one name, and a text box has a run whose hyperlink screen tip is a link to the other
 * name. Each test edits workbook cells, selects something in PowerPoint, clicks a ribbon button
 * found by caption, and then checks the shapes, the saved JSON and the messages or update report
 * collected by Run. Dispose shuts down the add-in and both applications after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxreLio;
using IxreLio.Common.Links.Updating;
using IxreLio.PowerPoint.Links.Update;
using Newtonsoft.Json.Linq;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;
using PP = Microsoft.Office.Interop.PowerPoint;

namespace JalmeRia.Tests
{
    /// <summary>PowerPoint jobs on a presentation holding a picture and a text linked to an open workbook.</summary>
    public class PowerPointTests : IDisposable
    {
        /// <summary>
        /// The two hidden workbook names the links point to: Range refers to Data!A1:B2 (the
        /// picture) and Cell to Data!B1 (the linked text run), as set in the constructor's workbook
        /// JSON.
        /// </summary>
        private const string Range = "___VVRNG_AA11", Cell = "___VVRNG_BB21";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own Excel and
        /// PowerPoint applications, and Dispose quits them.
        /// </summary>
        private readonly XL.Application xl = new XL.Application();
        private readonly PP.Application pp = new PP.Application();
        private readonly XL.Workbook wb;
        private readonly PP.Presentation pres;
        private readonly ThisAddIn addin;

        public PowerPointTests()
        {
            // Sheet Data holds Sales 12 and Cost 4 in A1:B2, and sheet Other starts empty; both
            // names are added with visible false.
            string book = TestHost.File("Book.xlsx", @"{""type"":""workbook"",""names"":[{""name"":""" + Range + @""",""refersTo"":""=Data!$A$1:$B$2"",""visible"":false},
                {""name"":""" + Cell + @""",""refersTo"":""=Data!$B$1"",""visible"":false}],
                ""sheets"":[{""name"":""Data"",""cells"":{""A1"":""Sales"",""B1"":12,""A2"":""Cost"",""B2"":4}},{""name"":""Other""}]}");
            wb = xl.Workbooks.Open(book);
            // The picture on slide 1 still shows the old cells (Sales 10), and the text box shows
            // "Sales: 10", so any refresh after SetCell changes them visibly; slide S2 has no
            // linked shape.
            string deck = @"{""type"":""presentation"",""slides"":[
                {""name"":""S1"",""layout"":""Title and Content"",""shapes"":[{""id"":2,""name"":""Title 1"",""placeholder"":""title"",""text"":""Results""},
                  {""id"":3,""name"":""Picture 3"",""kind"":""picture"",""tags"":{""$$JALMERIALINK$$"":" + Link(Range, "$A$1:$B$2") + @"},
                    ""picture"":{""source"":""old"",""cells"":[[""Sales"",""10""],[""Cost"",""4""]]}},
                  {""id"":4,""name"":""TextBox 4"",""text"":[{""text"":""Sales: ""},{""text"":""10"",""hyperlink"":{""subAddress"":""-1,-1,FIRST"",""screenTip"":" + Link(Cell, "$B$1") + @"}}]}]},
                {""name"":""S2"",""layout"":""Title and Content"",""shapes"":[{""id"":2,""name"":""Title 1"",""placeholder"":""title"",""text"":""Outlook""},{""id"":3,""name"":""Body"",""text"":""plain""}]}]}";
            pres = pp.Presentations.Open(TestHost.File("Deck.pptx", deck));
            // The add-in is started only after the workbook and the deck are open.
            addin = TestHost.Start(pp, ADXOfficeHostApp.ohaPowerPoint);
        }

        /// <summary>A link to a range of the workbook, as the add-in stores it (JSON text).</summary>
        private string Link(string name, string address) =>
            new JValue($"{wb.FullName}#.#{wb.Name}#.#Data#.#{name}#.#{address}#.#10:00 01.01.2026#.#me#.#1").ToString(Newtonsoft.Json.Formatting.None);

        /// <summary>
        /// The add-in is shut down first, while PowerPoint still runs, and then both applications
        /// quit.
        /// </summary>
        public void Dispose()
        {
            addin.StandInShutdown();
            pp.Quit();
            xl.Quit();
        }

        /// <summary>
        /// Office collections are 1-based: Shape(1, 2) is the linked picture, Shape(1, 3) the text
        /// box with the linked run, Shape(2, 2) the plain Body and Shape(2, 1) slide 2's title.
        /// </summary>
        private PP.Shape Shape(int slide, int shape) => pres.Slides[slide].Shapes[shape];

        /// <summary>Runs a job, answering its message boxes and closing the update report; returns the messages and the report.</summary>
        private static List<string> Run(Action job, DialogResult answer = DialogResult.OK)
        {
            // The job's message texts are inserted at index 0 once the job returns, so the list
            // holds messages first, then the status text, result rows and messages read from each
            // update form.
            var report = new List<string>();
            // A Windows Forms timer ticks on the UI thread's message loop, so it fires while the
            // job shows a modal form and can read and close that form.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the matching forms first, because closing one changes
                // Application.OpenForms during the loop.
                foreach (var form in Application.OpenForms.OfType<UpdateStatusForm>().Where(f => f.Modal).ToList())
                {
                    // Reads a private instance field by name through reflection; if the field is
                    // renamed, GetField returns null and the GetValue call throws.
                    T Field<T>(string n) => (T)typeof(UpdateStatusForm).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    report.Add(Field<Label>("StatusText").Text);
                    // Each result row becomes "Name Success/Total"; for example, a slide refresh
                    // of both links gives the line "Total 2/2" that tests assert on.
                    report.AddRange(Field<BrightIdeasSoftware.ObjectListView>("Numbers").Objects.Cast<UpdateResult>().Select(r => $"{r.Name} {r.Success}/{r.Total}"));
                    report.AddRange(Field<ListBox>("Messages").Items.Cast<string>());
                    form.Close();
                }
            };
            timer.Start();
            // Message texts are trimmed before they are compared with exact strings in the tests.
            try { report.InsertRange(0, Dialogs.Answer(job, answer).Select(t => t.Trim())); }
            finally { timer.Stop(); timer.Dispose(); }
            return report;
        }

        /// <summary>
        /// Saves first, then parses the file as JSON, the same form TestHost.File wrote it in;
        /// indexes like ["slides"][0]["shapes"][1] are 0-based, unlike Shape().
        /// </summary>
        private JObject Saved() { pres.Save(); return JObject.Parse(File.ReadAllText(pres.FullName)); }

        /// <summary>The pane control of type T if its pane is shown in the active window.</summary>
        private T Pane<T>() where T : Control => addin.TaskPanes.Cast<ADXTaskPane>().Where(p => p.ControlProgID == typeof(T).FullName)
            .Select(p => p[pp.ActiveWindow]).Where(i => i != null && i.Visible).Select(i => i.Control).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Depth-first walk that yields a control before all of its descendants.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        private static IEnumerable<string> Texts(Control c) => All(c).Select(x => x.Text).Where(t => !string.IsNullOrEmpty(t));

        /// <summary>Selects as a user does, after the add-in's 250 ms selection-event pause.</summary>
        private void Select(object target) { System.Threading.Thread.Sleep(300); pp.StandInSelect(target); }

        /// <summary>
        /// Writes to the Data sheet; SetCell("B1", 42) changes the cell named by Cell and the
        /// top-right cell of the Range picture.
        /// </summary>
        private void SetCell(string address, object value) => ((XL.Worksheet)wb.Worksheets["Data"]).Range[address].Value2 = value;

        [Fact]
        public void RefreshSlideRecopiesPictureAndText()
        {
            // B1 goes from 12 to 42, so both the picture's second cell and the linked text run
            // must show 42 after the refresh.
            SetCell("B1", 42);
            Select(pres.Slides[1]);
            var report = Run(() => TestHost.Button(addin, "Refresh Page").StandInClick());
            Assert.Equal("Sales: 42", Shape(1, 3).TextFrame.TextRange.Text);
            Assert.Equal("42", (string)Saved()["slides"][0]["shapes"][1]["picture"]["cells"][0][1]);
            // Both links on slide 1 are refreshed, so the report's total row reads 2 of 2.
            Assert.Contains("Total 2/2", report);
            // The button is found by its caption "Update Slide", but with a slide selected the
            // label it reports must be "Refresh Slide".
            Assert.Equal("Refresh Slide", TestHost.Button(addin, "Update Slide").StandInGetProperty(ADXRibbonControlPropertyType.ctpLabel));
        }
    
        /// <summary>
        /// Case 0 puts the placeholder picture at the slide's origin; case 40 makes the first paste
        /// fail once, so the refresh has to paste again.
        /// </summary>
        [Theory]
        [InlineData(0f, 0)]  // a placeholder at the slide's top left corner
        [InlineData(40f, 1)] // the first paste fails (clipboard busy), the next one goes through
        public void RefreshOfAPlaceholderPictureReplacesIt(float at, int busyPastes)
        {
            // A separate deck whose linked picture is itself a body placeholder; the title is
            // moved to 100,300 so it does not sit at the picture's position.
            var other = pp.Presentations.Open(TestHost.File("Placeholder.pptx", @"{""type"":""presentation"",""slides"":[{""layout"":""Title Only"",""shapes"":[
                {""id"":2,""name"":""Title 1"",""placeholder"":""title"",""left"":100,""top"":300,""text"":""Results""},
                {""id"":3,""name"":""Picture 3"",""kind"":""picture"",""placeholder"":""body"",""left"":" + at + @",""top"":" + at + @",""width"":400,""height"":200,
                  ""tags"":{""$$JALMERIALINK$$"":" + Link(Range, "$A$1:$B$2") + @"},""picture"":{""source"":""old"",""cells"":[[""Sales"",""10""],[""Cost"",""4""]]}}]}]}"));
            SetCell("B1", 42);
            Select(other.Slides[1].Shapes[2]);
            // BusyPastes is reset in finally so later tests see a working clipboard even if this
            // refresh throws.
            OfficeStandIn.Clipboard.BusyPastes = busyPastes;
            try { Run(() => TestHost.Button(addin, "Refresh Selection").StandInClick()); }
            finally { OfficeStandIn.Clipboard.BusyPastes = 0; }
            other.Save();
            // Assert.Single checks that the refresh replaced the picture instead of leaving the
            // old one next to the new one.
            var pictures = JObject.Parse(File.ReadAllText(other.FullName))["slides"][0]["shapes"].Where(x => (string)x["kind"] == "picture").ToList();
            Assert.Equal("42", (string)Assert.Single(pictures)["picture"]["cells"][0][1]);
        }

        [Fact]
        public void CopiedLayoutLeavesATopMostShapeWhereItIs()
        {
            var top = Shape(1, 3);
            // The picture's dimensions are read and applied back to the same shape; as the
            // top-most of the three shapes on slide 1, it must keep ZOrderPosition 3.
            new IxreLio.Common.Links.Format.Dimensions(top).ApplyDimensions(top);
            Assert.Equal(3, top.ZOrderPosition);
        }

        [Fact]
        public void RefreshSlideWithAPlainCopyOfTheLinkedTextOverIt()
        {
            // Builds a text box at 40,40 showing "Sales: 10", with the extra JSON appended to the
            // "10" run; with "" the run has no hyperlink.
            string box(string text) => @"{""name"":""Box"",""left"":40,""top"":40,""text"":[{""text"":""Sales: ""},{""text"":""10""" + text + "}]}";
            // The hyperlinked box is listed first and its plain copy second, at the same position.
            var slide = pp.Presentations.Open(TestHost.File("Copy.pptx", @"{""type"":""presentation"",""slides"":[{""shapes"":["
                + box(@",""hyperlink"":{""subAddress"":""-1,-1,FIRST"",""screenTip"":" + Link(Cell, "$B$1") + "}") + "," + box("") + "]}]}")).Slides[1];
            SetCell("B1", 42);
            Select(slide);
            Assert.Contains("ALL DONE", Run(() => TestHost.Button(addin, "Refresh Page").StandInClick()));
            // Only the box whose run carries the link is updated; the plain copy keeps the old 10.
            Assert.Equal(("Sales: 42", "Sales: 10"), (slide.Shapes[1].TextFrame.TextRange.Text, slide.Shapes[2].TextFrame.TextRange.Text));
        }

        [Fact]
        public void RefreshAllAsksThenRecopiesEverySlide()
        {
            SetCell("B1", 7);
            // Slide 2 has no links, yet Refresh All, answered Yes, still refreshes both links on
            // slide 1.
            Select(pres.Slides[2]);
            var report = Run(() => TestHost.Button(addin, "Refresh All").StandInClick(), DialogResult.Yes);
            Assert.Equal("Sales: 7", Shape(1, 3).TextFrame.TextRange.Text);
            Assert.Contains("Total 2/2", report);
        }

        [Fact]
        public void RefreshSelectionUpdatesOnlyThePicture()
        {
            SetCell("B1", 42);
            // Selecting only the picture must refresh just that link, so the text run keeps 10 and
            // the report counts one image.
            Select(Shape(1, 2));
            var report = Run(() => TestHost.Button(addin, "Refresh Selection").StandInClick());
            Assert.Equal("42", (string)Saved()["slides"][0]["shapes"][1]["picture"]["cells"][0][1]);
            Assert.Equal("Sales: 10", Shape(1, 3).TextFrame.TextRange.Text);
            Assert.Contains("Images 1/1", report);
        }

        [Fact]
        public void RefreshRefusals()
        {
            Select(pres.Slides[2]);
            // UpdateAll is called directly instead of through a button; with link-free slide 2
            // selected, the only message must be "No links found.".
            Assert.Equal(new[] { "No links found." }, Run(() => PPUpdateController.UpdateAll(true)));
            Select(pres.Slides[1]);
            // With the source workbook closed, the refresh on slide 1 must report a message
            // mentioning "open".
            wb.Close();
            Assert.Contains(Run(() => PPUpdateController.UpdateAll(true)), m => m.Contains("open"));
        }

        [Fact]
        public void GoToSourceActivatesTheRangeInExcel()
        {
            // Excel's selection is first moved to Other!C3, so the asserts show that Go to Source
            // switched both the sheet and the selection.
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Other"]).Range["C3"]);
            Select(Shape(1, 2));
            Assert.Empty(Run(() => TestHost.Button(addin, "Go to Source").StandInClick()));
            Assert.Equal("Data", ((XL.Worksheet)xl.ActiveSheet).Name);
            Assert.Equal("$A$1:$B$2", ((XL.Range)xl.Selection).Address[true, true]);
            // Body on slide 2 has no link, so Go to Source shows exactly one message.
            Select(Shape(2, 2));
            Assert.Single(Run(() => TestHost.Button(addin, "Go to Source").StandInClick()));
        }

        [Fact]
        public void FinalizeAndReleaseRoundTrip()
        {
            // Finalize removes the run's hyperlink and keeps the link in a shape tag named with
            // the VVHYPERLINK_TAG_ prefix, and it sets the file property to true.
            Run(() => TestHost.Button(addin, "Finalize").StandInClick());
            var box = Saved()["slides"][0]["shapes"][2];
            Assert.True((bool)Saved()["properties"]["%%VV_FILE_FINAL%%"]);
            Assert.Null(box["text"][0]["hyperlink"]);
            Assert.Contains(((JObject)box["tags"]).Properties(), t => t.Name.StartsWith("VVHYPERLINK_TAG_") && ((string)t.Value).Contains(Cell));
            // A refresh of the finalized file is refused with a message containing "as standard".
            Assert.Contains(Run(() => PPUpdateController.UpdateAll(true)), m => m.Contains("as standard"));
            // A second Finalize puts the hyperlink back on run 1 and removes every tag from the
            // box.
            Run(() => TestHost.Button(addin, "Finalize").StandInClick());
            box = Saved()["slides"][0]["shapes"][2];
            Assert.Contains(Cell, (string)box["text"][1]["hyperlink"]["screenTip"]);
            Assert.Empty((JObject)box["tags"]);
        }

        [Fact]
        public void AddTocListsChosenSlides()
        {
            Select(pres.Slides[1]);
            // Adding a table of contents opens its property pane in the active window; Save runs
            // through Run to collect the message it shows.
            Run(() => TestHost.Button(addin, "Add ToC ").StandInClick());
            var pane = Pane<IxreLio.PowerPoint.TOC.TocPropertyPane>();
            Assert.NotNull(pane);
            var messages = Run(pane.Save);
            Assert.Contains("Table of Contents have been updated.", messages);
            // The ToC slide is inserted as slide 1, so the former "Results" slide becomes slide 2;
            // this is why the entry reads "Results" followed by a tab and 2.
            var toc = pres.Slides[1];
            // The range tag lists slides separated by ';'; two entries are expected here.
            Assert.Equal(2, toc.Tags["VV_TOC_SLIDERANGE"].Split(';').Length);
            // TextFrame?. keeps shapes without a text frame from throwing; their text becomes null
            // in the join.
            Assert.Contains("Results\t2", string.Join("|", toc.Shapes.Cast<PP.Shape>().Select(x => x.TextFrame?.TextRange.Text)));

            // Renaming the title of slide 2 (the former "Results" slide) and running Update ToC
            // must rewrite the entry as "Outlook" followed by a tab and 2.
            pres.Slides[2].Shapes.Title.TextFrame.TextRange.Text = "Outlook";
            Select(toc);
            Run(() => TestHost.Button(addin, "Update ToC").StandInClick());
            Assert.Contains("Outlook\t2", string.Join("|", toc.Shapes.Cast<PP.Shape>().Select(x => x.TextFrame?.TextRange.Text)));
        }
    
        [Fact]
        public void EditTocRangeElsewhereIsRefused() =>
            Assert.Single(Run(() => TestHost.Button(addin, "Edit ToC Range").StandInClick()));

        [Theory]
        [InlineData(false, false, "Sales: 10", 3)]
        [InlineData(true, false, "Sales: 10", 2)]
        [InlineData(false, true, "Sales: 10", 3)]
        public void SetAsSlideTitle(bool slideWithoutTitleText, bool cursorOnly, string title, int shapes)
        {
            // Row two empties the title first; in that case the text box's text moves into the
            // title without a question, and the box is removed, leaving two shapes.
            if (slideWithoutTitleText) Shape(1, 1).TextFrame.TextRange.Text = "";
            // Characters(3, 0) is a zero-length cursor inside the box, and the whole text still
            // becomes the title.
            Select(cursorOnly ? Shape(1, 3).TextFrame.TextRange.Characters(3, 0) : Shape(1, 3).TextFrame.TextRange);
            // When the title already has text, one question is asked and answered Yes; the title
            // is replaced, and the box stays, so three shapes remain.
            var messages = Run(() => TestHost.Button(addin, "Set as Slide Title").StandInClick(), DialogResult.Yes);
            Assert.Equal(title, Shape(1, 1).TextFrame.TextRange.Text);
            Assert.Equal(shapes, pres.Slides[1].Shapes.Count);
            Assert.Equal(slideWithoutTitleText ? 0 : 1, messages.Count);
        }

        [Fact]
        public void SourceInfoShowsTheLink()
        {
            // The Source Info pane must show the workbook name, the linked address and the time
            // field of the link string among its control texts.
            Select(Shape(1, 2));
            Run(() => TestHost.Button(addin, "Source Info").StandInClick());
            var texts = Texts(Pane<IxreLio.Common.ExcelLinks.Information.LinkInfoPane>()).ToList();
            Assert.Contains(wb.Name, texts);
            Assert.Contains("$A$1:$B$2", texts);
            Assert.Contains("10:00 01.01.2026", texts);
        }

        [Fact]
        public void SourceInfoLoadingBarStopsWhenItsPaneIsRemoved()
        {
            // The loading state is started through Run, and the pane's single progress bar is
            // found under it.
            Run(IxreLio.Common.ExcelLinks.Information.LinkInfoController.SetPaneLoading);
            var bar = All(Pane<IxreLio.Common.ExcelLinks.Information.LinkInfoPane>()).OfType<JalmeRiaProgressBar>().Single();
            // After the panes are removed, two readings of the bar taken 300 ms apart must be
            // equal, meaning the bar has stopped moving.
            addin.UninstallControls(); // Office removes the panes, disposing their controls
            System.Threading.Thread.Sleep(100);
            double value = bar.DoubleValue;
            System.Threading.Thread.Sleep(300);
            Assert.Equal(value, bar.DoubleValue);
        }

        [Fact]
        public void LoadingBarStoppedOnItsWayBackPaintsProgress()
        {
            using (var bar = new JalmeRiaProgressBar { Width = 200, Height = 10 })
            using (var picture = new System.Drawing.Bitmap(200, 10))
            {
                // The bar scrolls endlessly until it starts moving back, or until 10 seconds pass,
                // and is then stopped at that point.
                bar.ToggleInfiniteScroll(true);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (!bar.InfiniteScrollIsReversed && watch.ElapsedMilliseconds < 10000) System.Threading.Thread.Sleep(10);
                bar.ToggleInfiniteScroll(false);
                // After IncrementTo(50) the bar is half filled; pixel x=20 of its 200 pixels lies
                // inside the fill and must have the progress colour.
                bar.IncrementTo(50);
                bar.DrawToBitmap(picture, bar.ClientRectangle);
                Assert.Equal(System.Drawing.Color.FromArgb(8, 120, 215).ToArgb(), picture.GetPixel(20, 5).ToArgb());
            }
        }

        [Fact]
        public void LinksOnSlideListsLinksAndOpeningClosesPanes()
        {
            Select(pres.Slides[1]);
            Run(() => TestHost.Button(addin, "Links on Page").StandInClick());
            // Only the pane's direct children and their children are searched for the list, and
            // exactly one ObjectListView must be there.
            var list = Pane<IxreLio.Common.ExcelLinks.Lists.LinksOnItemPane>().Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>()))
                .OfType<BrightIdeasSoftware.ObjectListView>().Single();
            // Slide 1 has two links, the picture and the text run, and both must read "Linked".
            Assert.Equal(2, list.Objects.Cast<Updateable>().Count(u => u.LinkStatusString == "Linked"));
            // Opening another deck changes the active window; Pane only looks at the active
            // window, so it must find no visible pane.
            pp.Presentations.Open(TestHost.File("Other.pptx", @"{""type"":""presentation"",""slides"":[{""name"":""X""}]}"));
            Assert.Null(Pane<IxreLio.Common.ExcelLinks.Lists.LinksOnItemPane>());
        }
    
        [Fact]
        public void RelocateLinkAndUndo()
        {
            // Relocating the picture to Data!A2:B2 must rewrite the tag address and recopy the
            // picture, whose first cell becomes "Cost".
            var relocate = SourceInfoTab(Shape(1, 2), "RelocateLink");
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Data"]).Range["A2:B2"]);
            var messages = Press(relocate, "Fetch Selection").Concat(Press(relocate, "Reconnect")).ToList();
            Assert.Empty(messages);
            Assert.Contains("$A$2:$B$2", Shape(1, 2).Tags["$$JALMERIALINK$$"]);
            Assert.Equal("Cost", (string)Saved()["slides"][0]["shapes"][1]["picture"]["cells"][0][0]);
            // Undo must put the original A1:B2 address back into the tag.
            Press(relocate, "Undo");
            Assert.Contains("$A$1:$B$2", Shape(1, 2).Tags["$$JALMERIALINK$$"]);
        }

        [Fact]
        public void RelocateThatFailsLeavesNothingToUndo()
        {
            var relocate = SourceInfoTab(Shape(1, 2), "RelocateLink");
            // The fetched range is on sheet Other, which is then renamed, so Reconnect fails with
            // a single message.
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Other"]).Range["A1"]);
            Press(relocate, "Fetch Selection");
            ((XL.Worksheet)wb.Worksheets["Other"]).Name = "Renamed";
            Assert.StartsWith("Item could not be relinked", Assert.Single(Press(relocate, "Reconnect")));
            // After the failed reconnect the Undo button stays disabled, and the tag keeps the old
            // address.
            Assert.False(All(relocate).OfType<Button>().First(x => x.Text == "Undo").Enabled);
            Assert.Contains("$A$1:$B$2", Shape(1, 2).Tags["$$JALMERIALINK$$"]);
        }

        [Fact]
        public void SelectionChangeRecomputesButtons()
        {
            // Reads a ribbon property as the add-in reports it for the current selection.
            object Get(string caption, ADXRibbonControlPropertyType p) => TestHost.Button(addin, caption).StandInGetProperty(p);
            Select(Shape(1, 2));
            Assert.Equal(true, Get("Go to Source", ADXRibbonControlPropertyType.ctpEnabled));
            Assert.Equal(true, Get("Refresh Selection", ADXRibbonControlPropertyType.ctpEnabled));
            Assert.Equal("Select title", Get("Set as Slide Title", ADXRibbonControlPropertyType.ctpLabel));
            // The plain Body on slide 2 disables the link buttons, and the title button offers
            // "Replace Title"; on slide 2's own title it is disabled.
            Select(Shape(2, 2));
            Assert.Equal(false, Get("Go to Source", ADXRibbonControlPropertyType.ctpEnabled));
            Assert.Equal(false, Get("Refresh Selection", ADXRibbonControlPropertyType.ctpEnabled));
            Assert.Equal("Replace Title", Get("Set as Slide Title", ADXRibbonControlPropertyType.ctpLabel));
            Select(Shape(2, 1));
            Assert.Equal(false, Get("Set as Slide Title", ADXRibbonControlPropertyType.ctpEnabled));
        }

        [Fact]
        public void SlideChangeRefreshesLinksOnSlide()
        {
            Select(pres.Slides[1]);
            Run(() => TestHost.Button(addin, "Links on Page").StandInClick());
            var pane = Pane<IxreLio.Common.ExcelLinks.Lists.LinksOnItemPane>();
            // The open Links on Page pane lists slide 1's two links.
            Assert.Equal(2, All(pane).OfType<BrightIdeasSoftware.ObjectListView>().Single().Objects.Cast<object>().Count());
            // Selecting slide 2 updates that same pane, which then shows its "No linked elements
            // found" text.
            Select(pres.Slides[2]);
            Assert.Contains(Texts(pane), t => t.StartsWith("No linked elements found"));
        }

        [Fact]
        public void ReconnectFileToAnotherWorkbookAndUndo()
        {
            // A second workbook whose Data!A1 is "Revenue", the value the recopied picture must
            // show after the reconnect.
            var book2 = xl.Workbooks.Open(TestHost.File("Book2.xlsx", @"{""type"":""workbook"",""sheets"":[{""name"":""Data"",""cells"":{""A1"":""Revenue"",""B1"":99}}]}"));
            var tab = SourceInfoTab(Shape(1, 2), "ReconnectFile");
            var combos = All(tab).OfType<ComboBox>().ToList();
            // Choosing Book2 in the first combo box must fill the second with the matching sheet
            // name "Data".
            combos[0].SelectedIndex = combos[0].Items.Cast<object>().ToList().FindIndex(i => i.ToString() == book2.Name);
            Assert.Equal("Data", combos[1].Text);
            Assert.Empty(Press(tab, "Reconnect"));
            Assert.Contains(book2.Name, Shape(1, 2).Tags["$$JALMERIALINK$$"]);
            Assert.Equal("Revenue", (string)Saved()["slides"][0]["shapes"][1]["picture"]["cells"][0][0]);
            // Undo must put the first workbook's name and sheet back into the tag.
            Press(tab, "Undo");
            Assert.Contains(wb.Name + "#.#Data", Shape(1, 2).Tags["$$JALMERIALINK$$"]);
        }

        /// <summary>Selects the item, opens Source Info on it and returns the pane's tab of that type.</summary>
        private Control SourceInfoTab(object item, string tab)
        {
            Select(item);
            Run(() => TestHost.Button(addin, "Source Info").StandInClick());
            // The tab is found by the runtime type name of a control under the pane.
            return All(Pane<IxreLio.Common.ExcelLinks.Information.LinkInfoPane>()).First(c => c.GetType().Name == tab);
        }

        /// <summary>Clicks a button of the Source Info pane's tab, answering its message boxes.</summary>
        private static List<string> Press(Control tab, string text)
        {
            var b = All(tab).OfType<Button>().First(x => x.Text == text);
            // Raises Click directly through the protected OnClick, without needing the button to
            // be shown; any questions are answered Yes.
            return Run(() => typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { EventArgs.Empty }), DialogResult.Yes);
        }

        [Fact]
        public void RefreshCurrentCellUpdatesTheWholeCellWithTheCursor()
        {
            // A table cell JSON with a plain run followed by a run whose hyperlink links to
            // Data!B1.
            string cell(string text, string linked) => @"[{""text"":""" + text + @"""},{""text"":""" + linked + @""",""hyperlink"":{""subAddress"":""-1,-1,FIRST"",""screenTip"":" + Link(Cell, "$B$1") + "}}]";
            // One row with two cells, "Sales: 10" and "11"; both runs link to B1.
            var table = pp.Presentations.Open(TestHost.File("Table.pptx", @"{""type"":""presentation"",""slides"":[{""shapes"":[{""id"":2,""name"":""Table 2"",""kind"":""table"",
                ""table"":[[" + cell("Sales: ", "10") + "," + cell("", "11") + "]]}]}]}")).Slides[1].Shapes[1].Table;
            SetCell("B1", 42);
            // Cell 2 is selected first, then cell 1, so the later selection is the one the refresh
            // must use.
            Select(table.Cell(1, 2).Shape.TextFrame.TextRange);
            Select(table.Cell(1, 1).Shape.TextFrame.TextRange.Characters(1, 5)); // the cursor on "Sales", not on the linked number

            var report = Run(() => TestHost.Button(addin, "Refresh Current Cell").StandInClick());

            // Only the cell holding the cursor is refreshed; cell 2 keeps 11 although its link
            // also points to B1.
            Assert.Equal(("Sales: 42", "11"), (table.Cell(1, 1).Shape.TextFrame.TextRange.Text, table.Cell(1, 2).Shape.TextFrame.TextRange.Text));
            Assert.Contains("Texts 1/1", report);
        }

        [Fact]
        public void SlideWithoutShapesLeavesRefreshWorking()
        {
            // Both shapes of slide 2 are deleted, so it has no shapes at all.
            Shape(2, 2).Delete();
            Shape(2, 1).Delete();
            SetCell("B1", 7);
            Select(pres.Slides[2]);
            // Refresh Page on the empty slide only reports that no links were found, and Refresh
            // All must still refresh both links on slide 1.
            Assert.Equal(new[] { "No links found." }, Run(() => TestHost.Button(addin, "Refresh Page").StandInClick()));
            Assert.Contains("Total 2/2", Run(() => TestHost.Button(addin, "Refresh All").StandInClick(), DialogResult.Yes));
            Assert.Equal("Sales: 7", Shape(1, 3).TextFrame.TextRange.Text);
        }

        [Fact]
        public void RefreshSelectionOfTheLinkedNumberInsideItsText()
        {
            SetCell("B1", 42);
            // "Sales: " is 7 characters, so Characters(8, 2) covers exactly the linked "10".
            Select(Shape(1, 3).TextFrame.TextRange.Characters(8, 2));
            var report = Run(() => TestHost.Button(addin, "Refresh Selection").StandInClick());
            Assert.Equal("Sales: 42", Shape(1, 3).TextFrame.TextRange.Text);
            Assert.Contains("Texts 1/1", report);
        }

        [Fact]
        public void RefreshSelectionWithTheCursorInALinkLeavesTheNextLink()
        {
            string run(string text, string link) => @"{""text"":""" + text + @""",""hyperlink"":{""subAddress"":""-1,-1,FIRST"",""screenTip"":" + link + "}}";
            // "Sales: " followed by the run "10" linked to B1 and the run "11" linked to B2, right
            // next to each other.
            var box = pp.Presentations.Open(TestHost.File("Two.pptx", @"{""type"":""presentation"",""slides"":[{""shapes"":[{""id"":2,""name"":""TextBox 2"",""text"":[{""text"":""Sales: ""},"
                + run("10", Link(Cell, "$B$1")) + "," + run("11", Link(Cell, "$B$2")) + "]}]}]}")).Slides[1].Shapes[1].TextFrame.TextRange;
            SetCell("B1", 42);
            // Characters(9, 0) is an insertion point before the 9th character, between the "1" and
            // the "0" of the first linked run.
            Select(box.Characters(9, 0)); // the cursor in "10", right before the next link
            var report = Run(() => TestHost.Button(addin, "Refresh Selection").StandInClick());
            // Only the first link is refreshed: 10 becomes 42, and the run linked to B2 keeps 11.
            Assert.Equal("Sales: 4211", box.Text);
            Assert.Contains("Texts 1/1", report);
        }

        [Fact]
        public void GoToSourceRightAfterRelocateGoesToTheNewSource()
        {
            var relocate = SourceInfoTab(Shape(1, 2), "RelocateLink");
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Data"]).Range["A2:B2"]);
            Press(relocate, "Fetch Selection");
            Press(relocate, "Reconnect");
            // This selects without the pause Select adds, so Go to Source runs right after the
            // relocation.
            pp.StandInSelect(Shape(1, 2));
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Other"]).Range["C3"]);
            Assert.Empty(Run(() => TestHost.Button(addin, "Go to Source").StandInClick()));
            Assert.Equal("$A$2:$B$2", ((XL.Range)xl.Selection).Address[true, true]);
        }

        [Fact]
        public void RelocatingATextLinkTakesASingleCell()
        {
            // Relocating the text link: Data!B2 is fetched first, and then a two-by-two range is
            // refused because a text link takes one cell.
            var relocate = SourceInfoTab(Shape(1, 3).TextFrame.TextRange, "RelocateLink");
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Data"]).Range["B2"]);
            Press(relocate, "Fetch Selection");
            xl.StandInSelect(((XL.Worksheet)wb.Worksheets["Data"]).Range["A1:B2"]);
            Assert.Equal(new[] { "Please only select a single cell to relocate your text export." }, Press(relocate, "Fetch Selection"));
            // Reconnect is then refused, and the saved screen tip still points to $B$1.
            Assert.StartsWith("The new value for your text export is empty", Assert.Single(Press(relocate, "Reconnect")));
            Assert.Contains("#.#$B$1#.#", (string)Saved()["slides"][0]["shapes"][2]["text"][1]["hyperlink"]["screenTip"]);
        }
    }
}
