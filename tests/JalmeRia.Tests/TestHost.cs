using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AddinExpress.MSO;
using IxreLio;
using JalmeRiaServer;

namespace JalmeRia.Tests
{
    /// <summary>
    /// What Office and the outside world do for a test: a private application-data folder, the local server stand-in
    /// behind the JALMERIA_API setting, and the add-in loaded into a stand-in host as Add-in Express loads it.
    /// </summary>
    internal static class TestHost
    {
        /// <summary>
        /// A new GUID per run keeps the files of separate or parallel runs apart.
        /// </summary>
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "jalmeria-tests-" + Guid.NewGuid().ToString("N"));
        internal static readonly LocalServer Server;

        /// <summary>
        /// Runs once, before the first use of any member, so both variables are set before Start
        /// creates an add-in.
        /// </summary>
        static TestHost()
        {
            Directory.CreateDirectory(Folder);
            // Settings read from XDG_CONFIG_HOME resolve under the test folder instead of the
            // user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            // Port 0 lets the system pick a free loopback port. The probe stops so LocalServer can
            // bind that port, though another process could take it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new LocalServer(port);
            Environment.SetEnvironmentVariable("JALMERIA_API", Server.Address);
        }

        /// <summary>The add-in's own data folder (%APPDATA%\JalmeRia).</summary>
        internal static string AppData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalmeRia");

        /// <summary>Creates ThisAddIn and starts it in the given stand-in application, as Add-in Express does.</summary>
        internal static ThisAddIn Start(object application, ADXOfficeHostApp hostType)
        {
            var addin = new ThisAddIn();
            // Connect runs before startup, the order Add-in Express uses.
            addin.StandInConnect(application, hostType);
            addin.StandInStartup();
            return addin;
        }

        /// <summary>Whether the ribbon shows the group, as the add-in reports it to Office.</summary>
        internal static bool IsShown(ThisAddIn addin, string groupCaption) =>
            (bool)addin.StandInComponents.OfType<ADXRibbonGroup>().Single(g => g.Caption == groupCaption)
                .StandInGetProperty(ADXRibbonControlPropertyType.ctpVisible);

        /// <summary>The ribbon button with this caption in the current host.</summary>
        internal static ADXRibbonButton Button(ThisAddIn addin, string caption) =>
            addin.StandInComponents.OfType<ADXRibbonButton>().First(b => b.Caption == caption && (b.Ribbons & addin.StandInHostRibbons) != 0);

        /// <summary>Writes a stand-in document (JSON) to a new file and returns its path.</summary>
        internal static string File(string name, string json)
        {
            // Six hex characters keep files apart when the same name is written twice, and the
            // name stays as a suffix, e.g. "3f9a0c-Book.xlsx".
            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N").Substring(0, 6) + "-" + name);
            System.IO.File.WriteAllText(path, json);
            return path;
        }
    }
}
