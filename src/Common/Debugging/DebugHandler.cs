/*
 * Coordinates debugging across two Office host apps while a devenv process is running.
 * StartDebugging picks a partner for the current host and asks the user to confirm. It records the
 * choice as empty marker files in the debugging-target folder, kills any running partner instance
 * and starts a new one from a fixed path. One marker names the target; a CURR_DBG_ marker names
 * the host that started the session. The folder is deleted when that starting host is no longer
 * running. IsRunning limits the sequence to one attempt per process.
 */
using AddinExpress.MSO;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxreLio.Common.LocalStorage;

namespace IxreLio.Common.Debugging
{
    static class DebugHandler
    {
        /// <summary>
        /// Marks the file that names the starting host, as distinct from the unprefixed file that
        /// names the target.
        /// </summary>
        const string CURRENT_HOST_FILE_PREFIX = "CURR_DBG_";
        const string OFFICEPATH = @"C:\Program Files\Microsoft Office\root\Office16\";
        internal static ADXOfficeHostApp CurrentSession { get; private set; }
        internal static string ProcessName { get; private set; }
        internal static int ProcessID { get; private set; } = -1;
        internal static bool IsRunning { get; private set; }
        internal static void StartDebugging()
        {
            if (!IsIdeRunning()) return;
            if (IsRunning) return;

            ADXOfficeHostApp target = GetAppropriateDebugTarget();
            // GetCurrentTarget returns a target recorded by an earlier session, or its argument
            // when none is recorded. This host stops here only when it is itself the recorded
            // target.
            if (GetCurrentTarget(target) == ThisAddIn.Instance.HostType) return; // already debugging with this ide

            if (target == ThisAddIn.Instance.HostType) return; // calling from same host
            // Hosts without a partner get the enum's default from GetAppropriateDebugTarget and
            // stop here.
            if (target == default(ADXOfficeHostApp)) return; // NO DEBUGGING
            DialogResult result = MessageBox.Show("Start Debugging with second office app?\n\nWARNING: This will end all running instances of the other office app set in your Debugging Controller. Make sure you have no unsaved work! (PP, WD or XL)", "Debugging", MessageBoxButtons.YesNo);
            if (result != DialogResult.Yes)
            {
                // Declining still sets IsRunning, so the prompt is not shown again in this
                // process.
                IsRunning = true;
                return;
            }
            // Order matters here. SetCurrentDebuggingTarget deletes and recreates the folder, and
            // only afterwards can WriteCurrentHostFile add the CURR_DBG_ marker.
            // WriteCurrentHostFile does nothing when the folder is missing.
            SetCurrentDebuggingTarget(target);
            WriteCurrentHostFile();
            IsRunning = true;
            CurrentSession = target;
            string processName = GetProcessName(target);
            string execPath = GetExecPath(target);
            if (string.IsNullOrEmpty(execPath)) return;
            if (string.IsNullOrEmpty(processName)) return;
            StartDebuggingApp(execPath, processName);
        }
        private static ADXOfficeHostApp GetAppropriateDebugTarget()
        {
            switch (ThisAddIn.Instance.HostType)
            {
                case ADXOfficeHostApp.ohaExcel: return ADXOfficeHostApp.ohaPowerPoint;
                case ADXOfficeHostApp.ohaWord: return ADXOfficeHostApp.ohaExcel;
                case ADXOfficeHostApp.ohaPowerPoint: return ADXOfficeHostApp.ohaExcel;
                default: return default(ADXOfficeHostApp);
            }
        }
        /// <summary>
        /// Deletes the debugging target folder with all its files
        /// </summary>
        private static void RemoveCurrentTargetLockFile()
        {
            string folder = LocalStorageController.GetFolderPath(StorageLocation.DebuggingTarget);
            if (string.IsNullOrEmpty(folder)) return;
            if (!Directory.Exists(folder)) return;
            // Deletion errors, such as a file held open, are ignored and leave the folder in
            // place.
            try { Directory.Delete(folder, true); } catch { }
        }
        /// <summary>
        /// Looks for the first CURR_DBG_ file whose suffix parses as a host, and returns true only
        /// if that host's process is running. For example, CURR_DBG_ohaWord.txt counts while a
        /// WINWORD process exists.
        /// </summary>
        private static bool CheckLastSessionHostStillRunning()
        {
            string folder = LocalStorageController.GetFolderPath(StorageLocation.DebuggingTarget);
            if (string.IsNullOrEmpty(folder)) return false;
            if (!Directory.Exists(folder)) return false;
            string[] currentTargetFiles = Directory.GetFiles(folder);
            if (currentTargetFiles == null || currentTargetFiles.Length == 0) return false;
            foreach (string file in currentTargetFiles)
            {
                string fileName = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrEmpty(fileName)) continue;
                if (fileName.StartsWith(CURRENT_HOST_FILE_PREFIX))
                {
                    string fileWithoutPrefix = fileName.Replace(CURRENT_HOST_FILE_PREFIX, "");
                    if (!string.IsNullOrEmpty(fileWithoutPrefix))
                    {
                        if (Enum.TryParse(fileWithoutPrefix, out ADXOfficeHostApp host))
                        {
                            string process = GetProcessName(host);
                            if (process == default) return false;
                            if (FindRunningProcess(process) == default) return false;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The presence of any process named devenv is taken as the IDE being open.
        /// </summary>
        private static bool IsIdeRunning() => FindRunningProcess("devenv") != null;

        private static void WriteCurrentHostFile()
        {
            string folder = LocalStorageController.GetFolderPath(StorageLocation.DebuggingTarget);
            if (string.IsNullOrEmpty(folder)) return;
            if (!Directory.Exists(folder)) return;
            string fileName = Enum.GetName(typeof(ADXOfficeHostApp), ThisAddIn.Instance.HostType);
            if (string.IsNullOrEmpty(fileName)) return;
            // File.Create returns an open stream; disposing it at once leaves an empty marker
            // whose name alone carries the information.
            File.Create(Path.Combine(folder, CURRENT_HOST_FILE_PREFIX + fileName + ".txt")).Dispose();
        }

        /// <summary>
        /// Stale markers are cleared first. Afterwards the first unprefixed file name that parses
        /// as a host wins; with no such file, the passed host is returned.
        /// </summary>
        private static ADXOfficeHostApp GetCurrentTarget(ADXOfficeHostApp host)
        {
            CleanUpIfDebuggingExitedAbnormally();
            string folder = LocalStorageController.GetFolderPath(StorageLocation.DebuggingTarget);
            if (string.IsNullOrEmpty(folder)) return host;
            if (!Directory.Exists(folder)) return host;
            string[] currentTargetFiles = Directory.GetFiles(folder);
            if (currentTargetFiles == null || currentTargetFiles.Length == 0) return host;
            foreach (string file in currentTargetFiles)
            {
                string fileName = Path.GetFileNameWithoutExtension(file);
                if (!string.IsNullOrEmpty(fileName) && !fileName.StartsWith(CURRENT_HOST_FILE_PREFIX))
                {
                    if (Enum.TryParse(fileName, out ADXOfficeHostApp target))
                    {
                        return target;
                    }
                }
            }
            return host;
        }
        private static void CleanUpIfDebuggingExitedAbnormally()
        {
            if (!CheckLastSessionHostStillRunning())
            {
                RemoveCurrentTargetLockFile();
            }
        }
        private static bool SetCurrentDebuggingTarget(ADXOfficeHostApp host)
        {
            string folder = LocalStorageController.GetFolderPath(StorageLocation.DebuggingTarget);
            RemoveCurrentTargetLockFile();
            try
            {
                // A failure to create the folder returns false, and no target marker is written.
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            }
            catch
            {
                return false;
            }
            string fileName = Enum.GetName(typeof(ADXOfficeHostApp), host);
            File.Create(Path.Combine(folder, fileName + ".txt")).Dispose();
            return true;
        }
        private static string GetProcessName(ADXOfficeHostApp host)
        {
            return host switch
            {
                ADXOfficeHostApp.ohaExcel => "EXCEL",
                ADXOfficeHostApp.ohaWord => "WINWORD",
                ADXOfficeHostApp.ohaPowerPoint => "POWERPNT",
                _ => null 
            };
        }
        private static string GetExecPath(ADXOfficeHostApp host)
        {
            string execName = GetProcessName(host);
            if (string.IsNullOrEmpty(execName)) return null;
            return Path.Combine(OFFICEPATH, execName + ".EXE");
        }
        private static Process FindRunningProcess(params string[] names)
        {
            if (names == null || names.Length == 0) return null;
            // ProcessName has no ".exe" extension, so names are compared as "EXCEL" rather than
            // "EXCEL.EXE".
            foreach (Process p in Process.GetProcesses().ToList())
            {
                if (names.Contains(p.ProcessName))
                {
                    return p;
                }
            }
            return null;
        }
        private static void StartDebuggingApp(string path, string processName)
        {
            Process oldProcess = FindRunningProcess(processName);
            // Only the first matching process is killed before the new instance starts.
            oldProcess?.Kill();
            Process process = Process.Start(path);
            if (process == null) return;
            // These stay -1 and null unless Process.Start returns a process.
            ProcessID = process.Id;
            ProcessName = process.ProcessName;
        }
        internal static void StopDebugging()
        {
            // Two rounds of collection and finalization, so objects released by finalizers in the
            // first round are collected in the second.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
