using System;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace IxreLio.Common.UI.TaskPanes
{
    public static class TaskPaneController
    {
        /// <summary>
        /// Is the pane registered under t ProgID closed
        /// </summary>
        public static  bool IsPaneClosed(ADXTaskPane t)
        {
            
                dynamic application = ThisAddIn.Instance.HostApplication?.ActiveWindow;
                try
                {
                    ADXTaskPane.ADXCustomTaskPaneInstance pane = t[application];
                    return pane == null || !pane.Visible;
                }
                finally
                {
                    if (application != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
                }
            
        }

        /// <summary>
        /// Applies withControl to the taskpanes usercontrol. You can specifiy whether to show the pane after action was done
        /// by setting doNotShowAfterwards. You can force showing before the action was done by setting showImmediatly
        /// Accepts an action to be applied to the usercontrol before anything else is done
        /// </summary>
        public static void WithTaskPane<T>(ADXTaskPane t, Action<T> withControl, bool doNotShowAfterwards = false,
            bool showImmediatly = false, Action<T> beforeShowing = null)
            where T : UserControl
        {
            var pane = GetTaskPaneControl<T>(t);
            beforeShowing?.Invoke(pane);
            if (showImmediatly) ToggleTaskPane(t);

            withControl(pane);
            if (doNotShowAfterwards || showImmediatly) return;
            ToggleTaskPane(t);
        }


        /// <summary>
        /// Obtains the taskpanes usercontrol in the active window
        /// </summary>
        private static T GetTaskPaneControl<T>(ADXTaskPane t) where T : UserControl
        {
            dynamic application = ThisAddIn.Instance.HostApplication?.ActiveWindow;
            try
            {
                return t[application]?.Control as T;
            }
            finally
            {
                if (application != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
            }
        }

        /// <summary>
        /// Hides all taskpanes 
        /// </summary>
        /// <param name="except">ProgID of the pane to leave as it is</param>
        public static void HideAllTaskPanes(string except = null)
        {
            dynamic application = ThisAddIn.Instance.HostApplication?.ActiveWindow;
            try
            {
                foreach (ADXTaskPane pane in ThisAddIn.Instance.TaskPanes)
                {
                    try
                    {
                        if (pane[application] == null) continue;
                        if (!pane[application].Visible) continue;

                        if (!string.IsNullOrEmpty(except) && pane.ControlProgID.Equals(except))
                        {
                            continue;
                        }

                        pane[application].Visible = false;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            finally
            {
                if (application != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
            }
        }

        /// <summary>
        /// Toggles the selcted taskpane
        /// </summary>
        public static void ToggleTaskPane(ADXTaskPane t, bool show = true)
        {
            // Hide all others.
            HideAllTaskPanes(t.ControlProgID);

            dynamic application = ThisAddIn.Instance.HostApplication?.ActiveWindow;
            try
            {
                if (t[application] == null) return;

                if (t[application].Visible != show)
                {
                    t[application].Visible = show;
                }
            }
            finally
            {
                if (application != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
            }
        }
    }
}
