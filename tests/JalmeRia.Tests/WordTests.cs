using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxreLio;
using IxreLio.Word.Links.Update;
using Xunit;
using Xunit.Abstractions;
using XL = Microsoft.Office.Interop.Excel;
using WD = Microsoft.Office.Interop.Word;

namespace JalmeRia.Tests
{
    public class WordTests
    {
        private readonly ITestOutputHelper output;
        public WordTests(ITestOutputHelper o) { output = o; }

        private const string Book = @"{""type"":""workbook"",""names"":[{""name"":""___VVRNG_T1"",""refersTo"":""=Data!$B$1""},{""name"":""___VVRNG_P1"",""refersTo"":""=Data!$A$1:$B$2""}],
""sheets"":[{""name"":""Data"",""cells"":{""A1"":""Sales"",""B1"":10,""A2"":""Cost"",""B2"":4},
""shapes"":[{""name"":""Chart 1"",""type"":""chart"",""topLeftCell"":""D2"",""altText"":""___VVCHRT1"",""series"":[""=SERIES(Data!$A$1,Data!$A$1:$A$2,Data!$B$1:$B$2,1)""]}]}]}";

        private XL.Application xl; private XL.Workbook wb; private WD.Application wd; private WD.Document doc; private ThisAddIn addin;

        private static string Link(string book, string name, string address, int type) =>
            string.Join("#.#", book, Path.GetFileName(book), "Data", name, address, "10:00 01.01.2025", "user", type.ToString());

        /// <summary>Word document: page 1 holds a linked text (REF field with the link id + DOCVARIABLE) and a linked picture, page 2 a linked chart.</summary>
        private void Open()
        {
            xl = new XL.Application();
            string book = TestHost.File("Book.xlsx", Book);
            wb = xl.Workbooks.Open(book);
            book = wb.FullName;
            string json = @"{""type"":""document"",""text"":""Intro\rValue: 10\r\r\fPage two\r\r"",""variables"":{""___VVRNG_T1"":""10""},
""fields"":[{""start"":13,""code"":""LINK1"",""result"":""""},{""start"":13,""code"":"" DOCVARIABLE ___VVRNG_T1 \\* MERGEFORMAT "",""result"":""10""}],
""inlineShapes"":[{""position"":16,""alternativeText"":""LINK2"",""picture"":{""kind"":""picture"",""source"":""[Book.xlsx]Data!$A$1:$B$2"",""cells"":[[""Sales"",""10""],[""Cost"",""4""]]}},
{""position"":27,""alternativeText"":""LINK3"",""picture"":{""kind"":""chart"",""source"":""Chart 1""}}]}"
                .Replace("LINK1", Link(book, "___VVRNG_T1", "$B$1", 1).Replace("\\", "\\\\"))
                .Replace("LINK2", Link(book, "___VVRNG_P1", "$A$1:$B$2", 1).Replace("\\", "\\\\"))
                .Replace("LINK3", Link(book, "___VVCHRT1", "Chart 1", 2).Replace("\\", "\\\\"));
            wd = new WD.Application();
            doc = wd.Documents.Open(TestHost.File("Doc.docx", json));
            addin = TestHost.Start(wd, ADXOfficeHostApp.ohaWord);
        }

        /// <summary>Runs a job, answering its message boxes, and closes the update report it ends with; returns all texts shown.</summary>
        private static List<string> Run(Action job, DialogResult answer = DialogResult.OK)
        {
            var texts = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                File.AppendAllText("/tmp/wd/trace.txt", string.Join(",", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + (f.Modal ? "*" : "") + ":" + string.Join("/", Texts(f)))) + "\n");
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name == "UpdateStatusForm").ToList())
                {
                    texts.AddRange(Texts(form));
                    form.Close();
                }
            };
            timer.Start();
            try { texts.AddRange(Dialogs.Answer(job, answer)); }
            finally { timer.Stop(); timer.Dispose(); }
            return texts;
        }

        private static IEnumerable<string> Texts(Control c) =>
            (c is Label || c is Button ? new[] { c.Text } : c is ListBox l ? l.Items.Cast<object>().Select(i => i.ToString())
                : c is ListView v ? v.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text))) : new string[0])
            .Concat(c.Controls.Cast<Control>().SelectMany(Texts));

        private string Saved() { doc.Save(); return File.ReadAllText(doc.FullName); }

        [Fact]
        public void Probe()
        {
            Open();
            ((XL.Worksheet)wb.Worksheets[1]).Range["B1"].Value = 99;
            wd.StandInSelect(2, 2);
            File.AppendAllText("/tmp/wd/trace.txt", "start\n");
            var t = Run(() => WdUpdateController.UpdateAll(true));
            output.WriteLine(string.Join("|", t));
            output.WriteLine(Saved());
            t = Run(() => WdUpdateController.UpdateAll(), DialogResult.Yes);
            output.WriteLine(string.Join("|", t));
            output.WriteLine(Saved());
        }
    }
}
