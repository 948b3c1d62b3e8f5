// Stand-in for Add-in Express (AddinExpress.MSO): the custom task panes and their per-window instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public class ADXTaskPane : Component
    {
        private static readonly object NoWindow = new object();
        private readonly Dictionary<object, ADXCustomTaskPaneInstance> instances = new Dictionary<object, ADXCustomTaskPaneInstance>();

        public ADXTaskPane(IContainer container) { container?.Add(this); }

        /// <summary>Full name of the UserControl class shown in the pane.</summary>
        public string ControlProgID { get; set; }
        public string Title { get; set; }
        public int Width { get; set; }
        /// <summary>Whether a new instance is shown when created.</summary>
        public bool Visible { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; } = ADXOfficeHostApp.ohaExcel | ADXOfficeHostApp.ohaWord | ADXOfficeHostApp.ohaPowerPoint;

        internal ADXAddinModule Module { get; set; }
        private ADXAddinModule Owner => Module ?? ADXAddinModule.CurrentInstance;

        /// <summary>The pane's instance in a host window (its control is created on first use); null where the host is not supported.</summary>
        public ADXCustomTaskPaneInstance this[object window]
        {
            get
            {
                var module = Owner;
                if (module != null && module.HostType != 0 && (SupportedApps & module.HostType) == 0) return null;
                var key = window ?? NoWindow;
                if (instances.TryGetValue(key, out var instance)) return instance;

                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ControlProgID, false)).FirstOrDefault(t => t != null)
                    ?? throw new InvalidOperationException("Task pane control not found: " + ControlProgID);
                var control = (Control)Activator.CreateInstance(type);
                instances[key] = instance = new ADXCustomTaskPaneInstance(this, window, control);
                module?.RaiseTaskPaneAfterCreate(this, instance, control);
                instance.Visible = Visible;
                return instance;
            }
        }

        /// <summary>Stand-in only: the instances created so far (one per host window).</summary>
        public IEnumerable<ADXCustomTaskPaneInstance> StandInInstances => instances.Values;

        internal void RemoveInstances()
        {
            foreach (var instance in instances.Values.ToList())
            {
                instance.Visible = false;
                instance.Control.Dispose();
            }
            instances.Clear();
        }

        public class ADXCustomTaskPaneInstance
        {
            private bool visible;

            internal ADXCustomTaskPaneInstance(ADXTaskPane taskPane, object window, Control control)
            {
                TaskPane = taskPane;
                Window = window;
                Control = control;
            }

            /// <summary>Stand-in only: the pane this instance belongs to (Title, Width) and the host window it is docked in.</summary>
            public ADXTaskPane TaskPane { get; }
            public object Window { get; }
            public Control Control { get; }

            /// <summary>Showing or hiding raises the module's StandInPaneVisibleChanged, from which the host docks the control.</summary>
            public bool Visible
            {
                get => visible;
                set
                {
                    if (visible == value) return;
                    visible = value;
                    TaskPane.Owner?.RaisePaneVisibleChanged(this);
                }
            }
        }
    }

    public class ADXTaskPanes : CollectionBase
    {
        private readonly ADXAddinModule module;

        public ADXTaskPanes(ADXAddinModule module) { this.module = module; }

        public ADXTaskPane this[int index] => (ADXTaskPane)List[index];

        public int Add(ADXTaskPane pane)
        {
            pane.Module = module;
            return List.Add(pane);
        }
    }
}
