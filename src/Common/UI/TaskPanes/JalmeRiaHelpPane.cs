/*
 * Shows the help page for the host Office application in an embedded browser. UpdateSource picks
 * Word, Excel or PowerPoint help from the host type. When a test request succeeds it loads the
 * online page and saves a copy to the local help file; otherwise it shows that saved file. The
 * browser exists only after OnAfterCreate, so UpdateSource must not be called before it.
 */
using System;
using System.Management;
using System.Net;
using System.Security.Principal;
using System.Windows.Forms;
using IxreLio.Common.LocalStorage;
using IxreLio.Properties;
using Control = System.Windows.Forms.Control;
using Timer = System.Timers.Timer;

namespace IxreLio.Common.UI.TaskPanes
{
    public class JalmeRiaHelpPane : JalmeRiaTaskPane
    {
        private WebBrowser Browser { get; set; }
        /// <summary>
        /// The base constructor sets the title and an initial width of 850.
        /// </summary>
        public JalmeRiaHelpPane() : base("JalmeRia Help", 850)
        {
        }
        protected internal override void OnAfterCreate()
        {
            base.OnAfterCreate();
            Browser = new WebBrowser {Dock = DockStyle.Fill};
            this.Controls.Add(Browser);
        }

        /// <summary>
        /// Maps each help location to the page suffix appended to the API base resource. Any other
        /// location leaves page null, which string concatenation treats as empty, so the address
        /// ends in "help-".
        /// </summary>
        private string GetHelpUri(StorageLocation s)
        {
            string page = null;
            switch (s)
            {
                case StorageLocation.ExcelHelp:
                    page = "excel";
                    break;
                case StorageLocation.PPHelp:
                    page = "powerpoint";
                    break;
                case StorageLocation.WordHelp:
                    page = "word";
                    break;
            }

            return Resources.API + "help-" + page;
        }

        /// <summary>
        /// Any exception while opening the URL in the JALMERIA_API environment variable, or a fixed
        /// public address when it is unset, counts as offline. The stream is closed at once.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    using (client.OpenRead(Environment.GetEnvironmentVariable("JALMERIA_API") ?? "http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any host other than Word, Excel or PowerPoint falls back to the Excel help.
        /// </summary>
        private StorageLocation GetStorageLocationForHost()
        {
            switch (ThisAddIn.Instance.HostType)
            {
                case AddinExpress.MSO.ADXOfficeHostApp.ohaWord:
                    return StorageLocation.WordHelp;
                case AddinExpress.MSO.ADXOfficeHostApp.ohaExcel:
                    return StorageLocation.ExcelHelp;
                case AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint:
                    return StorageLocation.PPHelp;
            }

            return StorageLocation.ExcelHelp;
        }
        internal void UpdateSource()
        {
            StorageLocation target = GetStorageLocationForHost();
            if (CheckForInternetConnection())
            {
                Uri uri = new Uri(GetHelpUri(target));
                Browser.Url = uri;

                //Update local cache
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        // Overwrites the cached help file for the same host, so the offline branch
                        // later shows the last page downloaded.
                        client.DownloadFile(uri, LocalStorageController.GetFilePath(target));
                    }
                    catch
                    {
                        // the connection dropped or the cache folder cannot be had: no copy is kept this time
                    }
                }
            }
            else
            {
                // Uses the same path that the online branch writes its copy to.
                Browser.Url = new Uri("file:///" + LocalStorageController.GetFilePath(target));
            }

            Browser.Refresh();
        }
    }
}
