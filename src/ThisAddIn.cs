/*
 * Acts as the Office add-in module for Excel, Word and PowerPoint: InitializeComponent builds one
 * ribbon tab, three context menus, nine task panes and host event listeners, and wires them to the
 * handlers below. Ribbon clicks go through Dispatch, which records usage, runs the action and an
 * optional follow-up with exceptions logged, and now and then rechecks authentication silently.
 * PropertyChanging handlers derive labels, images, visibility and enabled state from login,
 * finalize and selection state, and InvalidateDynamicButtons makes Office query them again after
 * selection changes or toggles. The public members of IJalmeRiaFunctions serve VBA callers and
 * keep the last calculation result in _calculationApi for later getter calls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using IxreLio.Common.Api.Calculation;
using IxreLio.Common.Debugging;
using IxreLio.Common.Errors;
using IxreLio.Common.ExcelLinks.Information;
using IxreLio.Common.ExcelLinks.Reconnect;
using IxreLio.Common.Licensing.License;
using IxreLio.Common.Selection;
using IxreLio.Common.UI;
using IxreLio.Common.UI.TaskPanes;
using IxreLio.Common.Usage;
using IxreLio.Common.Util;
using IxreLio.Common.Version;
using IxreLio.Excel.Events;
using IxreLio.Excel.Export;
using IxreLio.Excel.FileCleaner;
using IxreLio.Excel.LinkHighlighting;
using IxreLio.Excel.Model;
using IxreLio.Excel.Shortcuts;
using IxreLio.Excel.Tracing.DependantsPrecendents;
using IxreLio.Properties;
using IxreLio.PowerPoint.Finalize;
using IxreLio.PowerPoint.Links.Information;
using IxreLio.PowerPoint.Links.Lists;
using IxreLio.PowerPoint.Links.Update;
using IxreLio.PowerPoint.Selection;
using IxreLio.PowerPoint.TOC;
using IxreLio.Source.Common.GlobalShortcuts;
using IxreLio.Word.Links.Fields;
using IxreLio.Word.Links.Information;
using IxreLio.Word.Links.Lists;
using IxreLio.Word.Links.Update;
using IxreLio.Word.Shapes;
using LExcel = IxreLio.Excel;

namespace IxreLio
{

    /// <summary>
    /// COM identity of the add-in: AddinRegister and AddinUnregister write and remove registry
    /// entries under this ProgId and Guid, so changing either makes Office treat it as a different
    /// add-in.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId("JalmeRia")]
    [System.Runtime.InteropServices.Guid("DCB47856-AC55-4B53-8CDA-0BF24C98D1BB")]
    public class ThisAddIn : AddinExpress.MSO.ADXAddinModule, IJalmeRiaFunctions
    {
        /// <summary>
        /// Casts the base module's CurrentInstance with "as", so this is null when no module exists
        /// or when the current one is not a ThisAddIn.
        /// </summary>
        public static new ThisAddIn Instance => CurrentInstance as ThisAddIn;

        /// <summary>
        /// Null until AddinInitialize runs, where it is built once from HostApplication.
        /// </summary>
        internal OfficeAppInformation OfficeAppInformation { get; private set; }

        /// <summary>
        /// Shared throttle stamp for selection events; CheckIfEventHandlerNeedsToRun reads and
        /// resets it, and PostponeNextPossibleEventTo can move it into the future.
        /// </summary>
        private DateTime LastSelectionUpdate = DateTime.Now;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Dispatch after the startup grace period always
        /// runs the silent auth check.
        /// </summary>
        private DateTime LastLicenseCheck;
        /// <summary>
        /// Captured when the module is constructed; Dispatch skips silent auth checks while less
        /// than ten minutes have passed since then.
        /// </summary>
        private DateTime StartUp = DateTime.Now;
        /// <summary>
        /// Minimum gap in milliseconds between two selection events that are actually processed.
        /// </summary>
        private const int SelectionUpdateInterval = 250;

        /// <summary>
        /// Result of the most recent CallApi with valid arguments; the GetApi* getters read it. It
        /// stays null until the first such call succeeds in building a controller.
        /// </summary>
        private CalculationController _calculationApi;

        /// <summary>
        /// Visual styles are enabled before InitializeComponent creates any WinForms control, as
        /// WinForms requires. Host work is left to the AddinInitialize and AddinBeginShutdown
        /// handlers subscribed here.
        /// </summary>
        public ThisAddIn()
        {
            Application.EnableVisualStyles();
            
            InitializeComponent();

            AddinInitialize += AddinModule_AddinInitialize;
            AddinBeginShutdown += AddinModule_AddinBeginShutdown;
        }

        /// <summary>
        /// Moves the throttle stamp forward, so selection events are ignored until "to" plus the
        /// 250 ms interval has passed. For example, with to = 2 s, events within about 2.25 s from
        /// now are dropped.
        /// </summary>
        internal void PostponeNextPossibleEventTo(TimeSpan to)
        {
            LastSelectionUpdate = DateTime.Now.Add(to);
        }

        /// <summary>
        /// Lets an event through only if more than 250 ms have passed since the last one that
        /// passed, and restarts the window only on success. For example, with events at 0, 100 and
        /// 300 ms after a quiet period, 0 passes, 100 is dropped (100 &lt;= 250) and 300 passes
        /// (300 &gt; 250 from 0).
        /// </summary>
        private bool CheckIfEventHandlerNeedsToRun()
        {
            if (DateTime.Now.Subtract(LastSelectionUpdate).TotalMilliseconds <= SelectionUpdateInterval)
            {
                return false;
            }

            LastSelectionUpdate = DateTime.Now;

            return true;
        }

        /// <summary>
        /// Reverses the host hooks made in AddinModule_AddinInitialize. Excel events are removed
        /// only in Excel, matching where they were added. Then the global keyboard hook is released
        /// and debugging stops.
        /// </summary>
        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            if (HostType == ADXOfficeHostApp.ohaExcel)
            {
                ExcelEventController.RemoveEvents(ExcelEvents);
            }

            GlobalShortcutController.ReleaseHook();
            DebugHandler.StopDebugging();
        }

        /// <summary>
        /// Runs when the host has loaded the add-in. The order is: authentication check, host
        /// information, Excel event hookup (Excel only), old log cleanup, usage upload, global
        /// keyboard hook, and last the subscription that gives each newly created task pane its
        /// OnAfterCreate call.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            AuthController.CheckAuthStatus();

            OfficeAppInformation = new OfficeAppInformation(HostApplication);

            if (HostType == ADXOfficeHostApp.ohaExcel)
            {
                ExcelEventController.AddEvents(ExcelEvents);
            }

            ErrorLogger.ClearOlderLogEntries();
            UsageController.Send(false);

            GlobalShortcutController.SetHook();

            OnTaskPaneAfterCreate += ThisAddIn_OnTaskPaneAfterCreate;
        }

        /// <summary>
        /// Controls that are not JalmeRiaTaskPane are ignored. A failure in OnAfterCreate is logged
        /// with the pane title in the source tag and does not propagate into the Add-in Express
        /// event.
        /// </summary>
        private void ThisAddIn_OnTaskPaneAfterCreate(Object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance, Object control)
        {
            if (!(control is JalmeRiaTaskPane jalmeRiaControl))
            {
                return;
            }

            try
            {
                jalmeRiaControl.OnAfterCreate();
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, true, "ThisAddIn_OnTaskPaneAfterCreate_" + jalmeRiaControl.PaneTitle);
            }
        }

        /// <summary>
        /// Runs the built-in "Undo" control through Dispatch. CallerMemberName makes the usage
        /// entry "Undo", the name of this method rather than of the lambda.
        /// </summary>
        internal void Undo()
        {
            Dispatch(() =>
            {
                RibbonControlExecute("Undo");
            });
        }
        
        /// <summary>
        /// Invalidate makes Office raise PropertyChanging again for a control, so its label, image,
        /// visibility and enabled state are recomputed. The four shared controls are always
        /// invalidated, then only the controls that exist for the current host. Any exception is
        /// logged and not rethrown.
        /// </summary>
        internal void InvalidateDynamicButtons()
        {
            try
            {
                LicenseGroup.Invalidate();
                LogInBtn.Invalidate();
                InfoBtn.Invalidate();
                HelpGroup.Invalidate();

                switch (HostType)
                {
                    case ADXOfficeHostApp.ohaExcel:
                        ExcelSharedContextMenu.Invalidate();
                        FunctionsGroup.Invalidate();
                        FileAnalyzerGroup.Invalidate();
                        ShortcutGroup.Invalidate();
                        break;

                    case ADXOfficeHostApp.ohaWord:
                    case ADXOfficeHostApp.ohaPowerPoint:
                        InfoGroup.Invalidate();
                        ExcelDataGroup.Invalidate();
                        FinalizeGroup.Invalidate();
                        FinalizeBtn.Invalidate();
                        GoToSourceBtn.Invalidate();
                        ShowLinkInfoBtn.Invalidate();
                        UpdateSelectionBtn.Invalidate();
                        UpdatePageBtn.Invalidate();
                        UpdateAllBtn.Invalidate();
                        UpdateContextMenu.Invalidate();
                        PowerPointContextMenu.Invalidate();
                        ReconnectBtn.Invalidate();
                        
                        // Word and PowerPoint share the Excel-data and finalize controls.
                        // PowerPoint also has the ToC controls and Word has the field shading
                        // button.
                        if (HostType == ADXOfficeHostApp.ohaPowerPoint)
                        {
                            TocGroup.Invalidate();
                            SetAsSlideTitleBtn.Invalidate();
                            EditTocRangeBtn.Invalidate();
                            UpdateTocBtn.Invalidate();
                        }
                        else
                        {
                            ToggleFieldShadingBtn.Invalidate();
                        }

                        break;
                    // For any other host only the shared controls above are refreshed.
                    default:
                        return;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library, false, "InvalidateDynamicButtons");
            }
        }

        /// <summary>
        /// Sets Excel's ScreenUpdating, EnableEvents and DisplayAlerts, or Word's ScreenUpdating,
        /// to the given flag. PowerPoint is left untouched. The button handlers call it with true
        /// after finalize or field-shading toggles so these settings end up switched on. Errors are
        /// swallowed.
        /// </summary>
        private void ToggleEvents(bool enable = true)
        {
            // Declared dynamic so the same late-bound property sets work on both the Excel and the
            // Word application object.
            dynamic app = null;

            bool release = false;

            try
            {
                switch (HostType)
                {
                    case ADXOfficeHostApp.ohaExcel:
                        app = ExcelUtil.GetExcelApp(out release);

                        if (app != null)
                        {
                            app.ScreenUpdating = enable;
                            app.EnableEvents = enable;
                            app.DisplayAlerts = enable;
                        }

                        break;
                    case ADXOfficeHostApp.ohaWord:
                        app = WordUtil.GetWordApp(out release);

                        if (app != null)
                        {
                            app.ScreenUpdating = enable;
                        }

                        break;
                }
                
            }
            catch
            {
                return;
            }
            finally
            {
                // The helpers report through "release" whether the returned COM object should be
                // released here. This finally block runs even after the catch's return.
                if (app != null && release)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
                }
            }
        }

        /// <summary>
        /// Runs one action with its exceptions logged under the caller's name and not rethrown. A
        /// null action is a no-op, which covers Dispatch calls with no follow-up action.
        /// </summary>
        private void DispatchAction(Action action, string function)
        {
            if (action == null)
            {
                return;
            }

            try
            {
                action();
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, true, function);
            }
        }
        
        /// <summary>
        /// Order: usage entry, main action, follow-up action. Each runs in its own guard, so the
        /// follow-up still runs when the main action throws. After that comes a silent auth check,
        /// limited to at most once per hour and never within ten minutes of startup. For example, a
        /// click 5 minutes after start skips it, a click at 15 minutes runs it, and a click 40
        /// minutes after that skips again.
        /// </summary>
        private void Dispatch(Action execute, Action additional = null, [System.Runtime.CompilerServices.CallerMemberName] string function = "")
        {
            UsageController.Add(function);

            DispatchAction(execute, function);
            DispatchAction(additional, function);

            // The comparison is inclusive, so a click exactly ten minutes after startup still
            // skips the check.
            if (DateTime.Now - StartUp <= TimeSpan.FromMinutes(10d))
            {
                return;
            }

            var now = DateTime.Now;
            if (now - LastLicenseCheck <= TimeSpan.FromHours(1d))
            {
                return;
            }

            // The stamp is written before the check, so a check that throws still counts toward
            // the one-hour gap.
            LastLicenseCheck = now;

            AuthController.CheckAuthStatusSilent();
        }

        // Initial Setup
        
        public override System.ComponentModel.IContainer GetContainer()
        {
            // Creates the container lazily when InitializeComponent has not yet assigned one, and
            // returns the stored instance after that.
            return this.components ??= new System.ComponentModel.Container();
        }

        /// <summary>
        /// Called during COM registration of the assembly and hands the type to Add-in Express to
        /// write its Office registration.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }

        /// <summary>
        /// Called during COM unregistration and removes what AddinRegister wrote.
        /// </summary>
        [System.Runtime.InteropServices.ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        public override void UninstallControls() { base.UninstallControls(); }
        #region onClick-Functions
        

        /// <summary>
        /// Shared by the licensed groups and context menus. Only visibility is handled, so these
        /// are hidden while logged out and keep their design-time values for every other property.
        /// </summary>
        private void LicensedFeature_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpVisible:
                    e.Value = AuthController.IsLoggedIn;
                    break;
            }
        }

        /// <summary>
        /// Tells whether a button raising a shared handler sits in a context menu or on the ribbon
        /// tab, by checking the owner of the collection that holds it. Any missing link or
        /// exception yields false, which means it is treated as a ribbon button.
        /// </summary>
        private bool ButtonIsInContextMenu(object sender)
        {
            try
            {
                var button = sender as ADXRibbonButton;

                if (button == null)
                {
                    return false;
                }

                if (button.Collection == null)
                {
                    return false;
                }
                
                if (button.Collection.Owner == null)
                {
                    return false;
                }

                return button.Collection.Owner is ADXRibbonContextMenu;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The label and image swap between log-in and log-out forms based on IsLoggedIn.
        /// </summary>
        private void LogInBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpLabel:
                    e.Value = AuthController.IsLoggedIn ? VVLabelsFactory.GetLabel(VVString.LogOut) : VVLabelsFactory.GetLabel(VVString.LogIn);
                    break;

                case ADXRibbonControlPropertyType.ctpImage:
                    e.Value = AuthController.IsLoggedIn ? Resources.LoggedIn : Resources.LogIn;
                    break;
            }
        }

        /// <summary>
        /// The async lambda becomes an async void Action, so Dispatch and its error guard return at
        /// the first await, and exceptions after that point do not reach DispatchAction. The
        /// WindowsForms synchronization context makes the continuation after VerifyLicense resume
        /// on this thread's message loop.
        /// </summary>
        private void LogInBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(async () =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

                if (!AuthController.IsLoggedIn)
                {
                    await AuthController.VerifyLicense(false, true);
                }
                else
                {
                    AuthController.LogOut();
                }
            });
        }

        /// <summary>
        /// Does not go through Dispatch. It records usage under MethodSource.Library and never
        /// triggers the periodic auth check. The pane callback returns early when no help pane
        /// instance is supplied.
        /// </summary>
        private void ShowHelpBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                UsageController.Add(MethodSource.Library);

                TaskPaneController.WithTaskPane<JalmeRiaHelpPane>(
                    HelpPane,
                    pane =>
                    {
                        if (pane == null) return;

                        pane.UpdateSource();
                    }, false);
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.Library, true, "ShowHelpBtn_OnClick");
            }
        }
        
        /// <summary>
        /// Does not go through Dispatch, so no usage is recorded. When logged out, only a prompt is
        /// shown. When logged in, it shows the license text if the version is current, and
        /// otherwise the update notice.
        /// </summary>
        private void InfoBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (!AuthController.IsLoggedIn)
            {
                MessageBox.Show("Please log in to show information about your JalmeRia Version.", @"License info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            if (VersionController.IsCurrentVersion())
            {
                var message = LicenseController.GetLicenseText();
                var title = AuthController.IsLoggedIn ? @"License info" : @"No license";

                var icon = AuthController.IsLoggedIn ? MessageBoxIcon.Information : MessageBoxIcon.Warning;

                MessageBox.Show(message, title, MessageBoxButtons.OK, icon);
                return;
            }

            VersionController.ShowUpdateText();
        }
        
        /// <summary>
        /// Shows the warning logo whenever VersionController reports that the version is not
        /// current.
        /// </summary>
        private void InfoBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpImage:
                    {
                        e.Value = VersionController.IsCurrentVersion() ? Resources.VVLogo : Resources.VVLogoWarning;
                        break;
                    }
            }
        }

        /// <summary>
        /// Public callback that uses the same version test as InfoBtn_PropertyChanging to pick the
        /// logo.
        /// </summary>
        public Bitmap GetLogoImage(IRibbonControl control)
        {
            return VersionController.IsCurrentVersion() ? Resources.VVLogo : Resources.VVLogoWarning;
        }

        /// <summary>
        /// The label becomes "Links on Slide" in PowerPoint and "Links on Page" in Word.
        /// </summary>
        private void ReconnectBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpLabel:
                    e.Value = @"Links on " + (HostType == ADXOfficeHostApp.ohaPowerPoint ? "Slide" : "Page");
                    break;
            }
        }


        
        /// <summary>
        /// Opens the reconnection pane of the active host. Any other host falls through the switch
        /// and nothing happens.
        /// </summary>
        private void ReconnectBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                switch (HostType)
                {
                    case ADXOfficeHostApp.ohaWord:
                        WdLinkedItemsController.ShowReconnectionPane(false);
                        break;
                    case ADXOfficeHostApp.ohaPowerPoint:
                        PPLinkedItemsController.ShowReconnectionPane(false);
                        break;
                }
            });
        }
        
        /// <summary>
        /// Also wired to ctxUpdateSlideBtn. The only difference from UpdateAllBtn_OnClick is the
        /// true argument passed to UpdateAll.
        /// </summary>
        private void UpdatePageBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                switch (HostType)
                {
                    case ADXOfficeHostApp.ohaWord:
                        WdUpdateController.UpdateAll(true);
                        break;
                    case ADXOfficeHostApp.ohaPowerPoint:
                        PPUpdateController.UpdateAll(true);
                        break;
                }
            });
        }

        /// <summary>
        /// Shared with ctxUpdateSlideBtn. The button is disabled in finalized files, hidden while
        /// logged out, and the image, label and supertip follow the host.
        /// </summary>
        private void UpdatePageBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpImage:
                    e.Value = HostType == ADXOfficeHostApp.ohaPowerPoint ? Resources.UpdateOnePowerPoint : Resources.UpdateOneWord;
                    break;

                case ADXRibbonControlPropertyType.ctpEnabled:
                    e.Value = !FinalizeController.IsCurrentFileFinal();
                    break;

                case ADXRibbonControlPropertyType.ctpVisible:
                    e.Value = AuthController.IsLoggedIn;
                    break;

                case ADXRibbonControlPropertyType.ctpLabel:
                    {
                        e.Value = HostType == ADXOfficeHostApp.ohaWord ? VVLabels.UpdateCurrentPage : VVLabels.UpdateCurrentSlide;
                        break;
                    }
                case ADXRibbonControlPropertyType.ctpSuperTip:
                    {
                        var pageOrSlide = HostType == ADXOfficeHostApp.ohaWord ? "this documents active page" : "this presentations active slide";

                        e.Value =
                            "Will try to update every linked object in " + pageOrSlide + " to the latest source version." +
                            "\n\nOnly works if all of the required files are open.";
                        break;
                    }
            }
        }

        /// <summary>
        /// Also wired to CtxUpdateSelectionBtn. PowerPoint passes false to UpdateSingle, while the
        /// table-cell context button passes true.
        /// </summary>
        private void UpdateSelectionBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                switch (HostType)
                {
                    case ADXOfficeHostApp.ohaWord:
                        WdUpdateController.UpdateSelected();
                        break;
                    case ADXOfficeHostApp.ohaPowerPoint:
                        PPUpdateController.UpdateSingle(false);
                        break;
                }
            });
        }

        /// <summary>
        /// The link test runs on every property request, including the label. Visibility depends on
        /// where the button sits: on the ribbon it shows whenever logged in, in a context menu only
        /// when the selection is linked. For example, logged in with an unlinked selection, the
        /// ribbon button is visible but disabled and the context-menu copy is hidden.
        /// </summary>
        private void UpdateSelectionBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            var selectionIsLinked = SelectionController.IsSelectionLinked();

            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpEnabled:
                    e.Value = selectionIsLinked && !FinalizeController.IsCurrentFileFinal();
                    break;
                case ADXRibbonControlPropertyType.ctpLabel:
                    e.Value = VVLabels.UpdateSelection;
                    break;
                case ADXRibbonControlPropertyType.ctpVisible:
                    var isInContextMenu = ButtonIsInContextMenu(sender);
                    e.Value = AuthController.IsLoggedIn && (!isInContextMenu || selectionIsLinked);
                    break;
            }
        }
        
        /// <summary>
        /// Updates the whole document or presentation, because UpdateAll gets no argument here.
        /// </summary>
        private void UpdateAllBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                switch (HostType)
                {
                    case ADXOfficeHostApp.ohaWord:
                        WdUpdateController.UpdateAll();
                        break;
                    case ADXOfficeHostApp.ohaPowerPoint:
                        PPUpdateController.UpdateAll();
                        break;
                }
            });
        }

        /// <summary>
        /// Same rules as UpdatePageBtn_PropertyChanging, except that the texts and images refer to
        /// the whole document or presentation.
        /// </summary>
        private void UpdateAllBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpImage:
                    e.Value = HostType == ADXOfficeHostApp.ohaPowerPoint ? Resources.UpdateAllPowerPoint : Resources.UpdateAllWord;
                    break;

                case ADXRibbonControlPropertyType.ctpEnabled:
                    e.Value = !FinalizeController.IsCurrentFileFinal();
                    break;

                case ADXRibbonControlPropertyType.ctpVisible:
                    e.Value = AuthController.IsLoggedIn;
                    break;

                case ADXRibbonControlPropertyType.ctpLabel:
                    {
                        e.Value = VVLabels.UpdateAll;
                        break;
                    }
                case ADXRibbonControlPropertyType.ctpSuperTip:
                    {
                        var documentOrPresentation = HostType == ADXOfficeHostApp.ohaWord ? "this document" : "this presentation";

                        e.Value =
                            "Will try to update every linked object in " + documentOrPresentation + " to the latest source version." +
                            "\n\nOnly works if all of the required files are open.";
                        break;
                    }
            }
        }

        /// <summary>
        /// Also wired to CtxGoToSourceBtn; in both cases the usage entry is this method's name.
        /// </summary>
        private void GoToSourceBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(SelectionController.GoToSource);
        }

        /// <summary>
        /// Enabled only while the current selection is linked; other properties keep their
        /// design-time values.
        /// </summary>
        private void GoToSourceBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpEnabled:
                    {
                        e.Value = SelectionController.IsSelectionLinked();
                        break;
                    }
            }

        }

        /// <summary>
        /// Also wired to CtxShowLinkInfoBtn.
        /// </summary>
        private void ShowLinkInfoBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                switch (HostType)
                {
                    case ADXOfficeHostApp.ohaWord:
                        WdLinkInfoController.DisplayLinkInformation();
                        break;
                    case ADXOfficeHostApp.ohaPowerPoint:
                        PPLinkInfoController.DisplayLinkInformation();
                        break;
                }
            });
        }

        /// <summary>
        /// Uses the same enabled rule as GoToSourceBtn_PropertyChanging.
        /// </summary>
        private void ShowLinkInfoBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpEnabled:
                    {
                        e.Value = SelectionController.IsSelectionLinked();
                        break;
                    }
            }
        }

        /// <summary>
        /// Shared with CtxIsFinalizedBtn. In the context menu the button shows only when the file
        /// is finalized, so it works as a status marker there, while on the ribbon it is always
        /// visible. The image and label follow the host and the finalize state; for example, a
        /// finalized presentation shows "Texts made printable." in the menu and "Switch to edit
        /// mode" on the ribbon.
        /// </summary>
        private void FinalizeBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            var finalized = FinalizeController.IsCurrentFileFinal();
            var isInContextMenu = ButtonIsInContextMenu(sender);

            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpImage:
                    switch (HostType)
                    {
                        case ADXOfficeHostApp.ohaWord:
                            e.Value = finalized ? Resources.ReleaseWord : Resources.FinalizeWord;
                            break;
                        case ADXOfficeHostApp.ohaPowerPoint:
                            e.Value = finalized ? Resources.ReleasePPT : Resources.FinalizePPT;
                            break;
                    }

                    break;

                case ADXRibbonControlPropertyType.ctpVisible:
                    e.Value = !isInContextMenu || finalized;
                    break;

                case ADXRibbonControlPropertyType.ctpSuperTip:
                    e.Value = finalized
                        ? "Switch to the edit mode where you can see and update JalmeRia links and images."
                        : "Switch to the printable mode printable mode where you can not update JalmeRia links and images.";

                    break;

                case ADXRibbonControlPropertyType.ctpLabel:
                    switch (HostType)
                    {
                        case ADXOfficeHostApp.ohaWord:
                            e.Value = finalized ? "File finalized" : "Finalize File";
                            break;
                        case ADXOfficeHostApp.ohaPowerPoint:
                            e.Value = finalized ? (isInContextMenu ? "Texts made printable." : "Switch to edit mode") : "Switch to print mode";
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// The follow-up action runs even if ToggleFinalize throws. It refreshes every button and
        /// switches screen updating and events back on.
        /// </summary>
        private void FinalizeBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(FinalizePresentationController.ToggleFinalize, () =>
            {
                InvalidateDynamicButtons();
                ToggleEvents(true);
            });
        }

        /// <summary>
        /// The screentip, image and label each query AreFieldsVisible on their own request and show
        /// the action that the next click would take.
        /// </summary>
        private void ToggleFieldShadingBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpScreentip:
                    e.Value = FieldVisibilityController.AreFieldsVisible() ? "Hide Fields" : "Show Fields";
                    break;
                case ADXRibbonControlPropertyType.ctpImage:
                    e.Value = FieldVisibilityController.AreFieldsVisible() ? Resources.WordHideFields : Resources.WordShowFields;
                    break;
                case ADXRibbonControlPropertyType.ctpLabel:
                    e.Value = FieldVisibilityController.AreFieldsVisible() ? "Hide Fields" : "Show Fields";
                    break;
            }
        }

        /// <summary>
        /// Toggles shading, then refreshes every button and switches screen updating back on, as
        /// FinalizeBtn_OnClick does.
        /// </summary>
        private void ToggleFieldShadingBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                FieldVisibilityController.ToggleFieldShading();
            }, () =>
            {
                InvalidateDynamicButtons();
                ToggleEvents(true);
            });
        }

        /// <summary>
        /// This is the complement of CtxGoToSourceBtn on link state. While logged in and not
        /// finalized, exactly one of the two shows, depending on whether the selection is linked.
        /// </summary>
        private void CtxNoLinkBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpVisible:
                    e.Value = AuthController.IsLoggedIn && !SelectionController.IsSelectionLinked() && !FinalizeController.IsCurrentFileFinal();
                    break;
            }
        }

        /// <summary>
        /// Also used by CtxShowLinkInfoBtn, so both link-only menu entries share this visibility
        /// rule.
        /// </summary>
        private void CtxGoToSourceBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpVisible:
                    e.Value = AuthController.IsLoggedIn && SelectionController.IsSelectionLinked() && !FinalizeController.IsCurrentFileFinal();
                    break;
            }
        }

        /// <summary>
        /// Routes PowerPoint selection changes into the throttled SelectionChange.
        /// </summary>
        private void adxPowerPointAppEvents1_WindowSelectionChange(object sender, object hostObj)
        {
            SelectionChange(hostObj);
        }

        private void adxPowerPointAppEvents1_PresentationClose(object sender, object hostObj)
        {
        }

        /// <summary>
        /// When a presentation opens, it closes the linked-items controller and hides the link info
        /// pane.
        /// </summary>
        private void adxPowerPointAppEvents1_PresentationOpen(object sender, object hostObj)
        {
            PPLinkedItemsController.Close();

            TaskPaneController.ToggleTaskPane(LinkInfoPane, false);
        }

        /// <summary>
        /// Not throttled. Only the first open pane is refreshed, in this priority: link info, then
        /// reconnection, then the ToC settings pane.
        /// </summary>
        private void adxPowerPointAppEvents1_SlideSelectionChanged(object sender, object hostObj)
        {
            if (!LinkInfoController.IsClosed())
            {
                LinkInfoController.DisplayLinkInfo(null, null, null, false);
            }
            else if (!ReconnectionController.IsClosed())
            {
                PPLinkedItemsController.ShowReconnectionPane(true, false);
            }
            else if (!TaskPaneController.IsPaneClosed(TocSlidePane))
            {
                TocController.AdjustTocSlideSettings(true);
            }
        }

        /// <summary>
        /// Throttled to one run per 250 ms. Selection and slide-title state are refreshed before
        /// the buttons are invalidated, because the PropertyChanging handlers read that state when
        /// Office queries them again. Exceptions are swallowed, because this runs on every
        /// selection change.
        /// </summary>
        private void SelectionChange(object selection)
        {
            if (!CheckIfEventHandlerNeedsToRun())
            {
                return;
            }

            try
            {
                PPSelectionController.RefreshSelection();
                TocController.UpdateSlideTitleState();

                InvalidateDynamicButtons();
                
                if (!PPSelectionController.IsLinked)
                {
                    return;
                }

                if (!LinkInfoController.IsClosed())
                {
                    // do not refresh link list because this breaks the reconnection process
                    PPLinkInfoController.DisplayLinkInformation(true);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Also used by EditTocRangeBtn; both are enabled only while the current slide is a ToC
        /// slide.
        /// </summary>
        private void UpdateTocBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpEnabled:
                    e.Value = TocController.CurrentSlideIsTocSlide();
                    break;
            }
        }

        /// <summary>
        /// Maps a property request to the given label or enabled flag. Any other property returns
        /// null.
        /// </summary>
        private object GetSetAsSlideTitleBtnProperty(ADXRibbonPropertyChangingEventArgs e, string text, bool enabled = true)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpLabel:
                    return text;
                case ADXRibbonControlPropertyType.ctpEnabled:
                    return enabled;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null value leaves e.Value untouched, so the image and other properties keep their
        /// design-time values, as does any state not listed here. For example, in
        /// HasTitleIsSelected the label becomes "Current title selected", enabled becomes false,
        /// and an image request gets null and stays unchanged.
        /// </summary>
        private void SetAsSlideTitleBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            object value = null;
            switch (TocController.SlideTitleState)
            {
                case SlideTitleState.NoTitleNoSelection:
                    value = GetSetAsSlideTitleBtnProperty(e, @"Slide has no title", false);
                    break;

                case SlideTitleState.HasTitleNoSelection:
                    value = GetSetAsSlideTitleBtnProperty(e, @"Select title");
                    break;

                case SlideTitleState.HasTitleSelectionCanBeUsed:
                    value = GetSetAsSlideTitleBtnProperty(e, @"Replace Title");
                    break;

                case SlideTitleState.NoTitleSelectionCanBeUsed:
                    value = GetSetAsSlideTitleBtnProperty(e, @"Set as title");
                    break;

                case SlideTitleState.HasTitleIsSelected:
                    value = GetSetAsSlideTitleBtnProperty(e, @"Current title selected", false);
                    break;
            }

            if (value == null)
            {
                return;
            }
            
            e.Value = value;
        }

        /// <summary>
        /// The follow-up invalidation makes Office query this button's label and enabled state
        /// again after the click.
        /// </summary>
        private void SetAsSlideTitleBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(TocController.HandleSetAsSlideTitleBtnClick, InvalidateDynamicButtons);
        }

        private void UpdateTocBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(TocController.UpdateTOC);
        }

        private void EditTocRangeBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // A lambda is used because AdjustTocSlideSettings is also called with an argument
            // elsewhere, and a method with an optional parameter cannot be passed directly as an
            // Action.
            Dispatch(() => { TocController.AdjustTocSlideSettings(); });
        }

        private void AddNewTocSlideBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(TocController.AddNewToCSlide);
        }

        /// <summary>
        /// Passes true to UpdateSingle, unlike the ribbon selection update, which passes false.
        /// </summary>
        private void CtxUpdateCellBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => { PPUpdateController.UpdateSingle(true); });
        }

        /// <summary>
        /// Visible only while logged in and while the selection reported by PPSelectionController
        /// is inside a table cell.
        /// </summary>
        private void CtxUpdateCellBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpVisible:
                    e.Value = AuthController.IsLoggedIn && PPSelectionController.IsInsideTableCell;
                    break;
            }
        }

        /// <summary>
        /// Also wired to CtxPushToPowerPointBtn; the target host is passed explicitly.
        /// </summary>
        private void PushToPowerPointBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => { ExcelExportController.Export(ADXOfficeHostApp.ohaPowerPoint); });
        }

        /// <summary>
        /// Also wired to CtxPushToWordBtn.
        /// </summary>
        private void PushToWordBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => { ExcelExportController.Export(ADXOfficeHostApp.ohaWord); });
        }

        private void HighlightExportsBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(LinkHighlightController.ShowLinkHighlightPane);
        }

        /// <summary>
        /// Also wired to CtxFormulaAuditBtn; LExcel is the alias declared for the IxreLio.Excel
        /// namespace.
        /// </summary>
        private void ShowFormulaAuditBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => LExcel.Tracing.FormulaAudit.FormulaTraceController.ShowFormulaTree());
        }

        private void ExportHardCopyBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(HardCopyController.ExportHardCopy);
        }

        /// <summary>
        /// The four shortcut buttons share this handler and differ only by their Tag values 1 to 4,
        /// set in InitializeComponent. If a Tag is not a boxed int, the cast throws and
        /// DispatchAction logs the error. Any other number does nothing.
        /// </summary>
        private void TraceBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                var traceAction = (int)((ADXRibbonButton)sender).Tag;

                switch (traceAction)
                {
                    case 1: // Precedents
                        DPController.SetUpCellConnections(ConnectionType.Precedents);
                        break;
                    case 2: // Dependents
                        DPController.SetUpCellConnections(ConnectionType.Dependants);
                        break;
                    case 3: // iteration
                        DPController.Iterate();
                        break;
                    case 4: // go to source
                        DPController.GoToSourceCell();
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Swaps in the warning image when FileCleaningController reports the workbook's name count
        /// as a problem.
        /// </summary>
        private void FileAnalyzerBtn_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            switch (e.PropertyType)
            {
                case ADXRibbonControlPropertyType.ctpImage:
                    e.Value = FileCleaningController.IsCurrentNameCountAProblem() ? Resources.FileAnalyserWarning : Resources.FileAnalyser;
                    break;
            }
        }

        private void FileAnalyzerBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() =>
            {
                FileCleaningController.ShowFileCleaningPane();
            });
        }

        /// <summary>
        /// Activates the first sheet through ExcelShortcutController. The sibling handlers below
        /// pick the last sheet, top cell or bottom cell the same way.
        /// </summary>
        private void JumpToFirstSheetBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => { ExcelShortcutController.GoToSheet(GoToSheetType.First); });
        }

        private void JumpToLastSheetBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => { ExcelShortcutController.GoToSheet(GoToSheetType.Last); });
        }

        private void GoToTopBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => { ExcelShortcutController.GoToCell(GoToCellType.Top); });
        }

        private void GoToBottomBtn_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Dispatch(() => { ExcelShortcutController.GoToCell(GoToCellType.Bottom); });
        }

        /// <summary>
        /// Unlike the PowerPoint path, this handler is not throttled. It refreshes the Word
        /// selection and the buttons, then either refreshes the open link info pane or calls the
        /// reconnection pane with true. Exceptions are swallowed.
        /// </summary>
        private void WordEvents_WindowSelectionChange(object sender, object hostObj)
        {
            try
            {
                WordSelectionController.RefreshWordSelection();
                InvalidateDynamicButtons();

                // do not automatically hide task pane
                if (!LinkInfoController.IsClosed())
                {
                    WdLinkInfoController.DisplayLinkInformation();
                }
                else
                {
                    WdLinkedItemsController.ShowReconnectionPane(true);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Loads the URL into the shared web pane through Instance and returns the fixed string
        /// "OPEN" to the caller.
        /// </summary>
        public string OpenWebPane(string title, string url)
        {
            TaskPaneController.WithTaskPane<JalmeRiaWebPane>(Instance.WebPane, pane => pane.UpdateUrl(url));
            return "OPEN";
        }

        /// <summary>
        /// Reports the local license check to VBA as one of two fixed status strings.
        /// </summary>
        public string GetLicenseData()
        {
            if (!LicenseController.VerifyLocalLicense())
            {
                return "NO_LICENSE";
            }

            return "VV_VALID_LICENSE";
        }

        public bool IsAddInLicensed() => AuthController.IsLoggedIn;

        /// <summary>
        /// Any exception during verification is logged under ExcelVBA and reported as unlicensed.
        /// </summary>
        public bool IsModelLicensed(string model)
        {
            try
            {
                return LicenseController.VerifyModelLicense(model);
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.ExcelVBA, false);
            }

            return false;
        }

        /// <summary>
        /// Records usage first, then returns an empty string while logged out and a fixed string
        /// otherwise. GetSheetPassword below follows the same pattern.
        /// </summary>
        public string GetFilePassword()
        {
            UsageController.Add(MethodSource.ExcelVBA);

            if (!AuthController.IsLoggedIn)
            {
                return string.Empty;
            }

            return "FILE_PASSWORD_PLACEHOLDER";
        }

        public string GetSheetPassword()
        {
            UsageController.Add(MethodSource.ExcelVBA);

            if (!AuthController.IsLoggedIn)
            {
                return string.Empty;
            }

            return "SHEET_PASSWORD_PLACEHOLDER";
        }
        
        /// <summary>
        /// Passes the model name straight to LicenseController.
        /// </summary>
        public string GetModelVersion(string model) => LicenseController.GetModelVersion(model);

        /// <summary>
        /// Returns silently when logged out or when parameters are not exactly object[]. Otherwise
        /// the new controller replaces the previous result even if its status is a failure, which
        /// is then logged. If the constructor throws, the assignment never happens and the getters
        /// keep returning the previous result.
        /// </summary>
        public void CallApi(string name, object parameters)
        {
            if (!AuthController.IsLoggedIn)
            {
                return;
            }

            try
            {
                // GetType is compared exactly, so a string[] is rejected even though array
                // covariance would let it be cast to object[].
                if (parameters == null || parameters.GetType() != typeof(object[]))
                {
                    return;
                }

                _calculationApi = new CalculationController(name, (object[])parameters);

                if (_calculationApi.IsSuccessStatusCode)
                {
                    return;
                }
                
                ErrorLogger.LogError(new Exception(_calculationApi.StatusMessage), MethodSource.ExcelVBA, false);
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e, MethodSource.ExcelVBA, false);
            }
        }

        /// <summary>
        /// Reports false while logged out or before any call has produced a result.
        /// </summary>
        public bool GetApiSuccessStatus()
        {
            if (!AuthController.IsLoggedIn)
            {
                return false;
            }

            if (_calculationApi == null)
            {
                return false;
            }
            
            return _calculationApi.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns a fixed message instead of an error when logged out or before any call.
        /// </summary>
        public string GetApiMessage()
        {
            if (!AuthController.IsLoggedIn)
            {
                return "Please log in.";
            }

            return _calculationApi?.StatusMessage ?? "No API call has been made. Please execute the calling function first.";
        }

        /// <summary>
        /// Uses -1 as the sentinel for logged out or no result; GetApiResponseColumns does the
        /// same.
        /// </summary>
        public int GetApiResponseRows()
        {
            if (!AuthController.IsLoggedIn)
            {
                return -1;
            }
            
            return _calculationApi?.Rows ?? -1;
        }

        /// <summary>
        /// Both fallback cases return a one-element array holding a message, so callers tell them
        /// apart from real headers only by content.
        /// </summary>
        public string[] GetApiResponseColumnHeaders()
        {
            if (!AuthController.IsLoggedIn)
            {
                return new [] { "Please log in." };
            }
            
            return _calculationApi != null
                ? _calculationApi.Headers
                : new [] { "No API call has been made. Please execute the calling function first." };
        }

        /// <summary>
        /// Valid indexes run from 0 to Rows - 1. For example, with Rows = 3, row 2 returns
        /// Values[2], while row 3 or -1 returns the one-element message array.
        /// </summary>
        public object[] GetApiResponseRow(int row)
        {
            if (!AuthController.IsLoggedIn)
            {
                return new object[] { "Please log in." };
            }
            
            if (_calculationApi == null)
            {
                return new object[] { "No API call has been made. Please execute the calling function first." };
            }

            return row > -1 && row < _calculationApi.Rows 
                ? _calculationApi.Values[row] 
                : new object[] { "Please provide a valid row index between 0 and the present data count." };
        }

        public int GetApiResponseColumns()
        {
            if (!AuthController.IsLoggedIn)
            {
                return -1;
            }
            
            return _calculationApi?.Columns ?? -1;
        }
        #endregion

        #region Add-in Express automatic code

        // Required by Add-in Express - do not modify
        // the methods within this region

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns every ribbon control, event component and task pane
            // created in InitializeComponent, then lets the base module clean up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates each component inside the components container so Dispose releases them
        /// together, then sets captions, ids, target ribbons and handlers. Several controls share a
        /// handler: the four trace buttons use TraceBtn_OnClick with Tags 1 to 4, and the
        /// context-menu buttons reuse their ribbon counterparts. The Ribbons flags decide which
        /// host shows each control, and the task panes are registered with the module last.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThisAddIn));
            this.JalmeRiaRibbon = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.InfoGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.InfoBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TocGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.UpdateTocBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.EditTocRangeBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.AddNewTocSlideBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.SetAsSlideTitleBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExcelDataGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.UpdatePageBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.UpdateAllBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.UpdateSelectionBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.GoToSourceBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ShowLinkInfoBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ReconnectBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FinalizeGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.FinalizeBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ToggleFieldShadingBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FunctionsGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.PushToWordBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.PushToPowerPointBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator2 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.ShowFormulaAuditBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.HighlightExportsBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ShortcutGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.JumpToPredecessorBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.JumpToDependantBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TraceLoopBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.TraceBackHomeBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator1 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.JumpToFirstSheetBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.JumpToLastSheetBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.FileAnalyzerGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.FileAnalyzerBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExportHardCopyBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LicenseGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.LogInBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.HelpGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.ShowHelpBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ExcelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            this.PowerPointEvents = new AddinExpress.MSO.ADXPowerPointAppEvents(this.components);
            this.WordEvents = new AddinExpress.MSO.ADXWordAppEvents(this.components);
            this.ExcelSharedContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.CtxPushToWordBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CtxPushToPowerPointBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CtxFormulaAuditBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonMenuSeparator3 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.UpdateContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.CtxIsFinalizedBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CtxUpdateCellBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CtxUpdateSelectionBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CtxNoLinkBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CtxGoToSourceBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.CtxShowLinkInfoBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonMenuSeparator1 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.PowerPointContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.adxRibbonMenuSeparator2 = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.ctxUpdateSlideBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LinkInfoPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.LinksOnItemPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.HelpPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.WebPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.FileCleanerPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.LinkHighlightPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.FormulaAuditPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.HardCopyPane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.TocSlidePane = new AddinExpress.MSO.ADXTaskPane(this.components);
            this.TraceFormulasBtn = new AddinExpress.MSO.ADXRibbonButton(this.components);
            // 
            // JalmeRiaRibbon
            // 
            this.JalmeRiaRibbon.Caption = "JalmeRia Tools";
            this.JalmeRiaRibbon.Controls.Add(this.InfoGroup);
            this.JalmeRiaRibbon.Controls.Add(this.TocGroup);
            this.JalmeRiaRibbon.Controls.Add(this.ExcelDataGroup);
            this.JalmeRiaRibbon.Controls.Add(this.FinalizeGroup);
            this.JalmeRiaRibbon.Controls.Add(this.FunctionsGroup);
            this.JalmeRiaRibbon.Controls.Add(this.ShortcutGroup);
            this.JalmeRiaRibbon.Controls.Add(this.FileAnalyzerGroup);
            this.JalmeRiaRibbon.Controls.Add(this.LicenseGroup);
            this.JalmeRiaRibbon.Controls.Add(this.HelpGroup);
            this.JalmeRiaRibbon.Id = "adxRibbonTab_4c11d2d085fc4c9db431eefd3ba18e27";
            this.JalmeRiaRibbon.InsertAfterIdMso = "TabHome";
            this.JalmeRiaRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook | AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            // 
            // InfoGroup
            // 
            this.InfoGroup.Caption = "JalmeRia";
            this.InfoGroup.Controls.Add(this.InfoBtn);
            this.InfoGroup.Id = "adxRibbonGroup_9caaa34d2eb94d788b71d15314f6fef5";
            this.InfoGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InfoGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook | AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            // 
            // InfoBtn
            // 
            this.InfoBtn.Caption = "Professional valuation models";
            this.InfoBtn.Description = "Professional valuation models";
            this.InfoBtn.Glyph = ((object)(IxreLio.Properties.Resources.VVLogo));
            this.InfoBtn.Id = "adxRibbonButton_37df864635d4431095a23513c79204e3";
            this.InfoBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.InfoBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook | AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.InfoBtn.ScreenTip = "Professional valuation models";
            this.InfoBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.InfoBtn.SuperTip = "Checks for the latest version and notifies you about any updates to our product. \r" +
        "\nIf you see a red exclamation mark next to this icon, you know it\'s time to upgra" +
        "de.";
            this.InfoBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.InfoBtn_OnClick);
            this.InfoBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.InfoBtn_PropertyChanging);
            // 
            // TocGroup
            // 
            this.TocGroup.Caption = "Table of Contents";
            this.TocGroup.Controls.Add(this.UpdateTocBtn);
            this.TocGroup.Controls.Add(this.EditTocRangeBtn);
            this.TocGroup.Controls.Add(this.AddNewTocSlideBtn);
            this.TocGroup.Controls.Add(this.SetAsSlideTitleBtn);
            this.TocGroup.Id = "adxRibbonGroup_7852c74599814dbcbc894545519e2cee";
            this.TocGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TocGroup.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.TocGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // UpdateTocBtn
            // 
            this.UpdateTocBtn.Caption = "Update ToC";
            this.UpdateTocBtn.Glyph = ((object)(IxreLio.Properties.Resources.TocRefresh));
            this.UpdateTocBtn.Id = "adxRibbonButton_7881fc953695405dafe00f5409d5feb1";
            this.UpdateTocBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.UpdateTocBtn.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.UpdateTocBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.UpdateTocBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UpdateTocBtn_OnClick);
            this.UpdateTocBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.UpdateTocBtn_PropertyChanging);
            // 
            // EditTocRangeBtn
            // 
            this.EditTocRangeBtn.Caption = "Edit ToC Range";
            this.EditTocRangeBtn.Glyph = ((object)(IxreLio.Properties.Resources.TocEditRange));
            this.EditTocRangeBtn.Id = "adxRibbonButton_b9b9d6c75c854e1790d167b8544d9a25";
            this.EditTocRangeBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.EditTocRangeBtn.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.EditTocRangeBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.EditTocRangeBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.EditTocRangeBtn_OnClick);
            this.EditTocRangeBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.UpdateTocBtn_PropertyChanging);
            // 
            // AddNewTocSlideBtn
            // 
            this.AddNewTocSlideBtn.Caption = "Add ToC ";
            this.AddNewTocSlideBtn.Glyph = ((object)(IxreLio.Properties.Resources.TocAdd));
            this.AddNewTocSlideBtn.Id = "adxRibbonButton_49cc3b78bc8445ba94e18f1bd02bedb6";
            this.AddNewTocSlideBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.AddNewTocSlideBtn.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.AddNewTocSlideBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.AddNewTocSlideBtn.SuperTip = "Adds a new TOC slide with a unique selection of slides displayed. You can add mult" +
        "iple Table of Content slides to your presentation.";
            this.AddNewTocSlideBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddNewTocSlideBtn_OnClick);
            // 
            // SetAsSlideTitleBtn
            // 
            this.SetAsSlideTitleBtn.Caption = "Set as Slide Title";
            this.SetAsSlideTitleBtn.Glyph = ((object)(IxreLio.Properties.Resources.SetSlideTitle));
            this.SetAsSlideTitleBtn.Id = "adxRibbonButton_f84d75763145435d8868f877f113858a";
            this.SetAsSlideTitleBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.SetAsSlideTitleBtn.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.SetAsSlideTitleBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.SetAsSlideTitleBtn.SuperTip = "Sets the currently selected text box as slide title that can be displayed in a To" +
        "C.";
            this.SetAsSlideTitleBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.SetAsSlideTitleBtn_OnClick);
            this.SetAsSlideTitleBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.SetAsSlideTitleBtn_PropertyChanging);
            // 
            // ExcelDataGroup
            // 
            this.ExcelDataGroup.Caption = "Excel data";
            this.ExcelDataGroup.Controls.Add(this.UpdatePageBtn);
            this.ExcelDataGroup.Controls.Add(this.UpdateAllBtn);
            this.ExcelDataGroup.Controls.Add(this.UpdateSelectionBtn);
            this.ExcelDataGroup.Controls.Add(this.GoToSourceBtn);
            this.ExcelDataGroup.Controls.Add(this.ShowLinkInfoBtn);
            this.ExcelDataGroup.Controls.Add(this.ReconnectBtn);
            this.ExcelDataGroup.Id = "adxRibbonGroup_9833b2c8822a47d59e516ef2d6f76ec9";
            this.ExcelDataGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ExcelDataGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.ExcelDataGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // UpdatePageBtn
            // 
            this.UpdatePageBtn.Caption = "Refresh Page";
            this.UpdatePageBtn.Glyph = ((object)(IxreLio.Properties.Resources.UpdateOnePowerPoint));
            this.UpdatePageBtn.Id = "adxRibbonButton_a81ce9022e474f9f8603208d6cb4451e";
            this.UpdatePageBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.UpdatePageBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.UpdatePageBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.UpdatePageBtn.SuperTip = "Will try to update every linked object in this documents visible range to the late" +
        "st source version.\r\nOnly works if all of the required files are open.";
            this.UpdatePageBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UpdatePageBtn_OnClick);
            this.UpdatePageBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.UpdatePageBtn_PropertyChanging);
            // 
            // UpdateAllBtn
            // 
            this.UpdateAllBtn.Caption = "Refresh All";
            this.UpdateAllBtn.Glyph = ((object)(IxreLio.Properties.Resources.UpdateAllPowerPoint));
            this.UpdateAllBtn.Id = "adxRibbonButton_e799ae8598e041d9b685144dfc2b81de";
            this.UpdateAllBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.UpdateAllBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.UpdateAllBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.UpdateAllBtn.SuperTip = "Will try to update every linked object in this document to the latest source versi" +
        "on.\r\nOnly works if all of the required files are open.";
            this.UpdateAllBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UpdateAllBtn_OnClick);
            this.UpdateAllBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.UpdateAllBtn_PropertyChanging);
            // 
            // UpdateSelectionBtn
            // 
            this.UpdateSelectionBtn.Caption = "Refresh Selection";
            this.UpdateSelectionBtn.Glyph = ((object)(IxreLio.Properties.Resources.UpdateOneXlsElement));
            this.UpdateSelectionBtn.Id = "adxRibbonButton_f64bd8c2523e474c94b42479e3b7c09b";
            this.UpdateSelectionBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.UpdateSelectionBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.UpdateSelectionBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UpdateSelectionBtn_OnClick);
            this.UpdateSelectionBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.UpdateSelectionBtn_PropertyChanging);
            // 
            // GoToSourceBtn
            // 
            this.GoToSourceBtn.Caption = "Go to Source";
            this.GoToSourceBtn.Glyph = ((object)(IxreLio.Properties.Resources.GotoExcelSource));
            this.GoToSourceBtn.Id = "adxRibbonButton_5b4f86264c6e4eadb5642aa4f5fb4d08";
            this.GoToSourceBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.GoToSourceBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.GoToSourceBtn.SuperTip = "If the source file of the currently selected linked item is open, will select the" +
        " source item that was exported.";
            this.GoToSourceBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GoToSourceBtn_OnClick);
            this.GoToSourceBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.GoToSourceBtn_PropertyChanging);
            // 
            // ShowLinkInfoBtn
            // 
            this.ShowLinkInfoBtn.Caption = "Source Info";
            this.ShowLinkInfoBtn.Glyph = ((object)(IxreLio.Properties.Resources.LinkInfo));
            this.ShowLinkInfoBtn.Id = "adxRibbonButton_7a67cc9c5eb04387a5afcdf43222decf";
            this.ShowLinkInfoBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ShowLinkInfoBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.ShowLinkInfoBtn.ScreenTip = "Source Info";
            this.ShowLinkInfoBtn.SuperTip = resources.GetString("ShowLinkInfoBtn.SuperTip");
            this.ShowLinkInfoBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ShowLinkInfoBtn_OnClick);
            this.ShowLinkInfoBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ShowLinkInfoBtn_PropertyChanging);
            // 
            // ReconnectBtn
            // 
            this.ReconnectBtn.Caption = "Links on Page";
            this.ReconnectBtn.Glyph = ((object)(IxreLio.Properties.Resources.ReconnectLink));
            this.ReconnectBtn.Id = "adxRibbonButton_36c0f24b1720474c959bcf89cf385b89";
            this.ReconnectBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ReconnectBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.ReconnectBtn.ScreenTip = "Links on Page";
            this.ReconnectBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.ReconnectBtn.SuperTip = "This will allow you to reconnect your Link with a new Excel source.";
            this.ReconnectBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ReconnectBtn_OnClick);
            this.ReconnectBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ReconnectBtn_PropertyChanging);
            // 
            // FinalizeGroup
            // 
            this.FinalizeGroup.Caption = "Finalize";
            this.FinalizeGroup.Controls.Add(this.FinalizeBtn);
            this.FinalizeGroup.Controls.Add(this.ToggleFieldShadingBtn);
            this.FinalizeGroup.Id = "adxRibbonGroup_9e24673d69d4455a855f574a4d9f45af";
            this.FinalizeGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FinalizeGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.FinalizeGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // FinalizeBtn
            // 
            this.FinalizeBtn.Caption = "Finalize";
            this.FinalizeBtn.Glyph = ((object)(IxreLio.Properties.Resources.FinalizePPT));
            this.FinalizeBtn.Id = "adxRibbonButton_aa6f1e465b924a15bd4072b052516c9a";
            this.FinalizeBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FinalizeBtn.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.FinalizeBtn.ScreenTip = "Finalize Presentation";
            this.FinalizeBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.FinalizeBtn.SuperTip = "Finalizes the current presentation.";
            this.FinalizeBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FinalizeBtn_OnClick);
            this.FinalizeBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.FinalizeBtn_PropertyChanging);
            // 
            // ToggleFieldShadingBtn
            // 
            this.ToggleFieldShadingBtn.Caption = "Switch to Print Mode";
            this.ToggleFieldShadingBtn.Glyph = ((object)(IxreLio.Properties.Resources.WordHideFields));
            this.ToggleFieldShadingBtn.Id = "adxRibbonButton_7af4826083ce44819293439b53b7eb90";
            this.ToggleFieldShadingBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ToggleFieldShadingBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument;
            this.ToggleFieldShadingBtn.ScreenTip = "Hide Fields";
            this.ToggleFieldShadingBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.ToggleFieldShadingBtn.SuperTip = "This will toggle the field shading in the current document.";
            this.ToggleFieldShadingBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ToggleFieldShadingBtn_OnClick);
            this.ToggleFieldShadingBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.ToggleFieldShadingBtn_PropertyChanging);
            // 
            // FunctionsGroup
            // 
            this.FunctionsGroup.Caption = "JalmeRia Functions";
            this.FunctionsGroup.Controls.Add(this.PushToWordBtn);
            this.FunctionsGroup.Controls.Add(this.PushToPowerPointBtn);
            this.FunctionsGroup.Controls.Add(this.adxRibbonSeparator2);
            this.FunctionsGroup.Controls.Add(this.ShowFormulaAuditBtn);
            this.FunctionsGroup.Controls.Add(this.HighlightExportsBtn);
            this.FunctionsGroup.Id = "adxRibbonGroup_2052af2a4ad64e818b1da7717516e9c1";
            this.FunctionsGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FunctionsGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.FunctionsGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // PushToWordBtn
            // 
            this.PushToWordBtn.Caption = "Push Selection to Word";
            this.PushToWordBtn.Glyph = ((object)(IxreLio.Properties.Resources.ExportToWord));
            this.PushToWordBtn.Id = "adxRibbonButton_33589929c4c64a7e851cc9028a69722e";
            this.PushToWordBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PushToWordBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.PushToWordBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.PushToWordBtn.SuperTip = "Exports the current selection to Word. \r\n\r\nFor this to work, at least one Word fi" +
        "le needs to be opened. Can export: Ranges or Charts as images, Single Cells as te" +
        "xt";
            this.PushToWordBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PushToWordBtn_OnClick);
            // 
            // PushToPowerPointBtn
            // 
            this.PushToPowerPointBtn.Caption = "Push Selection to PowerPoint";
            this.PushToPowerPointBtn.Glyph = ((object)(IxreLio.Properties.Resources.ExportToPpt));
            this.PushToPowerPointBtn.Id = "adxRibbonButton_721d076222b4425d8c88601b841627d9";
            this.PushToPowerPointBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.PushToPowerPointBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.PushToPowerPointBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.PushToPowerPointBtn.SuperTip = "Exports the current selection to PowerPoint. \r\n\r\nFor this to work, at least one " +
        "PowerPoint file needs to be opened. Can export: Ranges or Charts as images, Singl" +
        "e Cells as text";
            this.PushToPowerPointBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PushToPowerPointBtn_OnClick);
            // 
            // adxRibbonSeparator2
            // 
            this.adxRibbonSeparator2.Id = "adxRibbonSeparator_f8f4035e6df94377a5b3d9472886ee34";
            this.adxRibbonSeparator2.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            // 
            // ShowFormulaAuditBtn
            // 
            this.ShowFormulaAuditBtn.Caption = "Show Formula Audit";
            this.ShowFormulaAuditBtn.Glyph = ((object)(IxreLio.Properties.Resources.FormulaAudit));
            this.ShowFormulaAuditBtn.Id = "adxRibbonButton_307fe58340424dc0b0e9e3ae0c90c682";
            this.ShowFormulaAuditBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ShowFormulaAuditBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.ShowFormulaAuditBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.ShowFormulaAuditBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ShowFormulaAuditBtn_OnClick);
            // 
            // HighlightExportsBtn
            // 
            this.HighlightExportsBtn.Caption = "Highlight Exports";
            this.HighlightExportsBtn.Glyph = ((object)(IxreLio.Properties.Resources.HighlightLinks));
            this.HighlightExportsBtn.Id = "adxRibbonButton_b9c7b408e73b4f31a454dd574e4b819e";
            this.HighlightExportsBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HighlightExportsBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.HighlightExportsBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.HighlightExportsBtn.SuperTip = "Highlights all Exports on the current sheet.";
            this.HighlightExportsBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.HighlightExportsBtn_OnClick);
            // 
            // ShortcutGroup
            // 
            this.ShortcutGroup.Caption = "Shortcuts";
            this.ShortcutGroup.Controls.Add(this.JumpToPredecessorBtn);
            this.ShortcutGroup.Controls.Add(this.JumpToDependantBtn);
            this.ShortcutGroup.Controls.Add(this.TraceLoopBtn);
            this.ShortcutGroup.Controls.Add(this.TraceBackHomeBtn);
            this.ShortcutGroup.Controls.Add(this.adxRibbonSeparator1);
            this.ShortcutGroup.Controls.Add(this.JumpToFirstSheetBtn);
            this.ShortcutGroup.Controls.Add(this.JumpToLastSheetBtn);
            this.ShortcutGroup.Id = "adxRibbonGroup_46b0081d3dee417d94d7d19f1c213916";
            this.ShortcutGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ShortcutGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.ShortcutGroup.SuperTip = "Jump to the dependents (where this cell is used) for the current cell.\r\n\r\nCTRL+S" +
        "HIFT+D\r\n\r\nCell must have a formula referencing at least 1 other cell.";
            this.ShortcutGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // JumpToPredecessorBtn
            // 
            this.JumpToPredecessorBtn.Caption = "S";
            this.JumpToPredecessorBtn.Glyph = ((object)(IxreLio.Properties.Resources.TracePrecendents));
            this.JumpToPredecessorBtn.Id = "adxRibbonButton_7e65bd140f554d96af84f0cba49dd7ca";
            this.JumpToPredecessorBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.JumpToPredecessorBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.JumpToPredecessorBtn.SuperTip = "Jump to the precedents/source for the current cell.\r\n\r\nCTRL+SHIFT+S\r\n\r\nCell must" +
        " have a formula referencing at least 1 other cell.";
            this.JumpToPredecessorBtn.Tag = 1;
            this.JumpToPredecessorBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TraceBtn_OnClick);
            // 
            // JumpToDependantBtn
            // 
            this.JumpToDependantBtn.Caption = "D";
            this.JumpToDependantBtn.Glyph = ((object)(IxreLio.Properties.Resources.TraceDependents));
            this.JumpToDependantBtn.Id = "adxRibbonButton_54fd0d14d355451aa02d932dc556fbd3";
            this.JumpToDependantBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.JumpToDependantBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.JumpToDependantBtn.SuperTip = "Jump to the dependents (where this cell is used) for the current cell.\r\n\r\nCTRL+S" +
        "HIFT+D\r\n\r\nCell must have a formula referencing at least 1 other cell.";
            this.JumpToDependantBtn.Tag = 2;
            this.JumpToDependantBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TraceBtn_OnClick);
            // 
            // TraceLoopBtn
            // 
            this.TraceLoopBtn.Caption = "Q";
            this.TraceLoopBtn.Glyph = ((object)(IxreLio.Properties.Resources.TraceLoop));
            this.TraceLoopBtn.Id = "adxRibbonButton_cda7318c931e4fb5a3e6148be047ddd5";
            this.TraceLoopBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TraceLoopBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.TraceLoopBtn.SuperTip = resources.GetString("TraceLoopBtn.SuperTip");
            this.TraceLoopBtn.Tag = 3;
            this.TraceLoopBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TraceBtn_OnClick);
            // 
            // TraceBackHomeBtn
            // 
            this.TraceBackHomeBtn.Caption = "H";
            this.TraceBackHomeBtn.Glyph = ((object)(IxreLio.Properties.Resources.TraceBack));
            this.TraceBackHomeBtn.Id = "adxRibbonButton_33bf6f1c1d334863949e84f040526b90";
            this.TraceBackHomeBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TraceBackHomeBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.TraceBackHomeBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.TraceBackHomeBtn.SuperTip = "Jump back Home: the starting cell where you pressed CTRL+SHIFT+S/D.\r\n\r\nCTRL+SHIFT" +
        "+H\r\n\r\nSee the bar at the bottom for the cell you\'ll jump to.";
            this.TraceBackHomeBtn.Tag = 4;
            this.TraceBackHomeBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.TraceBtn_OnClick);
            // 
            // adxRibbonSeparator1
            // 
            this.adxRibbonSeparator1.Id = "adxRibbonSeparator_99c6af0e1b8742e49f730206552c2979";
            this.adxRibbonSeparator1.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            // 
            // JumpToFirstSheetBtn
            // 
            this.JumpToFirstSheetBtn.Caption = "First Sheet";
            this.JumpToFirstSheetBtn.Glyph = ((object)(IxreLio.Properties.Resources.JumpToFirstSheet));
            this.JumpToFirstSheetBtn.Id = "adxRibbonButton_44babba6031841a59efbcd42587defcd";
            this.JumpToFirstSheetBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.JumpToFirstSheetBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.JumpToFirstSheetBtn.ScreenTip = "Go to first sheet";
            this.JumpToFirstSheetBtn.SuperTip = "Activates the first sheet in the current workbook.\r\n\r\nCTRL+ALT+HOME";
            this.JumpToFirstSheetBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.JumpToFirstSheetBtn_OnClick);
            // 
            // JumpToLastSheetBtn
            // 
            this.JumpToLastSheetBtn.Caption = "Last Sheet";
            this.JumpToLastSheetBtn.Glyph = ((object)(IxreLio.Properties.Resources.JumpToLastSheet));
            this.JumpToLastSheetBtn.Id = "adxRibbonButton_afe10eb6626147ff8adf835cf47aac83";
            this.JumpToLastSheetBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.JumpToLastSheetBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.JumpToLastSheetBtn.ScreenTip = "Go to last sheet";
            this.JumpToLastSheetBtn.SuperTip = "Activates the last sheet in the current workbook.\r\n\r\nCTRL+ALT+END";
            this.JumpToLastSheetBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.JumpToLastSheetBtn_OnClick);
            // 
            // FileAnalyzerGroup
            // 
            this.FileAnalyzerGroup.Caption = "Excel Extras";
            this.FileAnalyzerGroup.Controls.Add(this.FileAnalyzerBtn);
            this.FileAnalyzerGroup.Controls.Add(this.ExportHardCopyBtn);
            this.FileAnalyzerGroup.Id = "adxRibbonGroup_98092075268f4550b255425004736be9";
            this.FileAnalyzerGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FileAnalyzerGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.FileAnalyzerGroup.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // FileAnalyzerBtn
            // 
            this.FileAnalyzerBtn.Caption = "Analyze File";
            this.FileAnalyzerBtn.Glyph = ((object)(IxreLio.Properties.Resources.FileAnalyser));
            this.FileAnalyzerBtn.Id = "adxRibbonButton_5a62d8b712514c71916c3fd81ba6857a";
            this.FileAnalyzerBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.FileAnalyzerBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.FileAnalyzerBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.FileAnalyzerBtn.SuperTip = "Analyzes the current excel file for broken names, links and large images. This he" +
        "lps you to can improve file size and performance of the current file.";
            this.FileAnalyzerBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.FileAnalyzerBtn_OnClick);
            this.FileAnalyzerBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.FileAnalyzerBtn_PropertyChanging);
            // 
            // ExportHardCopyBtn
            // 
            this.ExportHardCopyBtn.Caption = "Export hard copy";
            this.ExportHardCopyBtn.Glyph = ((object)(IxreLio.Properties.Resources.ExportHardCopy));
            this.ExportHardCopyBtn.Id = "adxRibbonButton_1a939a5b335549a7858c69a52d208b44";
            this.ExportHardCopyBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ExportHardCopyBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.ExportHardCopyBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.ExportHardCopyBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ExportHardCopyBtn_OnClick);
            // 
            // LicenseGroup
            // 
            this.LicenseGroup.Caption = "JalmeRia License";
            this.LicenseGroup.Controls.Add(this.LogInBtn);
            this.LicenseGroup.Id = "adxRibbonGroup_aebc55b76ad54aad8e27a0c028859524";
            this.LicenseGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LicenseGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook | AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            // 
            // LogInBtn
            // 
            this.LogInBtn.Caption = "Log In";
            this.LogInBtn.Glyph = ((object)(IxreLio.Properties.Resources.LogIn));
            this.LogInBtn.Id = "adxRibbonButton_08af99cf1232475bb551015c02d76c4f";
            this.LogInBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.LogInBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook | AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.LogInBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.LogInBtn.SuperTip = "Logs you in or out of JalmeRia.";
            this.LogInBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.LogInBtn_OnClick);
            this.LogInBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LogInBtn_PropertyChanging);
            // 
            // HelpGroup
            // 
            this.HelpGroup.Caption = "Help";
            this.HelpGroup.Controls.Add(this.ShowHelpBtn);
            this.HelpGroup.Id = "adxRibbonGroup_ff99506987a54181b284eb85848a958b";
            this.HelpGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.HelpGroup.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook | AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            // 
            // ShowHelpBtn
            // 
            this.ShowHelpBtn.Caption = "Show Help";
            this.ShowHelpBtn.Glyph = ((object)(IxreLio.Properties.Resources.Help));
            this.ShowHelpBtn.Id = "adxRibbonButton_24791ae3d8f941a5b8b0098a10bbf199";
            this.ShowHelpBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ShowHelpBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook | AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.ShowHelpBtn.Size = AddinExpress.MSO.ADXRibbonXControlSize.ddsLarge;
            this.ShowHelpBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ShowHelpBtn_OnClick);
            // 
            // PowerPointEvents
            // 
            this.PowerPointEvents.WindowSelectionChange += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxPowerPointAppEvents1_WindowSelectionChange);
            this.PowerPointEvents.PresentationClose += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxPowerPointAppEvents1_PresentationClose);
            this.PowerPointEvents.PresentationOpen += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxPowerPointAppEvents1_PresentationOpen);
            this.PowerPointEvents.SlideSelectionChanged += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxPowerPointAppEvents1_SlideSelectionChanged);
            // 
            // WordEvents
            // 
            this.WordEvents.WindowSelectionChange += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.WordEvents_WindowSelectionChange);
            // 
            // ExcelSharedContextMenu
            // 
            this.ExcelSharedContextMenu.ContextMenuNames.AddRange(new string[] {
                "Excel.ContextMenuCell",
                "Excel.ContextMenuChartArea",
                "Excel.ContextMenuGraphic",
                "Excel.ContextMenuChartGridlines",
                "Excel.ContextMenuPicture"});
            this.ExcelSharedContextMenu.Controls.Add(this.CtxPushToWordBtn);
            this.ExcelSharedContextMenu.Controls.Add(this.CtxPushToPowerPointBtn);
            this.ExcelSharedContextMenu.Controls.Add(this.CtxFormulaAuditBtn);
            this.ExcelSharedContextMenu.Controls.Add(this.adxRibbonMenuSeparator3);
            this.ExcelSharedContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.ExcelSharedContextMenu.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // CtxPushToWordBtn
            // 
            this.CtxPushToWordBtn.Caption = "Push to Word";
            this.CtxPushToWordBtn.Glyph = ((object)(IxreLio.Properties.Resources.ExportToWord));
            this.CtxPushToWordBtn.Id = "adxRibbonButton_024d4cd14316467787e43c0e88865950";
            this.CtxPushToWordBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxPushToWordBtn.InsertBeforeIdMso = "Cut";
            this.CtxPushToWordBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.CtxPushToWordBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PushToWordBtn_OnClick);
            // 
            // CtxPushToPowerPointBtn
            // 
            this.CtxPushToPowerPointBtn.Caption = "Push to PowerPoint";
            this.CtxPushToPowerPointBtn.Glyph = ((object)(IxreLio.Properties.Resources.ExportToPpt));
            this.CtxPushToPowerPointBtn.Id = "adxRibbonButton_b74c7e5a5bfa4f2c84b89ec519fa65c4";
            this.CtxPushToPowerPointBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxPushToPowerPointBtn.InsertBeforeIdMso = "Cut";
            this.CtxPushToPowerPointBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.CtxPushToPowerPointBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.PushToPowerPointBtn_OnClick);
            // 
            // CtxFormulaAuditBtn
            // 
            this.CtxFormulaAuditBtn.Caption = "Show Formula Audit";
            this.CtxFormulaAuditBtn.Glyph = ((object)(IxreLio.Properties.Resources.FormulaAudit));
            this.CtxFormulaAuditBtn.Id = "adxRibbonButton_861e835a7a034965bfc154a776395b0a";
            this.CtxFormulaAuditBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxFormulaAuditBtn.InsertBeforeIdMso = "Cut";
            this.CtxFormulaAuditBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            this.CtxFormulaAuditBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ShowFormulaAuditBtn_OnClick);
            // 
            // adxRibbonMenuSeparator3
            // 
            this.adxRibbonMenuSeparator3.Caption = "adxRibbonMenuSeparator3";
            this.adxRibbonMenuSeparator3.Id = "adxRibbonMenuSeparator_35a5e050e776436bb8a5f7c364abad0b";
            this.adxRibbonMenuSeparator3.InsertBeforeIdMso = "Cut";
            this.adxRibbonMenuSeparator3.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            // 
            // UpdateContextMenu
            // 
            this.UpdateContextMenu.ContextMenuNames.AddRange(new string[] {
                "PowerPoint.ContextMenuPicture",
                "PowerPoint.ContextMenuTable",
                "PowerPoint.ContextMenuSpell",
                "PowerPoint.ContextMenuTextEdit",
                "PowerPoint.ContextMenuShape",
                "Word.ContextMenuField",
                "Word.ContextMenuPicture",
                "Word.ContextMenuHyperlink"});
            this.UpdateContextMenu.Controls.Add(this.CtxIsFinalizedBtn);
            this.UpdateContextMenu.Controls.Add(this.CtxUpdateCellBtn);
            this.UpdateContextMenu.Controls.Add(this.CtxUpdateSelectionBtn);
            this.UpdateContextMenu.Controls.Add(this.CtxNoLinkBtn);
            this.UpdateContextMenu.Controls.Add(this.CtxGoToSourceBtn);
            this.UpdateContextMenu.Controls.Add(this.CtxShowLinkInfoBtn);
            this.UpdateContextMenu.Controls.Add(this.adxRibbonMenuSeparator1);
            this.UpdateContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.UpdateContextMenu.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // CtxIsFinalizedBtn
            // 
            this.CtxIsFinalizedBtn.Caption = "Is Finalized";
            this.CtxIsFinalizedBtn.Glyph = ((object)(IxreLio.Properties.Resources.VVLogo));
            this.CtxIsFinalizedBtn.Id = "adxRibbonButton_ce119551d231455a9e9f38cfbca2ac88";
            this.CtxIsFinalizedBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxIsFinalizedBtn.InsertBeforeIdMso = "Cut";
            this.CtxIsFinalizedBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.CtxIsFinalizedBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.FinalizeBtn_PropertyChanging);
            // 
            // CtxUpdateCellBtn
            // 
            this.CtxUpdateCellBtn.Caption = "Refresh Current Cell";
            this.CtxUpdateCellBtn.Glyph = ((object)(IxreLio.Properties.Resources.UpdateOnePowerPoint));
            this.CtxUpdateCellBtn.Id = "adxRibbonButton_c72e63b5c5e84713965022e3e234a9d0";
            this.CtxUpdateCellBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxUpdateCellBtn.InsertBeforeIdMso = "Cut";
            this.CtxUpdateCellBtn.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.CtxUpdateCellBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.CtxUpdateCellBtn_OnClick);
            this.CtxUpdateCellBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.CtxUpdateCellBtn_PropertyChanging);
            // 
            // CtxUpdateSelectionBtn
            // 
            this.CtxUpdateSelectionBtn.Caption = "Update Selection";
            this.CtxUpdateSelectionBtn.Glyph = ((object)(IxreLio.Properties.Resources.UpdateOneXlsElement));
            this.CtxUpdateSelectionBtn.Id = "adxRibbonButton_414f80f7a64e45ae8da1a94187d78d09";
            this.CtxUpdateSelectionBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxUpdateSelectionBtn.InsertBeforeIdMso = "Cut";
            this.CtxUpdateSelectionBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.CtxUpdateSelectionBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UpdateSelectionBtn_OnClick);
            this.CtxUpdateSelectionBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.UpdateSelectionBtn_PropertyChanging);
            // 
            // CtxNoLinkBtn
            // 
            this.CtxNoLinkBtn.Caption = "Not VV linked";
            this.CtxNoLinkBtn.Glyph = ((object)(IxreLio.Properties.Resources.VVLogo));
            this.CtxNoLinkBtn.Id = "adxRibbonButton_61a30d787dc646efb799e0e673f42816";
            this.CtxNoLinkBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxNoLinkBtn.InsertBeforeIdMso = "Cut";
            this.CtxNoLinkBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.CtxNoLinkBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.CtxNoLinkBtn_PropertyChanging);
            // 
            // CtxGoToSourceBtn
            // 
            this.CtxGoToSourceBtn.Caption = "Go to Source";
            this.CtxGoToSourceBtn.Glyph = ((object)(IxreLio.Properties.Resources.GotoExcelSource));
            this.CtxGoToSourceBtn.Id = "adxRibbonButton_5a7571cd91df4e8d93211ad67bd382ca";
            this.CtxGoToSourceBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxGoToSourceBtn.InsertBeforeIdMso = "Cut";
            this.CtxGoToSourceBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.CtxGoToSourceBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.GoToSourceBtn_OnClick);
            this.CtxGoToSourceBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.CtxGoToSourceBtn_PropertyChanging);
            // 
            // CtxShowLinkInfoBtn
            // 
            this.CtxShowLinkInfoBtn.Caption = "Source Info";
            this.CtxShowLinkInfoBtn.Glyph = ((object)(IxreLio.Properties.Resources.LinkInfo));
            this.CtxShowLinkInfoBtn.Id = "adxRibbonButton_d8caecf77bec44ae83084d5f8bb6647e";
            this.CtxShowLinkInfoBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.CtxShowLinkInfoBtn.InsertBeforeIdMso = "Cut";
            this.CtxShowLinkInfoBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.CtxShowLinkInfoBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.ShowLinkInfoBtn_OnClick);
            this.CtxShowLinkInfoBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.CtxGoToSourceBtn_PropertyChanging);
            // 
            // adxRibbonMenuSeparator1
            // 
            this.adxRibbonMenuSeparator1.Caption = "adxRibbonMenuSeparator1";
            this.adxRibbonMenuSeparator1.Id = "adxRibbonMenuSeparator_2550cf826d19499d8587de223c3dfc4d";
            this.adxRibbonMenuSeparator1.InsertBeforeIdMso = "Cut";
            this.adxRibbonMenuSeparator1.Ribbons = AddinExpress.MSO.ADXRibbons.wdDocument | AddinExpress.MSO.ADXRibbons.ppPresentation;
            // 
            // PowerPointContextMenu
            // 
            this.PowerPointContextMenu.ContextMenuNames.AddRange(new string[] {
                "PowerPoint.ContextMenuFrame"});
            this.PowerPointContextMenu.Controls.Add(this.adxRibbonMenuSeparator2);
            this.PowerPointContextMenu.Controls.Add(this.ctxUpdateSlideBtn);
            this.PowerPointContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.PowerPointContextMenu.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.LicensedFeature_PropertyChanging);
            // 
            // adxRibbonMenuSeparator2
            // 
            this.adxRibbonMenuSeparator2.Caption = "adxRibbonMenuSeparator2";
            this.adxRibbonMenuSeparator2.Id = "adxRibbonMenuSeparator_804c84b05b2b4c77bd3d8569601bd6d7";
            this.adxRibbonMenuSeparator2.InsertBeforeIdMso = "Cut";
            this.adxRibbonMenuSeparator2.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            // 
            // ctxUpdateSlideBtn
            // 
            this.ctxUpdateSlideBtn.Caption = "Update Slide";
            this.ctxUpdateSlideBtn.Glyph = ((object)(IxreLio.Properties.Resources.UpdateAllPowerPoint));
            this.ctxUpdateSlideBtn.Id = "adxRibbonButton_d5ac0360bc784ca7a94c2a8b93fb7801";
            this.ctxUpdateSlideBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ctxUpdateSlideBtn.InsertBeforeIdMso = "Cut";
            this.ctxUpdateSlideBtn.Ribbons = AddinExpress.MSO.ADXRibbons.ppPresentation;
            this.ctxUpdateSlideBtn.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.UpdatePageBtn_OnClick);
            this.ctxUpdateSlideBtn.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.UpdatePageBtn_PropertyChanging);
            // 
            // LinkInfoPane
            // 
            this.LinkInfoPane.ControlProgID = "IxreLio.Common.ExcelLinks.Information.LinkInfoPane";
            this.LinkInfoPane.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)((AddinExpress.MSO.ADXOfficeHostApp.ohaWord | AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint)));
            this.LinkInfoPane.Title = "Source Info";
            this.LinkInfoPane.Visible = false;
            this.LinkInfoPane.Width = 720;
            // 
            // LinksOnItemPane
            // 
            this.LinksOnItemPane.ControlProgID = "IxreLio.Common.ExcelLinks.Lists.LinksOnItemPane";
            this.LinksOnItemPane.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)((AddinExpress.MSO.ADXOfficeHostApp.ohaWord | AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint)));
            this.LinksOnItemPane.Title = "Linked Items";
            this.LinksOnItemPane.Visible = false;
            this.LinksOnItemPane.Width = 720;
            // 
            // HelpPane
            // 
            this.HelpPane.ControlProgID = "IxreLio.Common.UI.TaskPanes.JalmeRiaHelpPane";
            this.HelpPane.Title = "Help";
            this.HelpPane.Visible = false;
            this.HelpPane.Width = 720;
            // 
            // WebPane
            // 
            this.WebPane.ControlProgID = "IxreLio.Common.UI.TaskPanes.JalmeRiaWebPane";
            this.WebPane.Title = "JalmeRia";
            this.WebPane.Visible = false;
            this.WebPane.Width = 720;
            // 
            // FileCleanerPane
            // 
            this.FileCleanerPane.ControlProgID = "IxreLio.Excel.FileCleaner.FileCleanerPane";
            this.FileCleanerPane.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.FileCleanerPane.Title = "File Cleaning";
            this.FileCleanerPane.Visible = false;
            this.FileCleanerPane.Width = 720;
            // 
            // LinkHighlightPane
            // 
            this.LinkHighlightPane.ControlProgID = "IxreLio.Excel.LinkHighlighting.LinkHighlightPane";
            this.LinkHighlightPane.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.LinkHighlightPane.Title = "Exported Items";
            this.LinkHighlightPane.Visible = false;
            this.LinkHighlightPane.Width = 720;
            // 
            // FormulaAuditPane
            // 
            this.FormulaAuditPane.ControlProgID = "IxreLio.Excel.Tracing.FormulaAudit.FormulaAuditPane";
            this.FormulaAuditPane.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.FormulaAuditPane.Title = "Formula Audit";
            this.FormulaAuditPane.Visible = false;
            this.FormulaAuditPane.Width = 720;
            // 
            // HardCopyPane
            // 
            this.HardCopyPane.ControlProgID = "IxreLio.Excel.Export.HardCopyPane";
            this.HardCopyPane.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.HardCopyPane.Title = "Create Hard Copy";
            this.HardCopyPane.Visible = false;
            this.HardCopyPane.Width = 500;
            // 
            // TocSlidePane
            // 
            this.TocSlidePane.ControlProgID = "IxreLio.PowerPoint.TOC.TocPropertyPane";
            this.TocSlidePane.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint;
            this.TocSlidePane.Title = "Edit ToC slides";
            this.TocSlidePane.Visible = false;
            this.TocSlidePane.Width = 500;
            // 
            // TraceFormulasBtn
            // 
            this.TraceFormulasBtn.Caption = "Show Formula Audit";
            this.TraceFormulasBtn.Glyph = ((object)(IxreLio.Properties.Resources.FormulaAudit));
            this.TraceFormulasBtn.Id = "adxRibbonButton_946f00d8d27540c28c8104bfb91647b7";
            this.TraceFormulasBtn.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.TraceFormulasBtn.InsertBeforeIdMso = "Cut";
            this.TraceFormulasBtn.Ribbons = AddinExpress.MSO.ADXRibbons.wbWorkbook;
            // 
            // ThisAddIn
            // 
            this.AddinName = "JalmeRia";
            this.HandleShortcuts = true;
            this.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)((AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaWord)
                            | AddinExpress.MSO.ADXOfficeHostApp.ohaPowerPoint));
            this.TaskPanes.Add(this.LinkInfoPane);
            this.TaskPanes.Add(this.LinksOnItemPane);
            this.TaskPanes.Add(this.HelpPane);
            this.TaskPanes.Add(this.WebPane);
            this.TaskPanes.Add(this.FileCleanerPane);
            this.TaskPanes.Add(this.LinkHighlightPane);
            this.TaskPanes.Add(this.FormulaAuditPane);
            this.TaskPanes.Add(this.HardCopyPane);
            this.TaskPanes.Add(this.TocSlidePane);
        }

        private AddinExpress.MSO.ADXRibbonTab JalmeRiaRibbon;
        private AddinExpress.MSO.ADXRibbonGroup InfoGroup;
        private AddinExpress.MSO.ADXRibbonButton InfoBtn;
        private AddinExpress.MSO.ADXRibbonGroup FunctionsGroup;
        private AddinExpress.MSO.ADXRibbonButton PushToWordBtn;
        private AddinExpress.MSO.ADXRibbonButton PushToPowerPointBtn;
        private AddinExpress.MSO.ADXRibbonButton ShowFormulaAuditBtn;
        private AddinExpress.MSO.ADXRibbonButton HighlightExportsBtn;
        private AddinExpress.MSO.ADXRibbonGroup ShortcutGroup;
        /// <summary>
        /// Tag 1 selects precedents in TraceBtn_OnClick; the next three buttons carry Tags 2, 3 and
        /// 4.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton JumpToPredecessorBtn;
        private AddinExpress.MSO.ADXRibbonButton JumpToDependantBtn;
        private AddinExpress.MSO.ADXRibbonButton TraceLoopBtn;
        private AddinExpress.MSO.ADXRibbonButton TraceBackHomeBtn;
        private AddinExpress.MSO.ADXRibbonGroup FileAnalyzerGroup;
        private AddinExpress.MSO.ADXRibbonButton FileAnalyzerBtn;
        private AddinExpress.MSO.ADXRibbonGroup LicenseGroup;
        private AddinExpress.MSO.ADXRibbonButton LogInBtn;
        private AddinExpress.MSO.ADXRibbonGroup HelpGroup;
        private AddinExpress.MSO.ADXRibbonButton ShowHelpBtn;
        private AddinExpress.MSO.ADXRibbonGroup ExcelDataGroup;
        private AddinExpress.MSO.ADXRibbonButton UpdatePageBtn;
        private AddinExpress.MSO.ADXRibbonButton UpdateAllBtn;
        private AddinExpress.MSO.ADXRibbonButton UpdateSelectionBtn;
        private AddinExpress.MSO.ADXRibbonButton GoToSourceBtn;
        private AddinExpress.MSO.ADXRibbonButton ShowLinkInfoBtn;
        private AddinExpress.MSO.ADXRibbonButton ReconnectBtn;
        private AddinExpress.MSO.ADXRibbonGroup FinalizeGroup;
        private AddinExpress.MSO.ADXRibbonButton FinalizeBtn;
        private AddinExpress.MSO.ADXRibbonButton ToggleFieldShadingBtn;
        /// <summary>
        /// Handed to ExcelEventController when the add-in initializes and again at shutdown, in
        /// Excel only.
        /// </summary>
        private AddinExpress.MSO.ADXExcelAppEvents ExcelEvents;
        /// <summary>
        /// Its four handlers are attached in InitializeComponent; two of them feed the throttled
        /// SelectionChange path.
        /// </summary>
        private AddinExpress.MSO.ADXPowerPointAppEvents PowerPointEvents;
        private AddinExpress.MSO.ADXWordAppEvents WordEvents;
        private AddinExpress.MSO.ADXRibbonGroup TocGroup;
        /// <summary>
        /// Invalidated only when running in Excel; its visibility follows the login state through
        /// LicensedFeature_PropertyChanging.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonContextMenu ExcelSharedContextMenu;
        private AddinExpress.MSO.ADXRibbonContextMenu UpdateContextMenu;
        private AddinExpress.MSO.ADXRibbonContextMenu PowerPointContextMenu;
        /// <summary>
        /// Uses FinalizeBtn_PropertyChanging, which shows it in the context menu only for finalized
        /// files.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton CtxIsFinalizedBtn;
        private AddinExpress.MSO.ADXRibbonButton CtxUpdateSelectionBtn;
        private AddinExpress.MSO.ADXRibbonButton CtxNoLinkBtn;
        private AddinExpress.MSO.ADXRibbonButton CtxGoToSourceBtn;
        private AddinExpress.MSO.ADXRibbonButton CtxShowLinkInfoBtn;
        private AddinExpress.MSO.ADXRibbonMenuSeparator adxRibbonMenuSeparator1;
        private AddinExpress.MSO.ADXRibbonMenuSeparator adxRibbonMenuSeparator2;
        private AddinExpress.MSO.ADXRibbonButton ctxUpdateSlideBtn;
        private AddinExpress.MSO.ADXRibbonButton CtxPushToWordBtn;
        private AddinExpress.MSO.ADXRibbonButton CtxPushToPowerPointBtn;
        private AddinExpress.MSO.ADXRibbonMenuSeparator adxRibbonMenuSeparator3;
        /// <summary>
        /// The task panes are internal rather than private like the ribbon controls, so other code
        /// in the assembly can reach them through Instance, as OpenWebPane does with WebPane.
        /// </summary>
        internal AddinExpress.MSO.ADXTaskPane LinkInfoPane;
        internal AddinExpress.MSO.ADXTaskPane LinksOnItemPane;
        internal AddinExpress.MSO.ADXTaskPane HelpPane;
        internal AddinExpress.MSO.ADXTaskPane WebPane;
        internal AddinExpress.MSO.ADXTaskPane FileCleanerPane;
        internal AddinExpress.MSO.ADXTaskPane LinkHighlightPane;
        internal AddinExpress.MSO.ADXTaskPane FormulaAuditPane;
        private AddinExpress.MSO.ADXRibbonButton ExportHardCopyBtn;
        internal AddinExpress.MSO.ADXTaskPane HardCopyPane;
        private AddinExpress.MSO.ADXRibbonButton JumpToFirstSheetBtn;
        private AddinExpress.MSO.ADXRibbonButton JumpToLastSheetBtn;
        private AddinExpress.MSO.ADXRibbonButton AddNewTocSlideBtn;
        private AddinExpress.MSO.ADXRibbonButton EditTocRangeBtn;
        private AddinExpress.MSO.ADXRibbonButton SetAsSlideTitleBtn;
        internal AddinExpress.MSO.ADXTaskPane TocSlidePane;
        private AddinExpress.MSO.ADXRibbonButton TraceFormulasBtn;
        private AddinExpress.MSO.ADXRibbonButton CtxFormulaAuditBtn;
        private AddinExpress.MSO.ADXRibbonButton UpdateTocBtn;
        private AddinExpress.MSO.ADXRibbonSeparator adxRibbonSeparator2;
        private AddinExpress.MSO.ADXRibbonSeparator adxRibbonSeparator1;
        private AddinExpress.MSO.ADXRibbonButton CtxUpdateCellBtn;
        #endregion
    }
}
