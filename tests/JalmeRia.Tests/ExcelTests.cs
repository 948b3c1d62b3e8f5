using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using BrightIdeasSoftware;
using IxreLio;
using IxreLio.Excel.Export;
using IxreLio.Excel.FileCleaner;
using IxreLio.Excel.FileCleaner.Cleaners;
using IxreLio.Excel.LinkHighlighting;
using IxreLio.Excel.Tracing.FormulaAudit;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace JalmeRia.Tests
{
    /// <summary>The Excel jobs of the "JalmeRia Functions", "Shortcuts" and "Excel Extras" groups, run from their handlers.</summary>
    public class ExcelTests
    {
        /// <summary>
        /// Base workbook for most tests. Its values chain as follows: C1 = SUM(2,3)*Rate, where
        /// Rate is Sheet2!A1 = 10, giving 50. D1 = 50 + Sheet2!A2 (10*2 = 20) = 70. E1 =
        /// ROUND(50/3,1) = 16.7. Tests build variants with string Replace on exact fragments such
        /// as the A4 entry or the end of the names list. If a fragment here changes, those Replace
        /// calls change nothing and the variant silently equals this book.
        /// </summary>
        private const string Book = @"{""type"":""workbook"",""activeSheet"":""Sheet1"",""names"":[{""name"":""Rate"",""refersTo"":""=Sheet2!$A$1""},
   {""name"":""___VVRNG_abc"",""refersTo"":""=Sheet1!$A$1:$B$1""},{""name"":""Broken"",""refersTo"":""=#REF!""},
   {""name"":""Ext"",""refersTo"":""='C:\\Data\\[Other.xlsx]Sheet1'!$A$1""},{""name"":""Secret"",""refersTo"":""=Sheet1!$A$4"",""visible"":false}],
 ""sheets"":[{""name"":""Sheet1"",""tabColor"":255,""hiddenRows"":[3],
   ""cells"":{""A1"":2,""B1"":3,""C1"":""=SUM(A1:B1)*Rate"",""D1"":""=C1+Sheet2!A2"",""E1"":""=IF(D1>1,ROUND(C1/3,1),0)"",""G1"":""='C:\\Data\\[Other.xlsx]Sheet1'!$A$1"",""A3"":""hidden"",""A4"":""after""},
   ""shapes"":[{""name"":""Chart 1"",""type"":""chart"",""topLeftCell"":""B6"",""width"":200,""height"":100,""series"":[""=SERIES(Sheet1!$B$1,Sheet1!$A$1:$A$2,Sheet1!$B$1:$B$2,1)""]},
     {""name"":""Picture 2"",""type"":""picture"",""topLeftCell"":""H2""}]},
  {""name"":""Sheet2"",""cells"":{""A1"":10,""A2"":""=A1*2""}},{""name"":""Sheet3"",""cells"":{""A1"":""=Sheet1!D1""}},{""name"":""Hidden"",""visible"":false}]}";

        /// <summary>
        /// Each call makes a new Application, writes the JSON through TestHost.File as book.xlsx,
        /// and opens it. It then starts the add-in for Excel on that application and returns Sheet1
        /// of the opened book.
        /// </summary>
        private static (ThisAddIn addin, XL.Application app, XL.Workbook wb, XL.Worksheet ws) Open(string json = Book)
        {
            var app = new XL.Application();
            var wb = app.Workbooks.Open(TestHost.File("book.xlsx", json));
            return (TestHost.Start(app, ADXOfficeHostApp.ohaExcel), app, wb, (XL.Worksheet)wb.Worksheets["Sheet1"]);
        }

        /// <summary>The pane's control in the active window, its window made as when the host docks it.</summary>
        private static T Pane<T>(ADXTaskPane pane, XL.Application app) where T : Control
        {
            // The pane may have no instance for the active window, giving a null control.
            // CreateControl forces the window handle that a docked pane would already have, so
            // handle-dependent code in the pane behaves as in the host.
            var control = (T)pane[app.ActiveWindow]?.Control;
            if (control != null && !control.IsHandleCreated) control.CreateControl();
            return control;
        }

        /// <summary>
        /// If no non-public instance field has this name, GetField returns null and the call throws
        /// NullReferenceException rather than a clear assertion failure.
        /// </summary>
        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Each shown row becomes its subitem texts joined by "|", with empty cells kept. For
        /// example, the C1 row reads "C1||$C$1|Drill down|50".
        /// </summary>
        private static List<string> Rows(ObjectListView list) =>
            list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList();

        /// <summary>
        /// Raises OnMouseClick on the list itself, 2 px inside the cell's bounds, without moving
        /// the pointer or sending mouse down and up. Mouse below is the variant that goes through
        /// the item control.
        /// </summary>
        private static void Click(ObjectListView list, object model, int column)
        {
            var bounds = list.ModelToItem(model).SubItems[column].Bounds;
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, bounds.X + 2, bounds.Y + 2, 0) });
        }

        /// <summary>Presses and releases the mouse on a cell of the list the way mono's ListView takes it: through its item control,
        /// which reads the pointer's position.</summary>
        private static void Mouse(ObjectListView list, object model, int column)
        {
            var items = (Control)typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            var bounds = list.ModelToItem(model).SubItems[column].Bounds;
            // The pointer is moved onto the same point first, because the item control reads
            // Cursor.Position rather than the event's coordinates.
            Cursor.Position = list.PointToScreen(new System.Drawing.Point(bounds.X + 2, bounds.Y + 2));
            var e = new MouseEventArgs(MouseButtons.Left, 1, bounds.X + 2, bounds.Y + 2, 0);
            foreach (var on in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(items, new object[] { e });
            // Lets messages queued by the press and release run before the test asserts.
            Application.DoEvents();
        }

        /// <summary>
        /// Gives the active sheet and selection as, say, "Sheet1!$C$1", the form the navigation
        /// tests compare against.
        /// </summary>
        private static string Selected(XL.Application app) => ((XL.Worksheet)app.ActiveSheet).Name + "!" + ((XL.Range)app.Selection).get_Address();

        /// <summary>
        /// Finds the ribbon button by its caption and clicks it. It returns the texts of every
        /// message box shown meanwhile, each answered with OK.
        /// </summary>
        private static List<string> Press(ThisAddIn addin, string button) => Dialogs.Answer(() => TestHost.Button(addin, button).StandInClick());

        [Fact]
        public void FormulaAuditShowsTreeDrillsAndActivates()
        {
            var (addin, app, wb, ws) = Open();
            app.StandInSelect(ws.Range["D1"]);
            Assert.Empty(Press(addin, "Show Formula Audit"));

            var pane = Pane<FormulaAuditPane>(addin.FormulaAuditPane, app);
            var tree = Field<TreeListView>(pane, "FormulaTree");
            Assert.Equal("=C1+Sheet2!A2", Field<RichTextBox>(pane, "FormulaText").Text);
            // Rows are the root D1 (50 + 20 = 70), then its two precedents C1 (50) and Sheet2!A2
            // (20), each offering to drill down.
            Assert.Equal(new[] { "$D$1||$D$1||70", "C1||$C$1|Drill down|50", "Sheet2!A2||'Sheet2'!$A$2|Drill down|20" }, Rows(tree));

            var c1 = ((IEnumerable<FormulaTreeNode>)tree.Roots).Single().First(n => n.DisplayText == "C1");
            // Column 3 is the drill cell. Clicking it on C1 opens C1's parts in place: SUM(...)
            // with value 5 (2 + 3) and Rate with 10. C1's label then turns to Drill up.
            Click(tree, c1, 3);
            Assert.Equal(new[] { "$D$1||$D$1||70", "C1||$C$1|Drill up|50", "SUM(...)||||5", "Rate||'Sheet2'!$A$1||10", "Sheet2!A2||'Sheet2'!$A$2|Drill down|20" }, Rows(tree));
            // ContractAll leaves only the root row. ExpandAll then shows six rows, one more than
            // the drilled view above.
            Field<Button>(pane, "ContractAllBtn").PerformClick();
            Assert.Single(Rows(tree));
            Field<Button>(pane, "ExpandAllBtn").PerformClick();
            Assert.Equal(6, Rows(tree).Count);
            // After ExpandAll, clicking C1's drill cell closes it again and leaves the three rows
            // of the first view.
            Click(tree, c1, 3);
            Assert.Equal(3, Rows(tree).Count);

            // Setting the tree's selection selects that node's cell in the workbook.
            tree.SelectedObject = c1;
            Assert.Equal("Sheet1!$C$1", Selected(app));
        }

        [Fact]
        public void FormulaAuditRowClickSelectsCellAndDrillButtonKeepsIt()
        {
            var (addin, app, wb, ws) = Open();
            app.StandInSelect(ws.Range["D1"]);
            Press(addin, "Show Formula Audit");
            var pane = Pane<FormulaAuditPane>(addin.FormulaAuditPane, app);
            var tree = Field<TreeListView>(pane, "FormulaTree");
            var c1 = ((IEnumerable<FormulaTreeNode>)tree.Roots).Single().First(n => n.DisplayText == "C1");

            // Pressing the drill cell drills C1 but leaves D1 selected. Pressing it again
            // undrills, back to three rows.
            Mouse(tree, c1, 3);
            Assert.Equal(("Sheet1!$D$1", "C1||$C$1|Drill up|50", 5), (Selected(app), Rows(tree)[1], Rows(tree).Count));
            Mouse(tree, c1, 3);
            Assert.Equal(3, Rows(tree).Count);

            // Pressing column 1 selects C1 in the workbook. The pane then follows the new
            // selection: it shows C1's formula, and C1 becomes the root.
            Mouse(tree, c1, 1);
            Assert.Equal(("Sheet1!$C$1", "=SUM(A1:B1)*Rate", "$C$1||$C$1||50"), (Selected(app), Field<RichTextBox>(pane, "FormulaText").Text, Rows(tree)[0]));
        }

        [Theory]
        [InlineData("shape", "No cell selected")]
        [InlineData("A1:B1", "Please select only a single cell.")]
        [InlineData("hidden", "hidden")]
        public void FormulaAuditRefusesSelection(string selection, string message)
        {
            // The Replace adds F1 with a hidden formula and closes Sheet1's cells object. It then
            // sets the sheet protected and opens an empty "x" object that takes the brace which
            // followed A4, so the JSON stays valid.
            var (addin, app, wb, ws) = Open(Book.Replace(@"""A4"":""after""", @"""A4"":""after"",""F1"":{""formula"":""=A1"",""formulaHidden"":true}},""protected"":true,""x"":{"));
            // The "shape" case selects Picture 2 and "hidden" selects F1; any other value is the
            // range address itself. Each case must show exactly one box containing the message,
            // ignoring case.
            app.StandInSelect(selection == "shape" ? (object)ws.Shapes.Item("Picture 2") : ws.Range[selection == "hidden" ? "F1" : selection]);
            var texts = Press(addin, "Show Formula Audit");
            Assert.Contains(message, Assert.Single(texts), StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void FormulaTreeOfNestedFunctionsNamesArguments()
        {
            var (addin, app, wb, ws) = Open();
            var root = FormulaTraceController.ParseFormulaTree(ws.Range["E1"]);
            var iF = root.Single().Single();
            // IF shows 16.70: D1 is 70 > 1, so the true branch ROUND(50/3,1) = 16.7 is taken,
            // shown with two decimals.
            Assert.Equal(("IF(...)", "16.70"), (iF.DisplayText, iF.Value));
            Assert.Equal(new[] { "logical_test", "value_if_true", "value_if_false" }, iF.Select(n => n.Information));
            var round = iF[1];
            Assert.Equal(new[] { "number", "num_digits" }, round.Select(n => n.Information));
            // ROUND's first argument C1/3 has two children. C1 carries its address; the literal 3
            // has none, so its address is null.
            Assert.Equal(new[] { "$C$1", null }, round[0].Select(n => n.Address));

            var sum = FormulaTraceController.ParseFormulaTree(ws.Range["C1"]).Single().ToList();
            // A range argument shows "[Range]" instead of a value. Each argument carries its
            // parameter name from the function, here number1.
            Assert.Equal(("A1:B1", "$A$1:$B$1", "[Range]", "number1"), (sum[0][0].DisplayText, sum[0][0].Address, sum[0][0].Value, sum[0][0].Information));
            // The name Rate is a NamedRange node whose address is the cell it refers to,
            // Sheet2!A1, with value 10.
            Assert.Equal((FormulaTreeNodeType.NamedRange, "'Sheet2'!$A$1", "10"), (sum[1].Type, sum[1].Address, sum[1].Value));
        }

        [Fact]
        public void FormulaTreeKeepsRangeSheetsAndUnaryMinusBrackets()
        {
            // Adds F2 and F3 to Sheet1 and A3 = SUM(A1:A2) to Sheet2, with each entry placed
            // inside its sheet's cells object.
            var (addin, app, wb, ws) = Open(Book.Replace(@"""A4"":""after""", @"""A4"":""after"",""F2"":""=SUM(Sheet2!A1:A2)"",""F3"":""=-(A1+B1)*2""")
                .Replace(@"""A2"":""=A1*2""", @"""A2"":""=A1*2"",""A3"":""=SUM(A1:A2)"""));
            // A range on another sheet keeps its sheet in the address, quoted as 'Sheet2'.
            var other = FormulaTraceController.ParseFormulaTree(ws.Range["F2"]).Single().Single().Single();
            Assert.Equal(("Sheet2!A1:A2", "'Sheet2'!$A$1:$A$2", "[Range]"), (other.DisplayText, other.Address, other.Value));
            // drilled into from Sheet1, a range of Sheet2!A3 without a sheet is on Sheet2
            var drilled = FormulaTraceController.ParseFormulaTree(((XL.Worksheet)wb.Worksheets["Sheet2"]).Range["A3"], true).Single().Single().Single();
            Assert.Equal("'Sheet2'!$A$1:$A$2", drilled.Address);

            var minus = FormulaTraceController.ParseFormulaTree(ws.Range["F3"]);
            // F3 = -(2 + 3) * 2 = -10. GetRootFormula gives the formula with its leading "=" and
            // the brackets after the minus kept.
            Assert.Equal(("=-(A1+B1)*2", "-10"), (minus.GetRootFormula(), minus[0].Value));
            // The copy made with true must re-parent every child to the copy itself, not to the
            // node copied from.
            var copy = new FormulaTreeNode(minus[0], true);
            Assert.All(copy, child => Assert.Same(copy, child.Parent));
        }

        [Fact]
        public void PrecedentsDependentsIterateAndBackHome()
        {
            // Sheet1 is protected here; the check after the loop shows that navigation leaves it
            // protected.
            var (addin, app, wb, ws) = Open(Book.Replace(@"""tabColor"":255,", @"""tabColor"":255,""protected"":true,"));
            app.StandInSelect(ws.Range["D1"]);
            var visits = new List<string>();
            foreach (var b in new[] { "S", "Q", "Q", "H", "D", "Q" })
            {
                Assert.Empty(Press(addin, b));
                visits.Add(Selected(app) + " " + app.StatusBar);
            }
            // Traced from D1: S moves to C1, and Q walks on to Sheet2!A2, then back to D1. H
            // leaves D1 and the status bar reads False. D goes to E1, and Q then goes to
            // Sheet3!A1, where Sheet3!A1 = Sheet1!D1.
            Assert.Equal(new[] { "Sheet1!$C$1 Origin: $D$1", "Sheet2!$A$2 Origin: $D$1", "Sheet1!$D$1 Origin: $D$1", "Sheet1!$D$1 False", "Sheet1!$E$1 Origin: $D$1", "Sheet3!$A$1 Origin: $D$1" }, visits);
            Assert.True(ws.ProtectContents);

            // A1 holds a constant and nothing refers to A4, so each press gives one box and moves
            // nothing.
            app.StandInSelect(ws.Range["A1"]);
            Assert.StartsWith("No Precedents found.", Assert.Single(Press(addin, "S")));
            app.StandInSelect(ws.Range["A4"]);
            Assert.StartsWith("No Dependants found.", Assert.Single(Press(addin, "D")));
        }

        [Fact]
        public void DependentsOnOtherSheetsAtTheOriginsAddressAreFound()
        {
            // Sheet1!B2 has three dependents on its own sheet and two on Calc. Secure, a protected
            // sheet, has one at the same address B2.
            var (addin, app, wb, ws) = Open(@"{""type"":""workbook"",""sheets"":[{""name"":""Sheet1"",""cells"":{""B2"":5,""C2"":""=B2+1"",""B3"":""=B2"",""B4"":""=B2*3""}},
  {""name"":""Calc"",""cells"":{""B1"":""=Sheet1!B2+1"",""B2"":""=Sheet1!B2*2""}},{""name"":""Secure"",""protected"":true,""cells"":{""B2"":""=Sheet1!B2""}}]}");
            app.StandInSelect(ws.Range["B2"]);
            var visits = new List<string>();
            foreach (var b in new[] { "D", "Q", "Q", "Q", "Q", "Q", "Q" })
            {
                Assert.Empty(Press(addin, b));
                visits.Add(Selected(app));
            }
            // Dependents on Sheet1 come first, then Calc, then the protected Secure sheet. The
            // last Q returns to the origin B2.
            Assert.Equal(new[] { "Sheet1!$C$2", "Sheet1!$B$3", "Sheet1!$B$4", "Calc!$B$1", "Calc!$B$2", "Secure!$B$2", "Sheet1!$B$2" }, visits);
        }

        [Fact]
        public void SheetShortcutsJumpToFirstAndLastSheet()
        {
            var (addin, app, wb, ws) = Open();
            Press(addin, "Last Sheet");
            // The last sheet is the sheet named Hidden, though it is not visible.
            Assert.Equal("Hidden", ((XL.Worksheet)app.ActiveSheet).Name);
            Press(addin, "First Sheet");
            Assert.Equal("Sheet1", ((XL.Worksheet)app.ActiveSheet).Name);

            // the keys of the licensed Shortcuts group are licensed as the group is: not logged in, Excel keeps them
            Assert.False(addin.StandInKeyDown(Keys.Control | Keys.Alt | Keys.End));
            Assert.Equal("Sheet1", ((XL.Worksheet)app.ActiveSheet).Name);
            // GetAction is private and static. Given key arguments and null, it returns the action
            // bound to the keys, or null for an unbound combination such as Ctrl+S.
            var action = typeof(IxreLio.Source.Common.GlobalShortcuts.GlobalShortcutController).GetMethod("GetAction", BindingFlags.NonPublic | BindingFlags.Static);
            Action Key(Keys k) => (Action)action.Invoke(null, new object[] { new ADXKeyDownEventArgs(k), null });
            Key(Keys.Control | Keys.Alt | Keys.End)();
            Assert.Equal("Hidden", ((XL.Worksheet)app.ActiveSheet).Name);
            app.StandInSelect(ws.Range["D1"]);
            // Ctrl+Shift+S from D1 selects C1, the same cell the S button reached from D1 in the
            // navigation test.
            Key(Keys.Control | Keys.Shift | Keys.S)();
            Assert.Equal("Sheet1!$C$1", Selected(app));
            Assert.Null(Key(Keys.Control | Keys.S));
        }

        [Fact]
        public void HighlightExportsListsAndFramesThem()
        {
            var (addin, app, wb, ws) = Open();
            Press(addin, "Highlight Exports");
            var list = Field<ObjectListView>(Pane<LinkHighlightPane>(addin.LinkHighlightPane, app), "LinkedElementsList");
            // Two exports are listed. The range is the one the ___VVRNG_abc name covers, valued 2
            // as A1 is. The chart shows "-" for its value.
            Assert.Equal(new[] { "Range $A$1:$B$1 2", "Chart $B$6 -" }, list.Objects.Cast<ExcelExport>().Select(e => e.TypeString + " " + e.Address + " " + e.Value));

            // Clicking column 1 selects the export's range and draws a frame as a third shape. The
            // frame has a 6 pt line and sits 15 points left of A1.
            Click(list, list.GetModelObject(0), 1);
            Assert.Equal("Sheet1!$A$1:$B$1", Selected(app));
            var frame = ws.Shapes.Item(3);
            Assert.Equal((6f, ws.Range["A1"].Left - 15), (frame.Line.Weight, (double)frame.Left));
            // The frame is removed later on a timer, so messages are pumped for up to 3 s until
            // only Chart 1 and Picture 2 remain.
            var until = DateTime.Now.AddSeconds(3);
            while (ws.Shapes.Count > 2 && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Assert.Equal(2, ws.Shapes.Count);
        }

        [Fact]
        public void FileAnalyzerFlagsNamesAndDeletesCheckedOnes()
        {
            // Adds the name Half, a formula over A1 that is neither broken nor external.
            var (addin, app, wb, ws) = Open(Book.Replace(@"""visible"":false}],", @"""visible"":false},{""name"":""Half"",""refersTo"":""=Sheet1!$A$1/2""}],"));
            Press(addin, "Analyze File");
            var pane = Pane<FileCleanerPane>(addin.FileCleanerPane, app);
            pane.Analyze();
            var names = Field<ObjectListView>(pane, "List").Objects.Cast<NameNode>().ToList();
            // Flags read E for broken, X for external link and V for visible; Secret is hidden.
            // The ___VVRNG_abc name is not among the listed names.
            Assert.Equal(new[] { "Rate ---V", "Broken E--V", "Ext -X-V", "Secret ----", "Half ---V" },
                names.Select(n => n.Name + " " + (n.IsBroken ? "E" : "-") + (n.IsExternalLink ? "X" : "-") + "-" + (n.IsVisible ? "V" : "-")));

            // Checks Broken and Ext. Deleting asks once, answered Yes, and only those two go while
            // the rest stay, ___VVRNG_abc included.
            names[1].DeleteItem = true;
            names[2].DeleteItem = true;
            Assert.Single(Dialogs.Answer(pane.DeleteChecked, DialogResult.Yes));
            Assert.Equal(new[] { "Rate", "___VVRNG_abc", "Secret", "Half" }, wb.Names.Cast<XL.Name>().Select(n => n.Name));

            var view = Field<ComboBox>(pane, "ViewSelector");
            // View 1 lists the external links: G1's formula and the linked file itself. View 2
            // lists the images, where Chart 1 is not included.
            view.SelectedIndex = 1;
            pane.Analyze();
            Assert.Equal(new[] { @"|='C:\Data\[Other.xlsx]Sheet1'!$A$1|$G$1|Range", @"|C:\Data\Other.xlsx|C:\Data\Other.xlsx|Standard" }, Rows(Field<ObjectListView>(pane, "List")));
            view.SelectedIndex = 2;
            pane.Analyze();
            Assert.Equal(new[] { "|Picture 2|Sheet1|$H$2:$J$6|100|50" }, Rows(Field<ObjectListView>(pane, "List")));
        }

        [Fact]
        public void FileAnalyzerDeletesCheckedNamesOnceAnotherBookIsActiveOrOneIsGone()
        {
            // Adds Local, a name scoped to Sheet2, which the pane lists as "Sheet2!Local".
            var (addin, app, wb, ws) = Open(Book.Replace(@"{""name"":""Sheet2"",", @"{""name"":""Sheet2"",""names"":[{""name"":""Local"",""refersTo"":""=Sheet2!$A$1""}],"));
            Press(addin, "Analyze File");
            var pane = Pane<FileCleanerPane>(addin.FileCleanerPane, app);
            pane.Analyze();
            var names = Field<ObjectListView>(pane, "List").Objects.Cast<NameNode>().ToList();
            names.Single(n => n.Name == "Broken").DeleteItem = true;
            names.Single(n => n.Name == "Sheet2!Local").DeleteItem = true;
            wb.Names.Item("Broken").Delete(); // meanwhile gone, e.g. in the Name Manager
            // A new workbook is now active, so the delete has to act on the analyzed book. Broken,
            // already gone, must not stop Local from being deleted.
            app.Workbooks.Add();

            Assert.Single(Dialogs.Answer(pane.DeleteChecked, DialogResult.Yes));
            Assert.Equal(new[] { "Rate", "___VVRNG_abc", "Ext", "Secret" }, wb.Names.Cast<XL.Name>().Select(n => n.Name));
        }

        [Fact]
        public void FileAnalyzerSearchStaysFuzzyBesideOtherFilters()
        {
            // View 0 of the unchanged book: its names.
            var (pane, ws, names) = Analyzed<NameNode>(0, "", "");
            var list = Field<ObjectListView>(pane, "List");
            List<string> Shown() => Rows(list).Select(r => r.Split('|')[1]).ToList();
            Field<TextBox>(pane, "SearchText").Text = "r";
            var visible = Field<ContextMenuStrip>(pane, "FilterMenu").Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Visible/Hidden");
            visible.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Is Visible").PerformClick();
            // Rate and Broken both contain "r" and are visible. Secret also contains it but is
            // hidden; Ext does not contain it.
            Assert.Equal(new[] { "Rate", "Broken" }, Shown());

            // the user removes the Visible/Hidden filter with its delete label
            var chip = Field<FlowLayoutPanel>(pane, "ActiveFilters").Controls.OfType<FilterItem>().Single(f => f.PropertyName == nameof(NameNode.IsVisible));
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Field<Label>(chip, "_delete"), new object[] { EventArgs.Empty });
            // With the filter chip gone only the search remains, so Secret shows again.
            Assert.Equal(new[] { "Rate", "Broken", "Secret" }, Shown());
        }

        /// <summary>The File Cleaning pane's rows in a view (0 names, 1 external links, 2 images) of the book with the given cells and shapes added
        /// to Sheet1 (and what setUp adds).</summary>
        private static (FileCleanerPane pane, XL.Worksheet ws, List<T> rows) Analyzed<T>(int view, string cells, string shapes, Action<XL.Worksheet> setUp = null)
        {
            // Extra cells go after the A4 entry, so they must begin with a comma. Extra shapes go
            // before Chart 1, so they must end with one. setUp runs before the pane analyzes.
            var (addin, app, wb, ws) = Open(Book.Replace(@"""A4"":""after""", @"""A4"":""after""" + cells).Replace(@"""shapes"":[", @"""shapes"":[" + shapes));
            setUp?.Invoke(ws);
            Press(addin, "Analyze File");
            var pane = Pane<FileCleanerPane>(addin.FileCleanerPane, app);
            Field<ComboBox>(pane, "ViewSelector").SelectedIndex = view;
            pane.Analyze();
            return (pane, ws, Field<ObjectListView>(pane, "List").Objects.Cast<T>().ToList());
        }

        [Fact]
        public void FileAnalyzerDeletesExactlyTheCheckedImages()
        {
            // Adds two pictures in front of the book's own shapes.
            var (pane, ws, images) = Analyzed<ImageNode>(2, "", @"{""name"":""Photo 1"",""type"":""picture"",""topLeftCell"":""L2""},{""name"":""Org Diagram"",""type"":""picture"",""topLeftCell"":""L9""},");
            images.First(i => i.Name == "Photo 1").DeleteItem = true;
            images.First(i => i.Name == "Org Diagram").DeleteItem = true;
            Assert.Single(Dialogs.Answer(pane.DeleteChecked, DialogResult.Yes));
            // Only the two checked pictures are deleted; Chart 1 and Picture 2 stay in their
            // order.
            Assert.Equal(new[] { "Chart 1", "Picture 2" }, ws.Shapes.Cast<XL.Shape>().Select(s => s.Name));
        }

        [Fact]
        public void FileAnalyzerListsValidationListOfAnotherWorkbook()
        {
            // the validations of B4 and E9 are two areas apart
            var (pane, ws, links) = Analyzed<LinkNode>(1, @",""B4"":{""value"":""x"",""validation"":""='C:\\Data\\[Other.xlsx]Lists'!$A$1:$A$3""}" +
                @",""E9"":{""value"":""y"",""validation"":""='C:\\Data\\[Other.xlsx]Lists'!$B$1:$B$3""}", "");
            // Each area's validation is listed as its own link with its own formula.
            Assert.Equal(new[] { @"='C:\Data\[Other.xlsx]Lists'!$A$1:$A$3", @"='C:\Data\[Other.xlsx]Lists'!$B$1:$B$3" },
                links.Where(l => l.Type == LinkType.DataValidation).Select(l => l.Name));
        }

        [Fact]
        public void FileAnalyzerListsConditionalFormatLinkAfterAColourScale()
        {
            // The colour scale added first has no formula, and the expression condition's link
            // must still be found after it.
            var (pane, ws, links) = Analyzed<LinkNode>(1, "", "", s =>
            {
                s.Range["A1:A3"].FormatConditions.AddColorScale(3);
                s.Range["B1:B3"].FormatConditions.Add(XL.XlFormatConditionType.xlExpression, Formula1: @"='C:\Data\[Other.xlsx]Sheet1'!$A$1>1");
            });
            Assert.Equal(@"='C:\Data\[Other.xlsx]Sheet1'!$A$1>1", links.Single(l => l.Type == LinkType.ConditionalFormatting).Name);
        }

        [Fact]
        public void FileAnalyzerDeletesShapesLink()
        {
            // A linked picture whose formula points into another workbook.
            var (pane, ws, links) = Analyzed<LinkNode>(1, "", @"{""name"":""Linked 3"",""type"":""linkedPicture"",""topLeftCell"":""H9"",""formula"":""='C:\\Data\\[Other.xlsx]Sheet1'!$A$1:$B$2""},");
            links.Single(l => l.Type == LinkType.Shape).DeleteItem = true;
            Assert.Single(Dialogs.Answer(pane.DeleteChecked, DialogResult.Yes));
            // Deleting the link clears the picture's formula but keeps the shape.
            Assert.Equal("", (string)ws.Shapes.Item("Linked 3").DrawingObject.Formula);
        }

        [Theory]
        [InlineData(999, false)]
        [InlineData(1000, true)]
        public void FileAnalyzerWarnsAtThousandNames(int count, bool warns)
        {
            // Builds names n1 to nN, all referring to Sheet1!A1. The warning starts at exactly
            // 1000: 999 gives false and 1000 gives true.
            var names = string.Join(",", Enumerable.Range(1, count).Select(i => @"{""name"":""n" + i + @""",""refersTo"":""=Sheet1!$A$1""}"));
            Open(@"{""type"":""workbook"",""names"":[" + names + "]}");
            Assert.Equal(warns, IxreLio.Excel.FileCleaner.FileCleaningController.IsCurrentNameCountAProblem());
        }

        [Theory]
        [InlineData(false, "after", "A3")]
        [InlineData(true, null, "A4")]
        public void HardCopyKeepsValuesFormatsAndDropsHiddenRows(bool keepLocation, string a3, string after)
        {
            var (addin, app, wb, ws) = Open();
            Press(addin, "Export hard copy");
            var pane = Pane<HardCopyPane>(addin.HardCopyPane, app);
            var list = Field<CheckedListBox>(pane, "SheetList");
            // Only visible sheets are offered, so Hidden is not. Sheet1 is marked as holding
            // exports and is the only one checked.
            Assert.Equal(new[] { "Sheet1  (exports)", "Sheet2", "Sheet3" }, list.Items.Cast<object>().Select(o => o.ToString()));
            Assert.Equal(new[] { 0 }, list.CheckedIndices.Cast<int>());

            Field<CheckBox>(pane, "MaintainCellLocation").Checked = keepLocation;
            Assert.Equal("Hard Copy created. Make sure to save the export.", Assert.Single(Dialogs.Answer(pane.CreateHardCopy)).Trim());
            var copy = app.ActiveWorkbook;
            Assert.NotSame(wb, copy);
            var sheet = (XL.Worksheet)copy.Worksheets["Sheet1"];
            Assert.Equal(1, copy.Worksheets.Count);
            // The copy is a new workbook holding only Sheet1. C1 is now the plain value 50 with no
            // formula, and the tab colour 255 is kept.
            Assert.Equal((false, 50.0, 255.0), ((bool)sheet.Range["C1"].HasFormula, (double)sheet.Range["C1"].Value2, (double)sheet.Tab.Color));
            // Without keepLocation, hidden row 3 is dropped, so "after" moves up from A4 to A3.
            // With keepLocation, A3 is left empty (null) and "after" stays in A4.
            Assert.Equal((a3, "after"), ((string)sheet.Range["A3"].Value2, (string)sheet.Range[after].Value2));
            var chart = sheet.Shapes.Item(1);
            // Chart 1 is pasted as a picture of the same 200 width.
            Assert.Equal((Microsoft.Office.Core.MsoShapeType.msoPicture, 200f), (chart.Type, chart.Width));
        }

        [Fact]
        public void HardCopyOfDataBelowRowOneKeepsTheFormatsOfTheWholeUsedRange()
        {
            // Data starts at C5, and E10 holds only a fill colour. D8 = D5 * 2 = 24.
            var (addin, app, wb, ws) = Open(@"{""type"":""workbook"",""names"":[{""name"":""___VVRNG_abc"",""refersTo"":""=Sheet1!$C$5:$D$5""}],""sheets"":[{""name"":""Sheet1"",""cells"":{""C5"":""Sales"",""D5"":12,""C8"":""Net"",""D8"":""=D5*2"",
  ""E10"":{""style"":{""Interior.Color"":255}}}}]}");
            Press(addin, "Export hard copy");
            Dialogs.Answer(Pane<HardCopyPane>(addin.HardCopyPane, app).CreateHardCopy);
            var sheet = (XL.Worksheet)app.ActiveWorkbook.Worksheets["Sheet1"];
            // D8 is kept as its value 24. E10's fill is copied too, so the copy reaches cells that
            // hold only a format.
            Assert.Equal((24.0, 255.0), ((double)sheet.Range["D8"].Value2, (double)sheet.Range["E10"].Interior.Color));
        }

        [Theory]
        [InlineData(5, 2, "$A$1:$B$3")]
        [InlineData(2, 0, "$A$1:$A$2")]
        public void RangeContentTakesEachDimensionAsAskedUpToTheRange(int rows, int cols, string expected)
        {
            var (addin, app, wb, ws) = Open();
            // From A1:C3 starting at row 1, column 1: 5 rows by 2 columns is cut to the range's 3
            // rows, giving A1:B3. 2 rows by 0 columns gives the single column A1:A2.
            var content = IxreLio.Common.Util.ExcelUtil.GetRangeContent(ws.Range["A1:C3"], 1, 1, rows, cols);
            Assert.Equal(ws.Range[expected].Value2, content);
        }

        [Fact]
        public void OpenPanesFollowSelectionAndSheet()
        {
            var (addin, app, wb, ws) = Open();
            app.StandInSelect(ws.Range["D1"]);
            Press(addin, "Show Formula Audit");
            // With the audit pane open, selecting C1 alone updates its formula text; no button is
            // pressed.
            app.StandInSelect(ws.Range["C1"]);
            Assert.Equal("=SUM(A1:B1)*Rate", Field<RichTextBox>(Pane<FormulaAuditPane>(addin.FormulaAuditPane, app), "FormulaText").Text);

            Press(addin, "Highlight Exports");
            var pane = Pane<LinkHighlightPane>(addin.LinkHighlightPane, app);
            // The selection moves to another sheet, which the export pane follows.
            app.StandInSelect(((XL.Worksheet)wb.Worksheets["Sheet2"]).Range["A1"]);
            // Sheet2 has no exports: the pane says so
            Assert.True((bool)typeof(LinkHighlightPane).BaseType.GetProperty("IsInMessageView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane));
        }
    }
}
