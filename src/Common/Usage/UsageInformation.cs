/*
 * Collects per-day counts of method use and of errors, along with system and licence details, in
 * objects that Newtonsoft turns into JSON. UsageData holds the licence fields and one
 * UsageInformation per calendar day. UsageData.Add finds that day's entry by its date string or
 * creates one. The day entry counts successes in UsedFormula items and failures in
 * ErrorInformation items, and merges each by method name. The copy constructor and
 * ClearAllButCurrentDay split a record by day: the copy keeps past days, and the clear keeps only
 * today.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using IxreLio.Common.Errors;

namespace IxreLio.Common.Usage
{
    internal class UsageData
    {
        /// <summary>
        /// The property names are written as they stand as JSON field names, so renaming one
        /// changes the output.
        /// </summary>
        public string member_nm { get; set; }
        public string check_hash { get; set; }
        public List<UsageInformation> usage_info { get; set; }
        public List<ErrorInformation> errors { get; set; }

        public UsageData() { }

        /// <summary>
        /// Copies the licence fields and only the day entries not dated today. The copy shares
        /// those entry objects with the source, and its errors list stays null. other.usage_info
        /// must not be null.
        /// </summary>
        internal UsageData(UsageData other)
        {
            member_nm = other.member_nm;
            check_hash = other.check_hash;

            usage_info = new List<UsageInformation>();
            DateTime today = DateTime.Now;
            foreach(var info in other.usage_info)
            {
                if (!info.IsSameDate(today)) { usage_info.Add(info); }
            }
        }

        public void Add(DateTime date, string name, MethodSource source, Exception e = null, bool hardError = false)
        {
            if (usage_info == null) { usage_info = new List<UsageInformation>(); }
            // Matching by formatted date keeps at most one entry per day, as long as entries are
            // added only through this method.
            foreach (var info in usage_info)
            {
                if (info.IsSameDate(date))
                {
                    info.Add(name, source, e, hardError);
                    return;
                }
            }
            usage_info.Add(new UsageInformation(date, name, source, e, hardError));
        }

        internal void ClearAllButCurrentDay()
        {
            var today = DateTime.Now;
            // usage_info must not be null here; unlike Add, this method does not create the list.
            usage_info.RemoveAll(t => !t.IsSameDate(today));
        }

        internal void UpdateLicenseData(Licensing.License.LicenseData license)
        {
            check_hash = license.check_hash;
            member_nm = license.member_nm;
        }
    }

    internal class UsageInformation
    {
        /// <summary>
        /// Any two times on the same day format to the same string, so a day comparison is a plain
        /// string comparison.
        /// </summary>
        internal const string DateStringFormat = "dd.MM.yyyy";

        public string date { get; set; }
        public List<UsedFormula> usage { get; set; }
        public List<ErrorInformation> errors { get; set; }
        public UsageSystemInformation system { get; set; }

        /// <summary>
        /// Newtonsoft uses this public parameterless constructor when it reads JSON. system is
        /// filled here, and it is replaced if the JSON contains a system value.
        /// </summary>
        public UsageInformation()
        {
            system = UsageSystemProvider.Instance;
        }
        internal UsageInformation(DateTime time, string name, MethodSource source, Exception e, bool isHardError)
        {
            // This constructor never sets system itself; the Add call below fills it from the
            // provider while it is null.
            SetDate(time);
            Add(name, source, e, isHardError);
        }

        internal bool IsSameDate(DateTime time)
        {
            // date must already be set, or this call throws on null.
            return date.Equals(time.ToString(DateStringFormat));
        }

        private void SetDate(DateTime time) { date = time.ToString(DateStringFormat); }

        internal void Add(string name, MethodSource source, Exception e, bool isHardError)
        {
            if (system == null) { system = UsageSystemProvider.Instance; }
            // A null exception records a success; anything else records an error. Both lists match
            // by name only, so one name used from two sources, or two different exceptions in one
            // method, share a single entry. For example, two successful calls with the name "SUM"
            // give one UsedFormula whose count is 2.
            if (e == null)
            {
                if (usage == null) { usage = new List<UsedFormula>(); }
                foreach(var formula in usage)
                {
                    if (formula.name.Equals(name))
                    {
                        formula.Increment();
                        return;
                    }
                }
                usage.Add(new UsedFormula(name, source));
            }
            else
            {
                if (errors == null) { errors = new List<ErrorInformation>(); }
                //increment the count if the error already exists a.x. same exception on same method
                foreach (var err in errors)
                {
                    if (err.name.Equals(name))
                    {
                        err.Add(e, isHardError);
                        return;
                    }
                }
                errors.Add(new ErrorInformation(name, source, e, isHardError));
            }
        }
    }
        internal class UsageSystemInformation
        {
            public string os_summary { get; set; }
            public string os_name { get; set; }
            public string os_build { get; set; }
            public string os_update_build_revision { get; set; }
            public string os_version { get; set; }
            public string os_memory { get; set; }

            public string locale { get; set; }
            public string keyboard_layout { get; set; }
            public string thousands_separator { get; set; }
            public string decimal_separator { get; set; }


            public UsageSystemInformation()
            {
                SetOsMemory();
                SetOsVersion();
                SetLocale();
            }

            public void SetLocale()
            {
                var uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
                var culture = System.Globalization.CultureInfo.CurrentCulture;

                locale = uiCulture.DisplayName + " (" + uiCulture.Name + ")";
                keyboard_layout = culture.DisplayName + " (" + culture.Name + ")";
                // The separators are wrapped in single quotes, so a blank separator such as a
                // space still shows in the output.
                thousands_separator = "'" + culture.NumberFormat.NumberGroupSeparator + "'";
                decimal_separator = "'" + culture.NumberFormat.NumberDecimalSeparator + "'";
            }

            private void SetOsVersion()
            {
                // Reads the version fields from the local machine's registry. Any value that is
                // missing leaves its field null.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
                {
                    try
                    {
                        // This return leaves the whole method, so os_summary stays unset when the
                        // key is missing or empty. If an exception is caught below, execution
                        // continues and os_summary is still set.
                        if (key == null || key.ValueCount == 0) { return; }

                        object currentVersion = key.GetValue("CurrentVersion");
                        object currentBuild = key.GetValue("CurrentBuild");
                        object buildRevision = key.GetValue("UBR");
                        object productName = key.GetValue("ProductName");

                        if (currentVersion != null) { os_version = currentVersion.ToString(); }
                        if (currentBuild != null) { os_build = currentBuild.ToString(); }
                        if (buildRevision != null) { os_update_build_revision = buildRevision.ToString(); }
                        if (productName != null) { os_name = productName.ToString(); }
                    }
                    catch { } //failsafe
                }
                os_summary = System.Environment.OSVersion.VersionString;
            }
            private void SetOsMemory()
            {
                // Records whether the operating system is 64-bit or 32-bit.
                os_memory = 
                    System.Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
            }
        }

        internal class UsedFormula
    {
        public string name { get; set; } = "";
        public string source { get; set; } = "";
        public int count { get; set; } = 1;
        public OfficeAppInformation app_info { get; set; }

        public UsedFormula() { }
        internal UsedFormula(string methodName, MethodSource methodSource)
        {
            // Stores the enum member's name as text; a value that has no name gives null.
            source = Enum.GetName(typeof(MethodSource), methodSource);
            name = methodName;
            // count starts at 1 through its initialiser, so this creation counts as the first use.
            app_info = ThisAddIn.Instance.OfficeAppInformation;
        }

        public void Increment()
        {
            // An entry read back from JSON may lack app_info; the next increment fills it in.
            if (app_info == null) { app_info = ThisAddIn.Instance.OfficeAppInformation; }
            count++;
        }
    }
}
