// Stand-in for the Office host programs: how a stand-in application reports its application events
// (selection change, sheet activation, document open/close) to the Add-in Express stand-in.
using System;

namespace OfficeStandIn
{
    public interface IHostEventSource
    {
        /// <summary>Raised with the Office event name (e.g. "SheetSelectionChange", "WindowSelectionChange") and its host object.</summary>
        event Action<string, object> HostEvent;
    }
}
