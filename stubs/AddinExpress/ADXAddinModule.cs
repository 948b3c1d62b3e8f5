// Stand-in for Add-in Express (AddinExpress.MSO): the add-in module that the Office host loads.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using OfficeStandIn;

namespace AddinExpress.MSO
{
    /// <summary>
    /// The add-in module. Here the host program (examples/OfficeHost) or a test does Office's part through the
    /// StandIn* members: StandInConnect, StandInStartup, StandInKeyDown, StandInShutdown, StandInComponents.
    /// </summary>
    public class ADXAddinModule : Component
    {
        private static readonly string[] OfficeApps = { "Excel", "PowerPoint", "Word" };
        private IContainer container;
        private IHostEventSource eventSource;

        public ADXAddinModule()
        {
            CurrentInstance = this;
            TaskPanes = new ADXTaskPanes(this);
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        /// <summary>The Office application the add-in is loaded in.</summary>
        public dynamic HostApplication { get; private set; }
        public ADXOfficeHostApp HostType { get; private set; }
        public string AddinName { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        /// <summary>When set, key presses in the host raise OnKeyDown.</summary>
        public bool HandleShortcuts { get; set; }
        public ADXTaskPanes TaskPanes { get; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinBeginShutdown;
        public event ADXTaskPaneAfterCreate_EventHandler OnTaskPaneAfterCreate;
        /// <summary>A key pressed in the host (only with HandleShortcuts); set e.Handled to keep it from the host.</summary>
        public event ADXKeyDown_EventHandler OnKeyDown;

        /// <summary>Stand-in only: a task pane instance was shown or hidden; the host docks or undocks instance.Control.</summary>
        public event Action<ADXTaskPane.ADXCustomTaskPaneInstance> StandInPaneVisibleChanged;

        /// <summary>The container holding the module's components (ribbon controls, app events, task panes).</summary>
        public virtual IContainer GetContainer() => container ??= new Container();

        /// <summary>Removes what the add-in put into the host: its task pane instances.</summary>
        public virtual void UninstallControls()
        {
            foreach (ADXTaskPane pane in TaskPanes) pane.RemoveInstances();
        }

        /// <summary>Registers the add-in with the Office applications (load at start-up).</summary>
        public static void ADXRegister(Type t)
        {
            foreach (var app in OfficeApps)
                using (var key = Registry.CurrentUser.CreateSubKey(AddinKey(app, t)))
                {
                    key.SetValue("FriendlyName", ProgId(t));
                    key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                }
        }

        public static void ADXUnregister(Type t)
        {
            foreach (var app in OfficeApps) Registry.CurrentUser.DeleteSubKeyTree(AddinKey(app, t), false);
        }

        private static string ProgId(Type t) => (Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute)) as ProgIdAttribute)?.Value ?? t.FullName;
        private static string AddinKey(string app, Type t) => $@"Software\Microsoft\Office\{app}\Addins\{ProgId(t)}";

        /// <summary>Runs a built-in Office command by its idMso (e.g. "Undo"): the host application's method of that name, if it has one.</summary>
        public void RibbonControlExecute(string idMso)
        {
            object app = HostApplication;
            if (app == null) return;
            var type = app.GetType();
            var method = new[] { type }.Concat(type.GetInterfaces())
                .Select(t => t.GetMethod(idMso, Type.EmptyTypes)).FirstOrDefault(m => m != null);
            method?.Invoke(app, null);
        }

        internal void RaiseTaskPaneAfterCreate(ADXTaskPane pane, ADXTaskPane.ADXCustomTaskPaneInstance instance, object control) =>
            OnTaskPaneAfterCreate?.Invoke(pane, instance, control);

        internal void RaisePaneVisibleChanged(ADXTaskPane.ADXCustomTaskPaneInstance instance) => StandInPaneVisibleChanged?.Invoke(instance);

        // ---- Stand-in only: Office's part, called by the host program and tests ----

        /// <summary>Stand-in only: loads the module into hostApplication; connects the app-event component of
        /// hostType in the container to the application's IHostEventSource.HostEvent.</summary>
        public void StandInConnect(object hostApplication, ADXOfficeHostApp hostType)
        {
            StandInDisconnect();
            HostApplication = hostApplication;
            HostType = hostType;
            CurrentInstance = this;
            eventSource = hostApplication as IHostEventSource;
            if (eventSource != null) eventSource.HostEvent += OnHostEvent;
        }

        /// <summary>Stand-in only: raises AddinInitialize, then shows the panes marked Visible in the active window.</summary>
        public void StandInStartup()
        {
            AddinInitialize?.Invoke(this, EventArgs.Empty);
            foreach (ADXTaskPane pane in TaskPanes)
                if (pane.Visible) _ = pane[HostApplication?.ActiveWindow];
        }

        /// <summary>Stand-in only: raises AddinBeginShutdown and stops the host events.</summary>
        public void StandInShutdown()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
            StandInDisconnect();
        }

        /// <summary>Stand-in only: a key pressed in the host; raises OnKeyDown when HandleShortcuts is set. Returns e.Handled.</summary>
        public bool StandInKeyDown(Keys keyData)
        {
            if (!HandleShortcuts) return false;
            var e = new ADXKeyDownEventArgs(keyData);
            OnKeyDown?.Invoke(this, e);
            return e.Handled;
        }

        /// <summary>Stand-in only: the components the module created (ADXRibbonTab, ADXRibbonContextMenu, their
        /// Controls, ADXTaskPane, app events); the host draws those whose Ribbons include StandInHostRibbons.</summary>
        public IEnumerable<IComponent> StandInComponents => GetContainer().Components.Cast<IComponent>();

        /// <summary>Stand-in only: the ribbon of the host application.</summary>
        public ADXRibbons StandInHostRibbons =>
            (HostType.HasFlag(ADXOfficeHostApp.ohaExcel) ? ADXRibbons.wbWorkbook : 0)
            | (HostType.HasFlag(ADXOfficeHostApp.ohaWord) ? ADXRibbons.wdDocument : 0)
            | (HostType.HasFlag(ADXOfficeHostApp.ohaPowerPoint) ? ADXRibbons.ppPresentation : 0);

        private void StandInDisconnect()
        {
            if (eventSource != null) eventSource.HostEvent -= OnHostEvent;
            eventSource = null;
        }

        private void OnHostEvent(string eventName, object hostObj)
        {
            foreach (var events in StandInComponents.OfType<ADXAppEventsBase>().Where(c => c.StandInHostType == HostType).ToList())
                events.StandInRaise(eventName, hostObj);
        }
    }
}
