// The start (DESIGN.md): does Office's part for JalmeRia and no more. Starts the stand-in Office application(s), opens the
// documents, loads ThisAddIn as Add-in Express would, and shows one window: the ribbon tab, a selection box, Save, Open, a
// status line, and the task panes docked at the right.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Newtonsoft.Json.Linq;

namespace OfficeHost
{
    internal static class Program
    {
        /// <summary>
        /// WinForms and the shell file dialogs used by Open and Save need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // With no arguments the host becomes "", which then fails the check below.
            var host = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (host != "excel" && host != "powerpoint" && host != "word")
            {
                Console.Error.WriteLine("usage: OfficeHost <excel|powerpoint|word> [documents...]");
                // Exit code 2 marks bad usage, while 0 is returned after the window closes.
                return 2;
            }
            // an add-in's unhandled exception on the window thread is shown and the host goes on, as in Office
            var form = new HostForm(host, args.Skip(1).ToList());
            // The exception is thrown again inside Try, so it appears in a message box owned by
            // the form and the message loop continues.
            Application.ThreadException += (s, e) => form.Try(() => throw e.Exception);
            // If Run throws, Try shows the message and the loop runs the same form again. Only a
            // normal return from Run ends the loop.
            for (var closed = false; !closed;) form.Try(() => { Application.Run(form); closed = true; });
            return 0;
        }

        /// <summary>The application a document belongs to: by its JSON "type", else its extension, else the host's.</summary>
        internal static string AppOf(string file, string host)
        {
            string type = null;
            // A file that is missing, is not JSON or has no "type" leaves type null, and the
            // extension is used instead.
            try { type = (string)JObject.Parse(File.ReadAllText(file))["type"]; } catch (Exception) { }
            // A JSON type that is not listed falls to the host and does not consult the extension.
            // For example, deck.pptx that is not JSON gives ".pptx", which maps to powerpoint,
            // while x.docx holding {"type":"workbook"} maps to excel.
            switch (type ?? Path.GetExtension(file).ToLowerInvariant())
            {
                case "workbook": case ".xlsx": case ".xlsm": case ".xls": return "excel";
                case "presentation": case ".pptx": case ".ppt": return "powerpoint";
                case "document": case ".docx": case ".docm": case ".doc": return "word";
                default: return host;
            }
        }
    }

    /// <summary>
    /// Holds one application object per name in apps, the add-in connected to the host's
    /// application, and maps from ribbon components and pane instances to the controls drawn for
    /// them.
    /// </summary>
    internal class HostForm : Form
    {
        private readonly string host;
        /// <summary>
        /// The host's application is created in the constructor. Others are added by Open when a
        /// document of theirs is opened. They are dynamic, so members are resolved at run time.
        /// </summary>
        private readonly Dictionary<string, dynamic> apps = new Dictionary<string, dynamic>();
        private readonly IxreLio.ThisAddIn addin;
        private readonly FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(2) };
        private readonly Panel body = new Panel { Dock = DockStyle.Fill };
        private readonly ListBox outline = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly TextBox selectBox = new TextBox { Width = 260 };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft, BorderStyle = BorderStyle.Fixed3D };
        /// <summary>
        /// Used by RefreshControl to find a component's control; components that were never drawn
        /// are ignored there.
        /// </summary>
        private readonly Dictionary<ADXRibbonComponent, Control> drawn = new Dictionary<ADXRibbonComponent, Control>();
        /// <summary>
        /// The wrapper panel of each docked pane, kept so that a later visibility change can remove
        /// it.
        /// </summary>
        private readonly Dictionary<ADXTaskPane.ADXCustomTaskPaneInstance, Control> panes = new Dictionary<ADXTaskPane.ADXCustomTaskPaneInstance, Control>();
        /// <summary>
        /// Kept so the previous menu is disposed before a new one is built.
        /// </summary>
        private ContextMenuStrip contextMenu;

        public HostForm(string host, List<string> documents)
        {
            this.host = host;
            // The first letter is capitalized, so "excel" becomes "Excel" in the title.
            Text = "JalmeRia - " + char.ToUpper(host[0]) + host.Substring(1) + " (stand-in)";
            Size = new Size(1400, 860);
            // Lets the form's KeyDown see keys before the focused control does, so they can be
            // passed to the add-in.
            KeyPreview = true;

            apps[host] = NewApp(host);
            addin = new IxreLio.ThisAddIn();
            // Subscribed before connecting, so a pane made visible during StandInConnect or
            // StandInStartup is already reported.
            addin.StandInPaneVisibleChanged += OnPaneVisibleChanged;
            // Main has already limited host to three names, so anything that is not excel or word
            // is PowerPoint.
            addin.StandInConnect(apps[host], host == "excel" ? ADXOfficeHostApp.ohaExcel : host == "word" ? ADXOfficeHostApp.ohaWord : ADXOfficeHostApp.ohaPowerPoint);
            addin.StandInStartup();
            // Each document goes to the application AppOf picks, which may start another
            // application.
            foreach (var file in documents) Open(file);
            // When no document belongs to the host, an empty one is added so Active(host) and
            // FillOutline have one. For example, "word deck.pptx" opens PowerPoint for the deck
            // and gives Word a new document.
            if (!documents.Any(f => Program.AppOf(f, host) == host)) Collection(host).Add();

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(2) };
            var selectBtn = new Button { Text = "Select", AutoSize = true };
            var menuBtn = new Button { Text = "Context menu", AutoSize = true };
            var saveBtn = new Button { Text = "Save", AutoSize = true };
            var openBtn = new Button { Text = "Open", AutoSize = true };
            // The width cap makes the long hint wrap instead of widening the bar.
            var hint = new Label { Text = Hint(), AutoSize = true, MaximumSize = new Size(1360, 0), Padding = new Padding(0, 6, 0, 0) };
            bar.Controls.AddRange(new Control[] { hint, selectBox, selectBtn, menuBtn, saveBtn, openBtn });
            // The break puts the select box and buttons on a row below the hint.
            bar.SetFlowBreak(hint, true);
            body.Controls.Add(outline);
            // Docking runs from the last control to the first: status docks at the bottom, then
            // ribbon at the top, then bar under it, and body fills the rest.
            Controls.AddRange(new Control[] { body, bar, ribbon, status });

            // Enter in the select box clicks Select.
            AcceptButton = selectBtn;
            selectBtn.Click += (s, e) => Try(() => SelectInHost(selectBox.Text.Trim()));
            // The text before the tab is used, so "0-12\tHello" selects "0-12". With nothing
            // selected the box becomes empty, and SelectInHost returns at its empty check.
            outline.DoubleClick += (s, e) => { selectBox.Text = ((string)outline.SelectedItem)?.Split('\t')[0]; Try(() => SelectInHost(selectBox.Text)); };
            // Every document of every running application is saved, not only the active one. One
            // Try wraps the loop, so the first failure stops the remaining saves.
            saveBtn.Click += (s, e) => Try(() => { foreach (var a in apps.Keys) foreach (dynamic d in Collection(a)) Save(d); });
            openBtn.Click += (s, e) => Try(() => { using (var dialog = new OpenFileDialog()) if (dialog.ShowDialog(this) == DialogResult.OK) Open(dialog.FileName); });
            // Rebuilt on each click, so labels and enabled states reflect the add-in's current
            // answers.
            menuBtn.Click += (s, e) => { contextMenu?.Dispose(); contextMenu = BuildContextMenu(); contextMenu.Show(menuBtn, 0, menuBtn.Height); };
            // Returning true from the add-in marks the key handled, so the focused control does
            // not get it.
            KeyDown += (s, e) => e.Handled = addin.StandInKeyDown(e.KeyData);
            // Shutdown runs while the form and its pane controls still exist.
            FormClosing += (s, e) => addin.StandInShutdown();
            // The form's timer ticks on the window thread every 500 ms, polling the status line
            // and the outline. Outline errors are not shown.
            var timer = new Timer { Interval = 500, Enabled = true };
            timer.Tick += (s, e) => { ShowStatus(); Try(FillOutline, false); };

            // Drawn and filled at once rather than waiting for the first tick.
            DrawRibbon();
            FillOutline();
        }

        /// <summary>
        /// The object cast gives the branches a common type, since the three Application classes
        /// share none.
        /// </summary>
        private static dynamic NewApp(string app) =>
            app == "excel" ? new Microsoft.Office.Interop.Excel.Application()
            : app == "word" ? (object)new Microsoft.Office.Interop.Word.Application() : new Microsoft.Office.Interop.PowerPoint.Application();

        /// <summary>
        /// Any name other than excel or word is treated as PowerPoint, here and in Active.
        /// </summary>
        private dynamic Collection(string app) => app == "excel" ? apps[app].Workbooks : app == "word" ? apps[app].Documents : apps[app].Presentations;

        private dynamic Active(string app) => app == "excel" ? apps[app].ActiveWorkbook : app == "word" ? apps[app].ActiveDocument : apps[app].ActivePresentation;

        /// <summary>Opens a document in its application (started when not yet running).</summary>
        private void Open(string file)
        {
            var app = Program.AppOf(file, host);
            // Starts the document's application only the first time it is needed.
            if (!apps.ContainsKey(app)) apps[app] = NewApp(app);
            Collection(app).Open(file);
        }

        /// <summary>Saves a document; one that has no file yet asks for a file name, as Office's Save does.</summary>
        private void Save(dynamic doc)
        {
            // An empty Path means the document has never been saved to a file.
            if (doc.Path != "") { doc.Save(); return; }
            // Cancelling the dialog leaves the document unsaved and raises no error.
            using (var dialog = new SaveFileDialog { Title = "Save As", FileName = doc.Name })
                if (dialog.ShowDialog(this) == DialogResult.OK) doc.SaveAs(dialog.FileName);
        }

        /// <summary>
        /// The selection syntax SelectInHost accepts for each application. Hint also uses the keys
        /// to list the syntax of the other applications.
        /// </summary>
        private static readonly Dictionary<string, string> Forms = new Dictionary<string, string>
        {
            ["excel"] = "Sheet1!B2:C4, a sheet or a shape name, or [Book.xlsx]Sheet1!A1 in another open workbook",
            ["powerpoint"] = "slide n, n/shape name, n/shape name/start-end, or n/table name/row,column for a cell's text",
            ["word"] = "characters start-end, or #n for inline shape n",
        };

        /// <summary>
        /// With host word, the hint shows Word's form in parentheses, then the other keys each as
        /// "name: form", joined by semicolons.
        /// </summary>
        private string Hint() =>
            "Select (" + Forms[host] + ").   In another open application, prefix it: " + string.Join(";   ", Forms.Keys.Where(k => k != host).Select(k => k + ": " + Forms[k]));

        // ---- the ribbon tab, as PropertyChanging reports it ----

        private void DrawRibbon()
        {
            // Only tabs, groups and controls whose Ribbons flags share a bit with the host's mask
            // are drawn.
            var mask = addin.StandInHostRibbons;
            foreach (var tab in addin.StandInComponents.OfType<ADXRibbonTab>().Where(t => (t.Ribbons & mask) != 0))
            {
                ribbon.Controls.Add(new Label { Text = tab.StandInGetProperty(ADXRibbonControlPropertyType.ctpLabel) as string, AutoSize = true, Font = new Font(Font, FontStyle.Bold), Padding = new Padding(0, 30, 6, 0) });
                foreach (var group in tab.Controls.Cast<ADXRibbonComponent>().OfType<ADXRibbonGroup>().Where(g => (g.Ribbons & mask) != 0))
                {
                    // The offset places the buttons below the group box's caption.
                    var flow = new FlowLayoutPanel { Location = new Point(3, 16), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
                    var box = new GroupBox { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    box.Controls.Add(flow);
                    ribbon.Controls.Add(box);
                    // The group is watched too, so its caption and visibility follow the add-in's
                    // answers.
                    Watch(group, box);
                    foreach (var c in group.Controls.Cast<ADXRibbonComponent>().Where(c => (c.Ribbons & mask) != 0))
                    {
                        // Any component that is not a button is drawn as a thin 2 by 60 pixel bar.
                        Control control = c is ADXRibbonButton b ? new Button { AutoSize = true, TextImageRelation = TextImageRelation.ImageAboveText, MaximumSize = new Size(110, 0), Tag = b }
                            : (Control)new Label { BorderStyle = BorderStyle.Fixed3D, Width = 2, Height = 60 };
                        if (c is ADXRibbonButton button) control.Click += (s, e) => Try(() => button.StandInClick());
                        flow.Controls.Add(control);
                        Watch(c, control);
                    }
                }
            }
        }

        /// <summary>
        /// Records the control, refreshes it whenever the add-in invalidates the component, and
        /// fills it once now.
        /// </summary>
        private void Watch(ADXRibbonComponent c, Control control)
        {
            drawn[c] = control;
            c.StandInInvalidated += (s, e) => RefreshControl(c);
            RefreshControl(c);
        }

        /// <summary>Asks the add-in for the control's label, image, enabled and visible state (a group: also its controls').</summary>
        private void RefreshControl(ADXRibbonComponent c)
        {
            // Invalidation may arrive on another thread, so the refresh is posted to the window
            // thread.
            if (InvokeRequired) { BeginInvoke((Action)(() => RefreshControl(c))); return; }
            // A group's child that was left out by the mask has no control and is skipped.
            if (!drawn.TryGetValue(c, out var control)) return;
            // A missing or non-bool answer counts as visible, and likewise as enabled below.
            control.Visible = c.StandInGetProperty(ADXRibbonControlPropertyType.ctpVisible) as bool? ?? true;
            if (c is ADXRibbonSeparator) return;
            control.Text = c.StandInGetProperty(ADXRibbonControlPropertyType.ctpLabel) as string;
            if (c is ADXRibbonGroup g)
            {
                // Keeps the auto-sized box at least as wide as its caption: a caption measuring 80
                // px gives a minimum of 96.
                control.MinimumSize = new Size(TextRenderer.MeasureText(control.Text, Font).Width + 16, 0);
                // Refreshing a group also refreshes each of its controls.
                foreach (var child in g.Controls.Cast<ADXRibbonComponent>()) RefreshControl(child);
                return;
            }
            control.Enabled = c.StandInGetProperty(ADXRibbonControlPropertyType.ctpEnabled) as bool? ?? true;
            // The button gets a 32 by 32 copy of the image, and its previous copy is disposed
            // first.
            var image = c.StandInGetProperty(ADXRibbonControlPropertyType.ctpImage) as Image;
            ((Button)control).Image?.Dispose();
            ((Button)control).Image = image == null ? null : new Bitmap(image, 32, 32);
        }

        /// <summary>The host's context menus (as right-clicking the selection would show them).</summary>
        private ContextMenuStrip BuildContextMenu()
        {
            var menu = new ContextMenuStrip();
            // One block of items per matching context menu, with a separator between blocks but
            // not before the first.
            foreach (var m in addin.StandInComponents.OfType<ADXRibbonContextMenu>().Where(m => (m.Ribbons & addin.StandInHostRibbons) != 0))
            {
                if (menu.Items.Count > 0) menu.Items.Add(new ToolStripSeparator());
                // Only buttons are taken from a menu, and hidden ones are skipped.
                foreach (var b in m.Controls.Cast<ADXRibbonComponent>().OfType<ADXRibbonButton>())
                {
                    if (!(b.StandInGetProperty(ADXRibbonControlPropertyType.ctpVisible) as bool? ?? true)) continue;
                    var item = new ToolStripMenuItem(b.StandInGetProperty(ADXRibbonControlPropertyType.ctpLabel) as string, b.StandInGetProperty(ADXRibbonControlPropertyType.ctpImage) as Image);
                    item.Enabled = b.StandInGetProperty(ADXRibbonControlPropertyType.ctpEnabled) as bool? ?? true;
                    item.Click += (s, e) => Try(() => b.StandInClick());
                    menu.Items.Add(item);
                }
            }
            return menu;
        }

        // ---- task panes ----

        private void OnPaneVisibleChanged(ADXTaskPane.ADXCustomTaskPaneInstance instance)
        {
            // The change may be reported from another thread, so handling is posted to the window
            // thread.
            if (InvokeRequired) { BeginInvoke((Action)(() => OnPaneVisibleChanged(instance))); return; }
            // Any earlier wrapper is removed first, so a pane is never docked twice. The add-in's
            // control is detached before the panel is disposed, so it is not disposed with it.
            if (panes.TryGetValue(instance, out var old))
            {
                old.Controls.Remove(instance.Control);
                body.Controls.Remove(old);
                old.Dispose();
                panes.Remove(instance);
            }
            // A hidden pane, or one whose control is gone, stays removed.
            if (!instance.Visible || instance.Control.IsDisposed) return;
            // A width of zero or less falls back to 300 pixels.
            var panel = new Panel { Dock = DockStyle.Right, Width = instance.TaskPane.Width > 0 ? instance.TaskPane.Width : 300, BorderStyle = BorderStyle.FixedSingle };
            var title = new Label { Text = instance.TaskPane.Title, Dock = DockStyle.Top, Height = 24, Font = new Font(Font, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft };
            var close = new Button { Text = "x", Dock = DockStyle.Right, Width = 24 };
            // The close button only hides the instance and leaves removing the panel to the
            // visibility handler.
            close.Click += (s, e) => instance.Visible = false;
            title.Controls.Add(close);
            instance.Control.Dock = DockStyle.Fill;
            // The title is added after the control, so it docks to the top first and the control
            // fills what is left.
            panel.Controls.AddRange(new Control[] { instance.Control, title });
            // Added after the outline, so the panel docks to the right and the outline fills the
            // rest. Further panes stack leftwards.
            body.Controls.Add(panel);
            panes[instance] = panel;
        }

        // ---- selecting as a user selects ----

        private void SelectInHost(string text)
        {
            // Only running applications count as prefixes, ignoring case: "excel: Sheet1!A1" gives
            // excel and "Sheet1!A1". An unknown prefix goes unchanged to the host.
            var a = apps.Keys.FirstOrDefault(k => text.StartsWith(k + ":", StringComparison.OrdinalIgnoreCase));
            if (a != null) text = text.Substring(a.Length + 1).Trim(); else a = host;
            if (text.Length == 0) return;
            dynamic app = apps[a];
            if (a == "excel")
            {
                dynamic book = app.ActiveWorkbook;
                // Sheet names are tried first, then shape names sheet by sheet, and the first
                // match wins. A sheet named "B2" is activated rather than cell B2 being selected.
                foreach (dynamic ws in book.Worksheets)
                {
                    // A chart shape is selected through its DrawingObject rather than the shape
                    // itself.
                    if (string.Equals(ws.Name, text, StringComparison.OrdinalIgnoreCase)) { ws.Activate(); return; }
                    foreach (dynamic s in ws.Shapes)
                        if (string.Equals(s.Name, text, StringComparison.OrdinalIgnoreCase)) { app.StandInSelect(s.HasChart == Microsoft.Office.Core.MsoTriState.msoTrue ? s.DrawingObject : s); return; }
                }
                // Anything else is evaluated as a formula. A number or error result throws, and
                // Try shows the message.
                object range = app.Evaluate(text);
                if (!(range is Microsoft.Office.Interop.Excel.Range)) throw new ArgumentException("No sheet, shape or range: " + text);
                app.StandInSelect(range);
            }
            else if (a == "word")
            {
                // Shapes are numbered from 1: "#2" takes the second. "#0" or a number past the end
                // yields null and throws.
                if (text.StartsWith("#"))
                    app.StandInSelect(((IEnumerable)app.ActiveDocument.Content.InlineShapes).Cast<object>().ElementAtOrDefault(int.Parse(text.Substring(1)) - 1)
                                      ?? throw new ArgumentException("No inline shape " + text));
                else { var span = Span(text); app.StandInSelect(span.Item1, span.Item2); }
            }
            else
            {
                // "3/Title 1/0-5" splits into slide, shape and characters. A bad slide number or
                // shape name throws, and Try shows it.
                var parts = text.Split('/');
                dynamic slide = app.ActivePresentation.Slides[int.Parse(parts[0])];
                if (parts.Length == 1) { app.StandInSelect(slide); return; }
                dynamic shape = slide.Shapes[parts[1]];
                if (parts.Length == 2) { app.StandInSelect(shape); return; }
                // "3/Table 1/2,1" selects the text of the cell at row 2, column 1.
                if (parts[2].Contains(","))
                {
                    app.StandInSelect(shape.Table.Cell(int.Parse(parts[2].Split(',')[0]), int.Parse(parts[2].Split(',')[1])).Shape.TextFrame.TextRange);
                    return;
                }
                // Start is counted from 0 and end is exclusive: "0-5" becomes Characters(1, 5),
                // the first five characters.
                var span = Span(parts[2]);
                app.StandInSelect(shape.TextFrame.TextRange.Characters(span.Item1 + 1, span.Item2 - span.Item1));
            }
        }

        /// <summary>
        /// "4-9" gives (4, 9), "7" gives (7, 7), and a third part such as in "1-2-3" is ignored.
        /// Text that is not a number makes int.Parse throw.
        /// </summary>
        private static Tuple<int, int> Span(string text)
        {
            var p = text.Split('-');
            return Tuple.Create(int.Parse(p[0]), int.Parse(p.Length > 1 ? p[1] : p[0]));
        }

        /// <summary>Lists what can be selected in the active document (double-click selects it); refilled when it changes.</summary>
        private void FillOutline()
        {
            // Only the host's active document is listed, in the same forms SelectInHost accepts.
            dynamic app = apps[host];
            var items = new List<string>();
            if (host == "excel")
                foreach (dynamic ws in app.ActiveWorkbook.Worksheets)
                {
                    items.Add(ws.Name);
                    // Adds the used range as a relative address, such as "Sheet1!A1:C4".
                    items.Add(ws.Name + "!" + ((Microsoft.Office.Interop.Excel.Range)ws.UsedRange).get_Address(false, false));
                    foreach (dynamic s in ws.Shapes) items.Add(s.Name);
                }
            else if (host == "word")
            {
                // Paragraphs appear as "start-end", a tab and their text without the closing
                // paragraph mark.
                foreach (dynamic para in app.ActiveDocument.Paragraphs)
                    items.Add(para.Range.Start + "-" + para.Range.End + "\t" + ((string)para.Range.Text).TrimEnd('\r'));
                // Numbered from 1, matching the "#n" form.
                int n = 0;
                foreach (dynamic shape in app.ActiveDocument.InlineShapes) items.Add("#" + ++n + "\tinline shape " + shape.AlternativeText);
            }
            else
                foreach (dynamic slide in app.ActivePresentation.Slides)
                {
                    // Double-clicking takes the text before the tab, so a slide row selects "3"
                    // and a shape row "3/Title 1".
                    items.Add(slide.SlideIndex + "\t" + slide.Name);
                    foreach (dynamic s in slide.Shapes) items.Add(slide.SlideIndex + "/" + s.Name);
                }
            // An unchanged list is left alone, so the polling timer does not reset the user's
            // selection and scroll position.
            if (items.SequenceEqual(outline.Items.Cast<string>())) return;
            outline.Items.Clear();
            outline.Items.AddRange(items.Cast<object>().ToArray());
        }

        private void ShowStatus()
        {
            var text = new List<string>();
            // Each application is described separately, and one that fails is left out without a
            // message.
            foreach (var a in apps.Keys) Try(() => text.Add(Describe(a)), false);
            var line = string.Join("   |   ", text);
            // Assigned only when the text changes, so the label is not redrawn on every tick.
            if (status.Text != line) status.Text = line;
        }

        private string Describe(string a)
        {
            dynamic app = apps[a], doc = Active(a);
            // When no document is active, the line reads "no document" for that application.
            if (doc == null) return a + ": no document";
            string sel;
            if (a == "excel")
            {
                object s = app.Selection;
                // A range shows as "Sheet1!B2", a null selection as "nothing", and any other
                // selection by its Name.
                sel = s is Microsoft.Office.Interop.Excel.Range r ? r.Worksheet.Name + "!" + r.get_Address(false, false) : s == null ? "nothing" : ((dynamic)s).Name;
                // The status bar text is appended only when it is a string.
                if (app.StatusBar is string bar) sel += "   " + bar;
            }
            else if (a == "word")
                sel = app.Selection.Type + " " + app.Selection.Range.Start + "-" + app.Selection.Range.End;
            else
            {
                dynamic s = app.ActiveWindow.Selection;
                // The slide index is blank when the view has no slide. Shape names are listed only
                // for a shape selection, and quoted text only for a text selection.
                sel = "slide " + app.ActiveWindow.View.Slide?.SlideIndex + ", " + s.Type
                      + (s.Type == Microsoft.Office.Interop.PowerPoint.PpSelectionType.ppSelectionShapes ? " " + string.Join(", ", ((IEnumerable)s.ShapeRange).Cast<dynamic>().Select(x => (string)x.Name)) : "")
                      + (s.Type == Microsoft.Office.Interop.PowerPoint.PpSelectionType.ppSelectionText ? " \"" + s.TextRange.Text + "\"" : "");
            }
            // This gives, for example, "Book1.xlsx: Sheet1!B2".
            return doc.Name + ": " + sel;
        }

        internal void Try(Action action, bool show = true)
        {
            // The exception filter picks the case: with show a message box owned by the form,
            // otherwise the exception is swallowed.
            try { action(); }
            catch (Exception e) when (show) { MessageBox.Show(this, e.Message, "OfficeHost", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            catch (Exception) { }
        }
    }
}
