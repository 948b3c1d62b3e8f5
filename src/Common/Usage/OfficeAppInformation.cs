/*
 * Gathers details about a host Office application through late-bound dynamic calls: its version,
 * build, operating system, and display names for its UI and executable languages, plus the
 * add-in's own version number. The constructor fills the language fields first, then the
 * application fields. Each step catches its own exceptions, so a failing call leaves only that
 * step's fields null.
 */
using System;

namespace IxreLio.Common.Usage
{
    public class OfficeAppInformation
    {
        public string version { get; set; }
        public string build { get; set; }
        public string os { get; set; }
        public string ui_language { get; set; }
        public string exe_language { get; set; }
        public string vv_version { get; set; }

        public OfficeAppInformation(dynamic officeApp)
        {
            // A null host returns before anything is filled, so vv_version stays null as well.
            if (officeApp == null) return;
            FillLanguageIds(officeApp);
            FillAppInformation(officeApp);
            this.vv_version = Version.VersionController.GetCurrentVersionNumber();
        }

        private void FillAppInformation(dynamic officeApp)
        {
            try
            {
                this.version = officeApp.Version;
                this.os = officeApp.OperatingSystem;
                this.build = Convert.ToString(officeApp.Build);
            }
            catch { }
        }

        private void FillLanguageIds(dynamic officeApp)
        {
            try
            {
                var languageSettings = officeApp.LanguageSettings;
                if (languageSettings == null) return;
                // The host returns Windows language ids (LCIDs). CultureInfo(int) throws for an id
                // it does not know, and the catch below handles that.
                int uiId = languageSettings.LanguageId[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI];
                int exeId = languageSettings.LanguageId[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDExeMode];
                // ui_language is set before the exe culture is built, so a bad exe id can leave
                // ui_language set and exe_language null.
                this.ui_language = GetLanguageFromCulture(new System.Globalization.CultureInfo(uiId));
                this.exe_language = GetLanguageFromCulture(new System.Globalization.CultureInfo(exeId));
            }
            catch
            {
            }
        }

        private string GetLanguageFromCulture(System.Globalization.CultureInfo culture)
        {
            if (culture == null) return null;
            // For id 1033 this gives a name such as "English (United States) (en-US)", with
            // DisplayName localized to the .NET UI culture.
            return culture.DisplayName + " (" + culture.Name + ")";
        }
    }
}
