/*
 * Starts the add-in in Excel, PowerPoint and Word in turn. For each host it checks that
 * ThisAddIn.Instance is the started add-in, which ribbon groups are visible, and that starting and
 * shutting down add nothing to the add-in's log file.
 */
using System.IO;
using AddinExpress.MSO;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;
using PP = Microsoft.Office.Interop.PowerPoint;
using WD = Microsoft.Office.Interop.Word;

namespace JalmeRia.Tests
{
    public class StartTests
    {
        private static void StartsAndShutsDown(object application, ADXOfficeHostApp host)
        {
            string log = Path.Combine(TestHost.AppData, "Log", "log.txt");
            // A missing log counts as length 0, so the final comparison fails if the run creates a
            // non-empty log or appends to one.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;

            var addin = TestHost.Start(application, host);
            Assert.Same(addin, IxreLio.ThisAddIn.Instance);
            Assert.True(TestHost.IsShown(addin, "JalmeRia"));
            Assert.True(TestHost.IsShown(addin, "JalmeRia License"));
            // Which group must stay hidden depends on the host: "JalmeRia Functions" in Excel,
            // "Excel data" in PowerPoint and Word.
            Assert.False(TestHost.IsShown(addin, host == ADXOfficeHostApp.ohaExcel ? "JalmeRia Functions" : "Excel data"));
            addin.StandInShutdown();

            Assert.Equal(before, File.Exists(log) ? new FileInfo(log).Length : 0);
        }

        [Fact]
        public void StartsInExcel() => StartsAndShutsDown(new XL.Application(), ADXOfficeHostApp.ohaExcel);

        [Fact]
        public void StartsInPowerPoint() => StartsAndShutsDown(new PP.Application(), ADXOfficeHostApp.ohaPowerPoint);

        [Fact]
        public void StartsInWord() => StartsAndShutsDown(new WD.Application(), ADXOfficeHostApp.ohaWord);
    }
}
