/*
 * Reads and writes a boolean custom document property that marks a PowerPoint presentation as
 * final. The public entry points take a presentation and pass its FullName to private overloads.
 * Those overloads fetch the presentation again through PPUtil.GetPresentation before touching
 * CustomDocumentProperties. A write first makes sure the property exists through
 * InitializeFinalState. Every path releases the COM objects it obtained in a finally block, and a
 * failure while reading counts as not final.
 */
using IxreLio.Common.Util;
using PPInterop = Microsoft.Office.Interop.PowerPoint;
using Core = Microsoft.Office.Core;
using System.Runtime.InteropServices;
using System;

namespace IxreLio.PowerPoint.Finalize
{
    public static class FinalizeController
    {
        /// <summary>
        /// Name of the custom property that holds the flag. Reading, writing and creating the flag
        /// all use this one name, so if it changes, flags saved under the old name read as false.
        /// </summary>
        private const string IsFinalKeyName = "%%VV_FILE_FINAL%%";

        /// <summary>
        /// Asks PPUtil for the presentation under a null key and reports false when none comes
        /// back. The reference taken here is released even though the overload fetches its own.
        /// </summary>
        public static bool IsCurrentFileFinal()
        {
            PPInterop.Presentation file = PPUtil.GetPresentation(null);
            try
            {
                if (file == null) { return false; }
                return GetIsFinalStatus(file);
            }
            finally
            {
                if (file != null) { Marshal.ReleaseComObject(file); }
            }
        }

        /// <summary>
        /// The parameter is dynamic, so FullName is resolved at run time on whatever object the
        /// caller passes.
        /// </summary>
        public static bool GetIsFinalStatus(dynamic presentation)
        {
            return GetIsFinalStatus(presentation.FullName);
        }
        /// <summary>
        /// Each missing link in the chain (presentation, property collection or property) yields
        /// false. The empty catch also turns any exception, such as a stored value that
        /// Convert.ToBoolean cannot parse, into the final return false.
        /// </summary>
        private static bool GetIsFinalStatus(string key)
        {
            PPInterop.Presentation file = PPUtil.GetPresentation(key);
            Core.DocumentProperties fileProperties = null;
            Core.DocumentProperty isFinalProp = null;
            try
            {
                if (file == null) { return false; }

                fileProperties = (Core.DocumentProperties)file.CustomDocumentProperties;
                if (fileProperties == null) { return false; }

                isFinalProp = fileProperties[IsFinalKeyName];
                if (isFinalProp == null) { return false; }

                return Convert.ToBoolean(isFinalProp.Value);
            }
            catch
            { }
            finally
            {
                if (file != null) { Marshal.ReleaseComObject(file); }
                // The IsComObject guards are needed because ReleaseComObject throws on objects
                // that are not COM wrappers.
                if (fileProperties != null && Marshal.IsComObject(fileProperties)) { Marshal.ReleaseComObject(fileProperties); }
                if (isFinalProp != null && Marshal.IsComObject(isFinalProp)) { Marshal.ReleaseComObject(isFinalProp); }
            }

            return false;
        }

        public static void SetIsFinalStatus(PPInterop.Presentation file, bool value)
        {
            SetIsFinalStatus(file.FullName, value);
        }
        /// <summary>
        /// Creates the property before fetching it. For a file without the flag, setting true first
        /// adds the property as false and then overwrites it with true. Exceptions are swallowed,
        /// so a failed write returns without telling the caller.
        /// </summary>
        private static void SetIsFinalStatus(string key, bool value)
        {
            PPInterop.Presentation file = PPUtil.GetPresentation(key);
            Core.DocumentProperties fileProperties = null;
            Core.DocumentProperty isFinalProp = null;
            try
            {
                if (file == null) { return; }

                fileProperties = (Core.DocumentProperties)file.CustomDocumentProperties;
                if (fileProperties == null) { return; }

                InitializeFinalState(fileProperties);
                isFinalProp = fileProperties[IsFinalKeyName];
                if (isFinalProp == null) { return; }

                isFinalProp.Value = value;
            }
            catch
            { }
            finally
            {
                if (file != null) { Marshal.ReleaseComObject(file); }
                if (fileProperties != null && Marshal.IsComObject(fileProperties)) { Marshal.ReleaseComObject(fileProperties); }
                if (isFinalProp != null && Marshal.IsComObject(isFinalProp)) { Marshal.ReleaseComObject(isFinalProp); }
            }
        }

        /// <summary>
        /// Adds the flag only when the lookup returns null or throws. When the property already
        /// exists, the early return still runs the finally block, so the found reference is
        /// released before leaving.
        /// </summary>
        private static void InitializeFinalState(Core.DocumentProperties props)
        {
            if (props == null) { return; }

            Core.DocumentProperty isFinalProp = null;
            try
            {
                isFinalProp = props[IsFinalKeyName];
                if (isFinalProp != null) { return; }
            }
            catch
            { }
            finally
            {
                if (isFinalProp != null && Marshal.IsComObject(isFinalProp)) { Marshal.ReleaseComObject(isFinalProp); }
            }

            // The second argument is LinkToContent (false) and the fourth is the initial value
            // (false), so a new flag starts as not final.
            props.Add(IsFinalKeyName, false, Core.MsoDocProperties.msoPropertyTypeBoolean, false);
        }
    }
}
