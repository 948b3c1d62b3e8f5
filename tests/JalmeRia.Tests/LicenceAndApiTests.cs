/*
 * Tests the add-in's licence checks, log-in, help and web panes, data API and usage upload against
 * TestHost's local server and temporary app-data folder. Most tests write or remove license.json,
 * start the add-in over a new Excel application and then click ribbon buttons or call its COM
 * methods. Dialogs.Answer collects the message-box texts shown during an action, and Requests
 * reads the bodies the server recorded. xUnit builds a new instance for each test and calls
 * Dispose after it, which resets the shared static licence and auth state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxreLio;
using IxreLio.Common.Api.Calculation;
using IxreLio.Common.Licensing.License;
using IxreLio.Common.Licensing.LogIn;
using IxreLio.Common.Usage;
using IxreLio.Common.Version;
using Newtonsoft.Json.Linq;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace JalmeRia.Tests
{
    /// <summary>Info, Log in, Help, the COM API (licence queries, web pane, data API), usage upload and the silent re-check.</summary>
    public class LicenceAndApiTests : IDisposable
    {
        /// <summary>
        /// The licence file the add-in reads. WriteLicense creates it, and Dispose deletes it after
        /// every test.
        /// </summary>
        private static string LicenseFile => Path.Combine(TestHost.AppData, "License", "license.json");
        /// <summary>
        /// The usage tests seed this file with a past day's counts before the add-in starts.
        /// </summary>
        private static string UsageFile => Path.Combine(TestHost.AppData, "Usage", "usage.json");
        /// <summary>
        /// Log lines are tab-separated: time, source, method name and exception text.
        /// </summary>
        private static string LogFile => Path.Combine(TestHost.AppData, "Log", "log.txt");

        // a licence as the server would hand it out, but signed by no key this add-in knows
        private const string Unsigned = "{\"member_nm\":\"anna\",\"system_id\":\"abc\",\"license_dt\":\"20991231\",\"timestamp\":\"{now}\"," +
            "\"check_hash\":\"c2lnbmF0dXJl\",\"language\":\"en\",\"plugin_version\":\"99.0\",\"products\":[{\"name\":\"DCF\",\"version\":\"2.1\"}]}";

        /// <summary>
        /// Writes the licence text with its {now} placeholder replaced by the current Unix time in
        /// seconds, so the stored timestamp is always fresh.
        /// </summary>
        private static void WriteLicense(string json)
        {
            // The License folder may not exist yet in the temporary app data, and WriteAllText
            // does not create folders.
            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFile));
            File.WriteAllText(LicenseFile, json.Replace("{now}", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()));
        }

        /// <summary>
        /// Returns the bodies of the recorded requests whose path equals the given one, in the
        /// order the server received them. Item1 holds the path and Item2 the body.
        /// </summary>
        private static string[] Requests(string path)
        {
            // The list is read under its own lock. ToArray copies the matches before the lock is
            // released, so requests arriving later do not change the result.
            lock (TestHost.Server.Received) return TestHost.Server.Received.Where(r => r.Item1 == path).Select(r => r.Item2).ToArray();
        }

        // runs the message loop (async continuations of the log-in come back on it) until the condition holds
        private static void Pump(Func<bool> until)
        {
            // The timeout does not fail the test. Once 15 seconds pass the loop just stops, and
            // the assertions that follow show what went wrong.
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < 15000) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            // About 200 ms of extra pumping after the condition holds, so continuations queued
            // just behind it also run before the assertions.
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        /// <summary>
        /// Captured when the test instance is built, so it is the context the runner gave the test
        /// thread, which may be null.
        /// </summary>
        private readonly System.Threading.SynchronizationContext _context = System.Threading.SynchronizationContext.Current;

        public void Dispose()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(_context); // LogInBtn_OnClick sets a WinForms one
            File.Delete(LicenseFile);
            // The periodic-check test sets this static flag. It is cleared so it cannot leak into
            // the next test.
            LicenseController.VerificationFailedSilently = false;
            // Recomputes the static auth state with no licence file present, so the next test
            // starts logged out.
            AuthController.CheckAuthStatus();
        }

        [Fact]
        public void InfoAsksToLogInAndVersionCheckPicksLogo()
        {
            // An unsigned licence naming plugin version 99.0.
            WriteLicense(Unsigned);
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel);
            var info = TestHost.Button(addin, "Professional valuation models");

            // Clicks Info and returns the texts of every message box shown during the click.
            var texts = Dialogs.Answer(() => info.StandInClick());

            // An unsigned licence does not count as logged in, so Info asks the user to log in
            // instead of showing licence details.
            Assert.Equal(new[] { "Please log in to show information about your JalmeRia Version." }, texts);
            Assert.False(VersionController.IsCurrentVersion()); // the unsigned licence names plugin 99.0: the warning logo
            // The button still reports an image for its version state.
            Assert.NotNull(info.StandInGetProperty(ADXRibbonControlPropertyType.ctpImage));
            // Without any licence file, the version check falls back to reporting the current
            // version.
            File.Delete(LicenseFile);
            AuthController.CheckAuthStatus();
            Assert.True(VersionController.IsCurrentVersion());
        }

        [Fact]
        public void InfoShowsLicenceWithExpiryWhenLoggedIn()
        {
            // Only the plugin_version field contains "99.0", so this changes nothing else in the
            // licence.
            WriteLicense(Unsigned.Replace("99.0", "1.0")); // a stored licence of this version
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel);
            AuthController.IsLoggedIn = true; // the try begins behind the licence check

            var texts = Dialogs.Answer(() => TestHost.Button(addin, "Professional valuation models").StandInClick());

            // The regex accepts either December 30 or 31 for the stored expiry 20991231 and any
            // weekday name. Nothing after the date is checked.
            Assert.Matches(@"^This add-in is created by JalmeRia\n\nJalmeRia Version 1\.0, licensed to:\n\nUsername: anna\nExpires: \w+day, December 3[01], 2099 ", Assert.Single(texts));
        }

        [Fact]
        public void NewUserLogInIsRefusedAskedAgainAndCancelled()
        {
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel); // no stored licence
            var logIn = TestHost.Button(addin, "Log In");
            // The server's request list is shared across tests, so only requests beyond this count
            // belong to this test.
            int before = Requests("member").Length;

            // the form asks for name and password; after the server's refusal it asks again, and the user cancels
            var asked = new System.Collections.Generic.List<LogInForm>();
            // A WinForms timer ticks on the message loop, which Pump or a modal form keeps
            // running. Every 100 ms it looks for an open log-in form.
            var form = new Timer { Interval = 100 };
            form.Tick += (s, e) =>
            {
                var f = Application.OpenForms.OfType<LogInForm>().FirstOrDefault();
                // Each form instance is handled once, so the same form is never filled twice.
                if (f == null || asked.Contains(f)) return;
                asked.Add(f);
                // The second form appears after the refusal, and closing it acts as the user
                // cancelling.
                if (asked.Count > 1) { f.Close(); return; }
                f.UserTxt.Text = "anna@example.com";
                f.PWTxt.Text = "secret";
                f.LogInButton.PerformClick();
            };
            form.Start();
            // Waits until two forms have been seen and neither is still open.
            var texts = Dialogs.Answer(() => { logIn.StandInClick(); Pump(() => asked.Count == 2 && !Application.OpenForms.OfType<LogInForm>().Any()); });
            form.Dispose();

            Assert.Equal(2, asked.Count);
            Assert.StartsWith("This licence could not be verified for this device.\n\nYour license could not be updated.", Assert.Single(texts));
            // Exactly one member request was sent: the cancelled second form sends nothing.
            Assert.Equal(before + 1, Requests("member").Length);
            // The credentials typed into the first form arrive in the JSON body as member_nm and
            // member_pwd.
            var sent = JObject.Parse(Requests("member").Last());
            Assert.Equal("anna@example.com", (string)sent["member_nm"]);
            Assert.Equal("secret", (string)sent["member_pwd"]);
            Assert.False(AuthController.IsLoggedIn);
            // After the failed log-in the functions group stays hidden.
            Assert.False(TestHost.IsShown(addin, "JalmeRia Functions"));
        }

        [Fact]
        public void PeriodicSilentCheckIsRefusedAndStaysLoggedOut()
        {
            WriteLicense(Unsigned);
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel);
            // Moves the private start-up time back 11 minutes through reflection. The next button
            // click is then expected to send a member request.
            typeof(ThisAddIn).GetField("StartUp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(addin, DateTime.Now.AddMinutes(-11));
            int before = Requests("member").Length;

            // Pumps until the refused silent check sets the flag.
            var texts = Dialogs.Answer(() => { TestHost.Button(addin, "First Sheet").StandInClick(); Pump(() => LicenseController.VerificationFailedSilently); });

            // The failure is silent: no message box is shown.
            Assert.Empty(texts);
            Assert.Equal(before + 1, Requests("member").Length);
            Assert.False(AuthController.IsLoggedIn);
        }

        [Fact]
        public void HelpPaneLoadsHostPageAndKeepsLocalCopy()
        {
            // JALMERIA_API points the connection check and the help page at the local server; mono's WebBrowser
            // has no engine and shows nothing, so the page is checked through its local copy
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel);
            // The local copy of the help page the add-in keeps in app data.
            string copy = Path.Combine(TestHost.AppData, "Help", "ExcelHelpHelp.html");
            var help = TestHost.Button(addin, "Show Help");

            // Opening help shows no message box.
            Assert.Empty(Dialogs.Answer(() => help.StandInClick()));

            // The Help pane has exactly one instance, and it is visible.
            var pane = addin.StandInComponents.OfType<ADXTaskPane>().Single(p => p.Title == "Help").StandInInstances.Single();
            Assert.True(pane.Visible);
            Assert.Single(pane.Control.Controls.OfType<WebBrowser>());
            // The page was fetched exactly once from the local server.
            Assert.Single(Requests("help-excel"));
            Assert.Contains("JalmeRia for excel", File.ReadAllText(copy));

            // offline: the local copy is kept and nothing is fetched
            string api = Environment.GetEnvironmentVariable("JALMERIA_API");
            // Points the API at a local address where nothing answers, so the connection check
            // fails.
            Environment.SetEnvironmentVariable("JALMERIA_API", "http://127.0.0.1:9/");
            // The finally block restores the variable even when the assertion fails, so later
            // tests still reach the test server.
            try { Assert.Empty(Dialogs.Answer(() => help.StandInClick())); }
            finally { Environment.SetEnvironmentVariable("JALMERIA_API", api); }
            // Still one request: the offline click fetched nothing and left the earlier copy in
            // place.
            Assert.Single(Requests("help-excel"));
            Assert.True(File.Exists(copy));
        }

        [Fact]
        public void HelpPaneShowsThePageWhereNoLocalCopyCanBeKept()
        {
            // a folder holds the local copy's name, so the copy cannot be written: the pane still opens, with no error
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel);
            string copy = Path.Combine(TestHost.AppData, "Help", "ExcelHelpHelp.html");
            // Replacing the copy with a folder of the same name makes writing the file fail.
            if (File.Exists(copy)) File.Delete(copy);
            Directory.CreateDirectory(copy);
            try { Assert.Empty(Dialogs.Answer(() => TestHost.Button(addin, "Show Help").StandInClick())); }
            finally { Directory.Delete(copy); }
            Assert.True(addin.StandInComponents.OfType<ADXTaskPane>().Single(p => p.Title == "Help").StandInInstances.Single().Visible);
        }

        [Fact]
        public void WebPaneNavigatesOrReportsMalformedUrl()
        {
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel);

            // "no url" is not a valid address. The pane still opens and reports "OPEN", and it
            // shows a label instead of the browser.
            Assert.Equal("OPEN", addin.OpenWebPane("Models", "no url"));
            var pane = addin.StandInComponents.OfType<ADXTaskPane>().Single(p => p.Title == "JalmeRia").StandInInstances.Single();
            var label = pane.Control.Controls.OfType<Label>().Single();
            Assert.True(pane.Visible);
            Assert.StartsWith("MALFORMED URI!", label.Text);

            // A valid address hides the error label and shows the browser control in its place.
            addin.OpenWebPane("Models", TestHost.Server.Address + "help-excel");
            Assert.False(label.Visible);
            Assert.True(pane.Control.Controls.OfType<WebBrowser>().Single().Visible);
        }

        /// <summary>
        /// Three cases: no file, a signature that does not verify, and a check_hash that is not
        /// valid Base64.
        /// </summary>
        [Theory]
        [InlineData(null)]            // no license.json
        [InlineData(Unsigned)]        // a licence whose signature does not verify
        [InlineData("{\"member_nm\":\"anna\",\"check_hash\":\"not base64!\",\"products\":[{\"name\":\"DCF\",\"version\":\"2.1\"}]}")]
        public void WithoutValidLicenceApiAnswersNoLicence(string license)
        {
            if (license != null) WriteLicense(license);
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel);
            // The total request count, compared after the API calls to show that none of them
            // contacted the server.
            int before = TestHost.Server.Received.Count;

            Assert.False(LicenseController.VerifyLocalLicense());
            Assert.Equal("NO_LICENSE", addin.GetLicenseData());
            Assert.False(addin.IsAddInLicensed());
            Assert.False(addin.IsModelLicensed("DCF"));
            Assert.Equal("NO_LICENSE", addin.GetModelVersion("DCF"));
            // Without a licence both passwords come back as empty strings.
            Assert.Equal("", addin.GetFilePassword());
            Assert.Equal("", addin.GetSheetPassword());

            // CallApi stores its result, and the getters below read it back.
            addin.CallApi("comp_nm", new object[] { "Akzo" });
            Assert.False(addin.GetApiSuccessStatus());
            Assert.Equal("Please log in.", addin.GetApiMessage());
            // Without a licence rows and columns are -1, whereas a refused call on the data API
            // reports 0 rows.
            Assert.Equal(-1, addin.GetApiResponseRows());
            Assert.Equal(-1, addin.GetApiResponseColumns());
            Assert.Equal(new[] { "Please log in." }, addin.GetApiResponseColumnHeaders());
            Assert.Equal(new object[] { "Please log in." }, addin.GetApiResponseRow(0));
            Assert.Equal(before, TestHost.Server.Received.Count);
        }

        [Fact]
        public void DataApiReadsRowsColumnsHeadersAndValues()
        {
            // The constructor sends the request and parses the reply, so the results can be read
            // straight away.
            var api = new CalculationController("comp_list", new object[] { "Chemicals", "Europe" });

            Assert.True(api.IsSuccessStatusCode, api.StatusMessage);
            Assert.Equal(3, api.Rows);
            Assert.Equal(4, api.Columns);
            Assert.Equal(new[] { "name", "industry", "region", "country_iso" }, api.Headers);
            Assert.Equal(new object[] { "Akzo Nobel", "Chemicals", "Europe", "NL" }, api.Values[0]);
            // Values is indexed by row and then by column.
            Assert.Equal("BASF", api.Values[2][0]);

            api = new CalculationController("country_series", new object[] { "NL", "2024-01-01", 3.0, "inflation" });
            Assert.Equal(3, api.Rows);
            // Each row holds a date string and a double value.
            Assert.Equal(new object[] { "2024-03-01", 2.9 }, api.Values[2]);
            Assert.Equal(3, (int)JObject.Parse(Requests("country_series").Last())["period_m"]);

            api = new CalculationController("country_series", new object[] { "NL", "2024-01-01", 2.0, "gdp" }); // whole numbers past 32 bits
            Assert.True(api.IsSuccessStatusCode, api.StatusMessage);
            // 262000000000 is larger than Int32.MaxValue (2147483647), and it still comes back as
            // a double.
            Assert.Equal(new object[] { "2024-02-01", 262000000000.0 }, api.Values[1]);
        }

        /// <summary>
        /// Each case pairs a function name and its parameters with the exact refusal message
        /// expected.
        /// </summary>
        [Theory]
        [InlineData("comp_list", new object[] { "Chemicals" }, "Please provide 2 parameters (industry & region) for this function")]
        [InlineData("comp_list", new object[] { 5, "Europe" }, "The parameter industry must be a text.")]
        [InlineData("country_series", new object[] { "NL", "2024-01-01", 101, "inflation" }, "The parameter period_m must be between 0 and 100.")]
        [InlineData("country_series", new object[] { "NL", "2024-01-01", 1.5, "inflation" }, "The parameter period_m must be a whole number.")]
        [InlineData("comp_nm", new object[] { "Ak" }, "The parameter searchby must be at least 3 characters long.")]
        [InlineData("sector_nm", new object[] { "zzz" }, "There is no data for the requested parameters.")]
        [InlineData("damo_cd", new object[] { "x" }, "The api call provided was not valid.")]
        public void DataApiRefusesWithItsMessage(string name, object[] parameters, string message)
        {
            var api = new CalculationController(name, parameters);

            Assert.False(api.IsSuccessStatusCode);
            Assert.Equal(message, api.StatusMessage);
            // A refused call reports zero rows.
            Assert.Equal(0, api.Rows);
        }

        [Fact]
        public void UsageOfPastDaysIsUploadedAndTodayKept()
        {
            WriteLicense(Unsigned);
            // Usage dates are stored as dd.MM.yyyy. "past" is two days ago.
            string past = DateTime.Now.AddDays(-2).ToString("dd.MM.yyyy"), today = DateTime.Now.ToString("dd.MM.yyyy");
            Directory.CreateDirectory(Path.GetDirectoryName(UsageFile));
            // Seeds one past day with a count of 4.
            File.WriteAllText(UsageFile, "{\"usage_info\":[{\"date\":\"" + past + "\",\"usage\":[{\"name\":\"PushToWordBtn_OnClick\",\"source\":\"Excel\",\"count\":4}]}]}");
            // Clears the static cache through reflection, so the next access reloads the seeded
            // file.
            typeof(UsageController).GetField("UsageData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); // a new session reads the file
            int before = Requests("usage").Length;

            // Starting the add-in uploads the past days.
            var addin = TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel); // start-up sends
            // Records usage for today after the upload.
            UsageController.Add("InfoBtn_OnClick");

            var sent = JObject.Parse(Requests("usage").Last());
            Assert.Equal(before + 1, Requests("usage").Length);
            // The member name in the upload comes from the stored licence, even though it is
            // unsigned.
            Assert.Equal("anna", (string)sent["member_nm"]);
            // Only the past day is uploaded, with its count intact.
            Assert.Equal(new[] { past }, sent["usage_info"].Select(u => (string)u["date"]));
            Assert.Equal(4, (int)sent["usage_info"][0]["usage"][0]["count"]);
            // The file afterwards holds only today's entry, including the Info click recorded
            // after start-up.
            var kept = JObject.Parse(File.ReadAllText(UsageFile))["usage_info"];
            Assert.Equal(new[] { today }, kept.Select(u => (string)u["date"]));
            Assert.Contains(kept[0]["usage"], u => (string)u["name"] == "InfoBtn_OnClick");
        }

        [Fact]
        public void UsageSentOnLogOutIsNotSavedAndSentAgain()
        {
            WriteLicense(Unsigned);
            string past = DateTime.Now.AddDays(-2).ToString("dd.MM.yyyy");
            Directory.CreateDirectory(Path.GetDirectoryName(UsageFile));
            File.WriteAllText(UsageFile, "{\"usage_info\":[{\"date\":\"" + past + "\",\"usage\":[{\"name\":\"X\",\"source\":\"Excel\",\"count\":1}]}]}");
            typeof(UsageController).GetField("UsageData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            // Sends the usage with true as its argument, which the test name calls the log-out
            // send.
            UsageController.Send(true);
            UsageController.Add(IxreLio.Common.Errors.MethodSource.Excel, "InfoBtn_OnClick");

            var kept = JObject.Parse(File.ReadAllText(UsageFile))["usage_info"];
            Assert.DoesNotContain(past, kept.Select(u => (string)u["date"]));
            Assert.Contains(kept[0]["usage"], u => (string)u["name"] == "InfoBtn_OnClick");
        }

        [Fact]
        public void UsageUploadErrorIsLoggedAndOldLogEntriesCleared()
        {
            WriteLicense(Unsigned);
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            // Writes a log entry dated 100 days back.
            File.AppendAllLines(LogFile, new[] { $"{DateTime.Now.AddDays(-100):G}\tExcel\tOld\tSystem.Exception: old" });
            string past = DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy");
            Directory.CreateDirectory(Path.GetDirectoryName(UsageFile));
            File.WriteAllText(UsageFile, "{\"usage_info\":[{\"date\":\"" + past + "\",\"usage\":[{\"name\":\"X\",\"source\":\"Excel\",\"count\":1}]}]}");
            typeof(UsageController).GetField("UsageData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string api = Environment.GetEnvironmentVariable("JALMERIA_API");
            // Nothing listens at this address, so the upload made during start-up fails.
            Environment.SetEnvironmentVariable("JALMERIA_API", "http://127.0.0.1:1/"); // the server cannot be reached
            try { TestHost.Start(new XL.Application(), ADXOfficeHostApp.ohaExcel); }
            finally { Environment.SetEnvironmentVariable("JALMERIA_API", api); }

            string log = File.ReadAllText(LogFile);
            // Start-up removed the old log entry.
            Assert.DoesNotContain("\tOld\t", log);
            // The failed upload was logged under Send.
            Assert.Contains("\tSend\t", log);
            // The past day stays in the file for the next upload.
            Assert.Contains(past, File.ReadAllText(UsageFile)); // kept for the next upload
        }
    }
}
