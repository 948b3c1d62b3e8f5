// Stand-in for Add-in Express (AddinExpress.MSO): the application-event components of Excel, PowerPoint and Word.
using System.ComponentModel;

namespace AddinExpress.MSO
{
    /// <summary>Common part of the app-event components (stand-in's own base class). The module connects the one
    /// matching its host to the host application's OfficeStandIn.IHostEventSource.HostEvent.</summary>
    public abstract class ADXAppEventsBase : Component
    {
        protected ADXAppEventsBase(IContainer container) { container?.Add(this); }

        /// <summary>The host whose events this component carries.</summary>
        public abstract ADXOfficeHostApp StandInHostType { get; }

        /// <summary>Stand-in only: raises the event named as the Office event (e.g. "SheetSelectionChange") with its host object.</summary>
        public void StandInRaise(string eventName, object hostObj) => Handler(eventName)?.Invoke(this, hostObj);

        protected abstract ADXHostActiveObject_EventHandler Handler(string eventName);
    }

    /// <summary>
    /// This stub carries only three Excel events; the Add-in Express Excel events component also
    /// offers many others, such as SheetChange and WorkbookBeforeClose.
    /// </summary>
    public class ADXExcelAppEvents : ADXAppEventsBase
    {
        public ADXExcelAppEvents(IContainer container) : base(container) { }

        public event ADXHostActiveObject_EventHandler SheetSelectionChange;
        public event ADXHostActiveObject_EventHandler SheetActivate;
        public event ADXHostActiveObject_EventHandler WorkbookActivate;

        public override ADXOfficeHostApp StandInHostType => ADXOfficeHostApp.ohaExcel;

        protected override ADXHostActiveObject_EventHandler Handler(string eventName)
        {
            switch (eventName)
            {
                case nameof(SheetSelectionChange): return SheetSelectionChange;
                case nameof(SheetActivate): return SheetActivate;
                case nameof(WorkbookActivate): return WorkbookActivate;
                default: return null;
            }
        }
    }

    public class ADXPowerPointAppEvents : ADXAppEventsBase
    {
        public ADXPowerPointAppEvents(IContainer container) : base(container) { }

        public event ADXHostActiveObject_EventHandler PresentationClose;
        public event ADXHostActiveObject_EventHandler PresentationOpen;
        public event ADXHostActiveObject_EventHandler SlideSelectionChanged;
        public event ADXHostActiveObject_EventHandler WindowSelectionChange;

        public override ADXOfficeHostApp StandInHostType => ADXOfficeHostApp.ohaPowerPoint;

        protected override ADXHostActiveObject_EventHandler Handler(string eventName)
        {
            switch (eventName)
            {
                case nameof(PresentationClose): return PresentationClose;
                case nameof(PresentationOpen): return PresentationOpen;
                case nameof(SlideSelectionChanged): return SlideSelectionChanged;
                case nameof(WindowSelectionChange): return WindowSelectionChange;
                default: return null;
            }
        }
    }

    /// <summary>
    /// Only WindowSelectionChange here; the Add-in Express Word events component also has others,
    /// such as DocumentOpen and DocumentBeforeClose.
    /// </summary>
    public class ADXWordAppEvents : ADXAppEventsBase
    {
        public ADXWordAppEvents(IContainer container) : base(container) { }

        public event ADXHostActiveObject_EventHandler WindowSelectionChange;

        public override ADXOfficeHostApp StandInHostType => ADXOfficeHostApp.ohaWord;

        protected override ADXHostActiveObject_EventHandler Handler(string eventName) =>
            eventName == nameof(WindowSelectionChange) ? WindowSelectionChange : null;
    }
}
