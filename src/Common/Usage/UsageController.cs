/*
 * Keeps one usage log in a static field, shared by all callers. The log is loaded lazily from a
 * JSON file in local storage, and the whole file is rewritten after each recorded entry. Add
 * records a timestamped entry with the calling member's name, a method source and an optional
 * exception. Send posts a license-enriched copy as JSON to the API's usage endpoint. After a
 * successful send it either trims the stored log or, on logout, deletes the file and drops the
 * in-memory log. Most failures are swallowed so that tracking never throws to callers, and Send
 * logs its failures through ErrorLogger.
 */
using IxreLio.Common.Errors;
using IxreLio.Common.LocalStorage;
using System;
using Newtonsoft.Json;
using System.IO;
using IxreLio.Common.Licensing.Local;
using System.Net.Http;
using System.Text;
using IxreLio.Common.Util;
using System.Runtime.CompilerServices;
using IxreLio.Common.Version;

namespace IxreLio.Common.Usage
{
    public static class UsageController
    {
        /// <summary>
        /// Null until Load runs and null again after a logout send. No locking guards access to it.
        /// </summary>
        private static UsageData UsageData;
        public static void Add([CallerMemberName]string function = "")
        {
            // Casting null to MethodSource? selects the source overload. A bare null would also
            // match the Exception overload.
            Add((MethodSource?)null, function);
        }
        public static void Add(MethodSource? source = null, [CallerMemberName]string function = "")
        {
            Add(e: null, hardError: false, function: function, source: source);
        }
        public static void Add(Exception e = null, bool hardError = false, [CallerMemberName]string function = "", MethodSource? source = null)
        {
            try
            {
                if (UsageData == null) UsageController.Load();
                // When no source is passed, it is derived from the current host through AdxUtil.
                // The full log is then saved to disk on every call.
                UsageData.Add(DateTime.Now, function, source ?? AdxUtil.MapHostToMethodSource(), e, hardError);
                UsageController.Save();
            } catch { }

        }

        public static void Send(bool isLoggingOut = false)
        {
            // These are process-wide ServicePointManager defaults, so they also affect other
            // connections the process opens later.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            try
            {
                if (UsageData == null) UsageController.Load();
                if (UsageData == null || UsageData.usage_info == null) return;
                var dataToSend = new UsageData(UsageData);
                // A log with no entries sends nothing and makes no request.
                if (dataToSend.usage_info == null || dataToSend.usage_info.Count <= 0) return;
                var license = LocalLicenseController.ReadLicense();
                // Without a local license nothing is sent, and the stored entries stay for a later
                // attempt.
                if (license == null) return;
                // License data is written into dataToSend, not into the static field that gets
                // saved.
                dataToSend.UpdateLicenseData(license);
                var httpContent = new StringContent(JsonConvert.SerializeObject(dataToSend), Encoding.UTF8, "application/json");
                var client = new HttpClient();
                if (client == null || httpContent == null) return;
                var request = new HttpRequestMessage(HttpMethod.Post, Properties.Resources.API + "usage") { Content = httpContent };
                // .Result blocks the calling thread until the response arrives. Transport failures
                // surface as an exception handled by the catch below.
                var response = client.SendAsync(request).Result;
                if (UsageData == null) return;
                // A non-success status is turned into an exception so that it gets logged, and the
                // stored log is left untouched.
                if (response == null || !response.IsSuccessStatusCode) throw new Exception("An error occured during log processing.");
                if (!isLoggingOut)
                {
                    // After a normal successful send, the log is trimmed and the trimmed version
                    // is persisted.
                    UsageData.ClearAllButCurrentDay();
                    UsageController.Save();
                }
                else
                {
                    // After a logout send, the file is deleted and the field is nulled. The next
                    // Add or Send then finds no file and starts a fresh log.
                    ClearLocalData();
                    UsageData = null;
                }
            }
            catch(Exception ex)
            {
                ErrorLogger.LogError(ex, false, "Send");
            }
        }

        private static void ClearLocalData()
        {
            try
            {
                string filePath = LocalStorageController.GetFilePath(StorageLocation.Usage);
                if (!string.IsNullOrEmpty(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch(Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Library, false, "ClearLocalData");
            }
        }
        /// <summary>
        /// Serializes the current field over the whole file. Any I/O or serialization error is
        /// ignored, leaving the previous file contents in place.
        /// </summary>
        public static void Save()
        {
            try
            {
                string usageFilePath = LocalStorageController.GetFilePath(StorageLocation.Usage);
                if (!string.IsNullOrEmpty(usageFilePath))
                {
                    try
                    {
                        File.WriteAllText(usageFilePath, JsonConvert.SerializeObject(UsageData));
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch(Exception)
            {
            }
        }
 
        internal static void Load()
        {
            try
            {
                // Returns early once data is in memory, so unsaved in-memory entries are never
                // replaced by file contents.
                if (UsageData != null) return;
                string usageFilePath = LocalStorageController.GetFilePath(StorageLocation.Usage);
                if (!string.IsNullOrEmpty(usageFilePath) && File.Exists(usageFilePath))
                {
                    try
                    {
                        using (StreamReader reader = File.OpenText(usageFilePath))
                        {
                            // An empty file skips deserialization and falls through to CreateNew
                            // below.
                            if (reader != null && !reader.EndOfStream)
                            {
                                var serializer = new JsonSerializer();
                                try
                                {
                                    UsageData = (UsageData)serializer.Deserialize(reader, typeof(UsageData));
                                }
                                catch
                                {
                                    // Unreadable JSON yields a fresh log, and the next Save
                                    // overwrites the old file with it.
                                    UsageData = null;
                                }
                            }
                            reader.Close();
                        }
                    }
                    catch (Exception)
                    {
                        //IO problem, we should never crash AddIn. Will create new usage below since data object is null
                        UsageData = null;
                    }
                }
                // Guarantees a non-null log after Load, whether the file was missing, empty or
                // unreadable.
                if (UsageData == null) UsageController.CreateNew();
            }
            catch
            {
            }
        }

        private static void CreateNew()
        {
            UsageData = new UsageData();
        }
    }
}
