using System;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace IxreLio.Common.UI.TaskPanes
{
    /// <summary>
    /// Helpers around Add-in Express task panes. Every call resolves the pane instance for the
    /// host's active window.
    /// </summary>
    public static class TaskPaneController
    {
        /// <summary>
        /// Is the pane registered under taskPane's ProgID closed
        /// </summary>
        public static  bool IsPaneClosed(ADXTaskPane taskPane)
        {
            
                // ActiveWindow is a COM object. It is released in finally so no call leaves a
                // reference on the host window.
                dynamic window = ThisAddIn.Instance.HostApplication?.ActiveWindow;
                try
                {
                    ADXTaskPane.ADXCustomTaskPaneInstance pane = taskPane[window];
                    // A pane never created for this window counts as closed.
                    return pane == null || !pane.Visible;
                }
                finally
                {
                    if (window != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(window);
                }
            
        }

        /// <summary>
        /// Applies withControl to the taskpanes usercontrol. You can specifiy whether to show the pane after action was done
        /// by setting doNotShowAfterwards. You can force showing before the action was done by setting showImmediatly
        /// Accepts an action to be applied to the usercontrol before anything else is done
        /// </summary>
        public static void WithTaskPane<T>(ADXTaskPane taskPane, Action<T> withControl, bool doNotShowAfterwards = false,
            bool showImmediatly = false, Action<T> beforeShowing = null)
            where T : UserControl
        {
            // Null if the active window has no instance of the pane or its control is not a T.
            var pane = GetTaskPaneControl<T>(taskPane);
            beforeShowing?.Invoke(pane);
            // With showImmediatly the pane is shown before withControl runs, and the show
            // afterwards is skipped.
            if (showImmediatly) ToggleTaskPane(taskPane);

            withControl(pane);
            if (doNotShowAfterwards || showImmediatly) return;
            ToggleTaskPane(taskPane);
        }


        /// <summary>
        /// Obtains the taskpanes usercontrol in the active window
        /// </summary>
        private static T GetTaskPaneControl<T>(ADXTaskPane taskPane) where T : UserControl
        {
            dynamic window = ThisAddIn.Instance.HostApplication?.ActiveWindow;
            try
            {
                return taskPane[window]?.Control as T;
            }
            finally
            {
                if (window != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(window);
            }
        }

        /// <summary>
        /// Hides all taskpanes 
        /// </summary>
        /// <param name="except">ProgID of the pane to leave as it is</param>
        public static void HideAllTaskPanes(string except = null)
        {
            dynamic window = ThisAddIn.Instance.HostApplication?.ActiveWindow;
            try
            {
                // A failure on one pane is swallowed so the remaining panes still get hidden.
                foreach (ADXTaskPane pane in ThisAddIn.Instance.TaskPanes)
                {
                    try
                    {
                        if (pane[window] == null) continue;
                        if (!pane[window].Visible) continue;

                        // Only an exact, case-sensitive ProgID match is left alone. A null or
                        // empty except hides every visible pane.
                        if (!string.IsNullOrEmpty(except) && pane.ControlProgID.Equals(except))
                        {
                            continue;
                        }

                        pane[window].Visible = false;
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            finally
            {
                if (window != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(window);
            }
        }

        /// <summary>
        /// Toggles the selcted taskpane
        /// </summary>
        public static void ToggleTaskPane(ADXTaskPane taskPane, bool show = true)
        {
            // Hide all others.
            HideAllTaskPanes(taskPane.ControlProgID);

            // Other panes were hidden even when show is false, so at most this pane stays open.
            dynamic window = ThisAddIn.Instance.HostApplication?.ActiveWindow;
            try
            {
                if (taskPane[window] == null) return;

                // Visible is written only when it differs, so the host gets no redundant show or
                // hide.
                if (taskPane[window].Visible != show)
                {
                    taskPane[window].Visible = show;
                }
            }
            finally
            {
                if (window != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(window);
            }
        }
    }
}
