// Stand-in for the Office host programs: the running-object table that answers GetActiveObject("Excel.Application") etc.
using System.Collections.Generic;

namespace OfficeStandIn
{
    public static class RunningApplications
    {
        private static readonly Dictionary<string, object> Apps = new Dictionary<string, object>();

        /// <summary>progId as in COMNames: "Excel.Application", "PowerPoint.Application", "Word.Application".</summary>
        public static void Register(string progId, object app) { lock (Apps) Apps[progId] = app; }
        public static void Unregister(string progId) { lock (Apps) Apps.Remove(progId); }
        public static object Get(string progId) { lock (Apps) return Apps.TryGetValue(progId, out var a) ? a : null; }
    }
}
