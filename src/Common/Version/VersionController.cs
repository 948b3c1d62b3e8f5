/*
 * Compares the add-in's assembly version with the plugin version named in the current license data
 * and shows an update message. Both sides are normalized to four parts, so a missing build or
 * revision counts as zero.
 */
using System.Windows.Forms;
using IxreLio.Common.Licensing.License;

namespace IxreLio.Common.Version
{
    internal static class VersionController
    {
        /// <summary>
        /// The version of this add-in (the assembly version)
        /// </summary>
        internal static string GetCurrentVersionNumber()
        {
            return GetCurrentVersion().ToString();
        }

        /// <summary>
        /// True unless the license data received from the server names a newer plugin version
        /// </summary>
        internal static bool IsCurrentVersion()
        {
            var latest = GetLatestVersion();
            // A missing license or an unparsable version string counts as current, so no update is
            // reported.
            return latest == null || Normalize(GetCurrentVersion()) >= latest;
        }

        internal static void ShowUpdateText()
        {
            MessageBox.Show($"A new version of JalmeRia is available: {GetLatestVersion()}\nYou are using version {GetCurrentVersionNumber()}.\n\n" +
                $"Please download the latest version from our website:\n{(global::IxreLio.Properties.Resources.Website)}",
                "JalmeRia Update available", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static System.Version GetCurrentVersion()
        {
            return typeof(VersionController).Assembly.GetName().Version;
        }

        private static System.Version GetLatestVersion()
        {
            var latest = LicenseController.CurrentLicense?.plugin_version;
            return System.Version.TryParse(latest?.Trim().TrimStart('v', 'V'), out var v) ? Normalize(v) : null;
        }

        // compare "3.1" and "3.1.0.0" as equal
        private static System.Version Normalize(System.Version v)
        {
            // System.Version reports -1 for missing parts, which would rank 3.1 below 3.1.0.0.
            return new System.Version(v.Major, v.Minor, v.Build < 0 ? 0 : v.Build, v.Revision < 0 ? 0 : v.Revision);
        }
    }
}
