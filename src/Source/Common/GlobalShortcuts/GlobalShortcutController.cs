/*
 * Runs Excel keyboard shortcuts for the add-in. SetHook attaches one static handler to the add-in
 * module's OnKeyDown, but only when the host is Excel and no hook is held yet; ReleaseHook
 * detaches it. On each key press the handler does nothing unless the user is logged in. Otherwise
 * it maps Ctrl+Shift+S/D/Q/H and Ctrl+Alt+Home/End to an action and a usage name, marks the key
 * handled, records usage and runs the action. An exception from usage recording or the action is
 * logged under that name and not passed back to the host.
 */
using System;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxreLio.Common.Errors;
using IxreLio.Common.Licensing.License;
using IxreLio.Common.Usage;
using IxreLio.Excel.Shortcuts;
using IxreLio.Excel.Tracing.DependantsPrecendents;

namespace IxreLio.Source.Common.GlobalShortcuts
{
    /// <summary>
    /// Keyboard shortcuts of the Excel ribbon's Shortcuts group (see the buttons' SuperTips)
    /// </summary>
    internal static class GlobalShortcutController
    {
        /// <summary>
        /// Non-null means the hook is set: it keeps SetHook from subscribing twice and tells
        /// ReleaseHook which module to detach from.
        /// </summary>
        private static ThisAddIn _module;

        internal static void SetHook()
        {
            var module = ThisAddIn.Instance;
            if (module == null || module.HostType != ADXOfficeHostApp.ohaExcel || _module != null) return;

            _module = module;
            _module.OnKeyDown += Module_OnKeyDown;
        }

        internal static void ReleaseHook()
        {
            if (_module == null) return;

            _module.OnKeyDown -= Module_OnKeyDown;
            _module = null;
        }

        private static void Module_OnKeyDown(object sender, ADXKeyDownEventArgs e)
        {
            // licensed feature, like the ribbon group
            if (!AuthController.IsLoggedIn) return;

            var action = GetAction(e, out string name);
            if (action == null) return;

            // Handled is set before the action runs, so the key is kept from the host even when
            // the action throws.
            e.Handled = true;

            try
            {
                UsageController.Add(function: name);
                action();
            }
            catch (Exception exc)
            {
                ErrorLogger.LogError(exc, true, name);
            }
        }

        private static Action GetAction(ADXKeyDownEventArgs e, out string name)
        {
            name = null;

            // The modifier checks are exact: Ctrl+Shift+Alt+S matches neither branch, gives null
            // and leaves the key to Excel.
            if (e.Control && e.Shift && !e.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.S:
                        name = "Shortcut_Precedents";
                        return () => DPController.SetUpCellConnections(ConnectionType.Precedents);
                    case Keys.D:
                        name = "Shortcut_Dependants";
                        return () => DPController.SetUpCellConnections(ConnectionType.Dependants);
                    case Keys.Q:
                        name = "Shortcut_Iterate";
                        return DPController.Iterate;
                    case Keys.H:
                        name = "Shortcut_GoToSourceCell";
                        return DPController.GoToSourceCell;
                }
            }
            else if (e.Control && e.Alt && !e.Shift)
            {
                switch (e.KeyCode)
                {
                    case Keys.Home:
                        name = "Shortcut_FirstSheet";
                        return () => ExcelShortcutController.GoToSheet(GoToSheetType.First);
                    case Keys.End:
                        name = "Shortcut_LastSheet";
                        return () => ExcelShortcutController.GoToSheet(GoToSheetType.Last);
                }
            }

            return null;
        }
    }
}
