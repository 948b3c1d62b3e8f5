/*
 * Appends exceptions as tab-separated lines to a local log file, reports them to the usage
 * tracker, and for hard errors shows a dialog that offers the full exception text. The short
 * LogError overload takes its source from the host application and forwards to the full one.
 * ClearOlderLogEntries rewrites the same file, keeping only recent entries. Both methods catch and
 * discard their own failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxreLio.Common.LocalStorage;
using IxreLio.Common.Usage;

namespace IxreLio.Common.Errors
{
    public static class ErrorLogger
    {

        /// <summary>
        /// Passing function on explicitly keeps the original caller's member name; without it, the
        /// CallerMemberName on the inner overload would record this method's name instead.
        /// </summary>
        public static void LogError(
            Exception e,
            bool hardError = false,
            [System.Runtime.CompilerServices.CallerMemberName] string function = "")
        {
            LogError(e, Util.AdxUtil.MapHostToMethodSource(), hardError, function);
        }

        /// <summary>
        /// A dated line is kept only if its date is later than 90 days before now. Empty lines are
        /// always dropped. Undated lines that come before the first dated line are also dropped,
        /// because entryKept starts false. For example, an entry dated 100 days ago sets entryKept
        /// to false, so its stack-trace lines below it are removed too.
        /// </summary>
        internal static void ClearOlderLogEntries()
        {
            try
            {
                int howLongShouldErrorsBeKept = 90;

                string filePath = LocalStorageController.GetFilePath(StorageLocation.Log);
                if (!File.Exists(filePath)) return;
                if (string.IsNullOrEmpty(filePath)) return;
                string[] logLines = File.ReadAllLines(filePath);
                if (logLines.Length == 0) return;

                DateTime cutoffDate = DateTime.Now.AddDays(-howLongShouldErrorsBeKept);
                bool entryKept = false; // lines without a date continue the entry above them (multi-line exception text)
                IEnumerable<string> newLogEntries = logLines.Where(line =>
                {
                    if (string.IsNullOrEmpty(line))
                        return false;
                    if (!line.Contains("\t"))
                        return entryKept;
                    var fields = line.Split('\t');
                    if (fields.Length < 1) return false;
                    if (!DateTime.TryParse(fields[0], out var entryDate))
                        return entryKept;
                    entryKept = entryDate > cutoffDate;
                    return entryKept;
                });

                File.WriteAllLines(filePath, newLogEntries);
            }
            catch
            {
                // there's a catch-22 of not logging an error while cleaning up logs...I think it's better to just let this silently fail
            }
        }
        /// <summary>
        /// Each line holds the date in "G" format, the source name, the member name and the
        /// exception's full text, separated by tabs. If the append fails, that failure is reported
        /// to the usage tracker and the dialog says the error could not be saved. The original
        /// exception is reported either way. Only hard errors reach the dialogs.
        /// </summary>
        public static void LogError(Exception e, MethodSource source, bool hardError = false, [System.Runtime.CompilerServices.CallerMemberName] string function = "")
        {
            try
            {
                string filePath = LocalStorageController.GetFilePath(StorageLocation.Log);
                bool fileSuccess = false;
                if (!string.IsNullOrEmpty(filePath))
                {
                    string logLine = $"{DateTime.Now:G}\t{Enum.GetName(typeof(MethodSource), source)}\t{function}\t{e}";
                    
                    try
                    {
                        File.AppendAllLines(filePath, new string[] { logLine });
                        fileSuccess = File.Exists(filePath);
                    }
                    catch (Exception exc)
                    {
                        UsageController.Add(exc, hardError, function);
                        fileSuccess = false;
                    }
                }
                UsageController.Add(e, hardError, function, source);
                if (!hardError)
                    return;
                if (MessageBox.Show("Oops, there was an error. " + (fileSuccess ? "It has been saved in the logs." : "It could not be saved to the logs.") +
                    " Please try again.\n\nTo view the detailed error, click yes.", "JalmeRia Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                    MessageBox.Show(e.ToString(), "JalmeRia Error Description", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch
            {
            }
        }
    }
}
