/*
 * Sends log-in requests to the licensing server and wraps each outcome in a LogInResponse.
 * PostLogIn builds a JSON body from the user name, the system ID, and either a stored token or a
 * password. It posts the body to the "member" endpoint on a shared HttpClient and passes the HTTP
 * response to LogInResponse. On success that constructor deserializes the body into LicenseData
 * and writes it locally. On failure it stores the server's "msg" text in LicenseController, and
 * Show can display it to the user.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IxreLio.Common.Errors;
using IxreLio.Common.Licensing.License;
using IxreLio.Common.Licensing.LogIn;
using IxreLio.Common.Licensing.Local;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxreLio.Common.Api
{
    public static class ApiController
    {
        static string API => Properties.Resources.API;
        /// <summary>
        /// One client serves every request here and in CalculationController, instead of a new
        /// client per call.
        /// </summary>
        internal static readonly HttpClient ApiClient = new HttpClient();
        /// <summary>
        /// Plain concatenation with no separator inserted: "comp_list" is appended directly after
        /// the resource base address.
        /// </summary>
        public static string GetCustomEndpoint(string endpoint) => API + endpoint;

        internal static async Task<LogInResponse> PostLogIn(LogInData logInData)
        {
            ServicePointManager.Expect100Continue = true;
            // Sets TLS 1.2 process-wide through ServicePointManager before the request goes out.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                var json = new JObject(new JProperty("member_nm", logInData.Username), new JProperty("system_id", logInData.ID ?? ""));
                // A stored token takes precedence, and the password is sent only when no token
                // exists. A re-login built from saved license data therefore needs no password.
                if (!string.IsNullOrEmpty(logInData.Token))
                {
                    json.Add(new JProperty("check_hash", logInData.Token));
                }
                else 
                { 
                    json.Add(new JProperty("member_pwd", logInData.Password)); 
                }
                var requestBody = new StringContent(json.ToString(), Encoding.UTF8, "application/json");
                if (requestBody == default) return new LogInResponse("An error occured when constructing your request payload. Please try again.");
                
                var request = new HttpRequestMessage(HttpMethod.Post, API + "member") { Content = requestBody };
                HttpResponseMessage res = await ApiClient.SendAsync(request);
                if(res != default) return new LogInResponse(res);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Library, false, nameof(PostLogIn));

            }
            // Reached both after a logged exception and when SendAsync gave no response. The
            // string constructor sets ClientError, so callers can tell this case from a rejection
            // by the server.
            return new LogInResponse("An unknown error occured when communicating with the JalmeRia Server. Please check your internet connection and try again.");
        }
    }

    public class LogInResponse
    {
        public bool ClientError { get; private set; }
        public bool Success { get; private set; }
        public string Content { get; private set; }
        public string Message { get; private set; }

        internal LicenseData LicenseData { get; private set; }

        public LogInResponse(HttpResponseMessage res)
        {
            Success = res.IsSuccessStatusCode;
            Content = res.Content.ReadAsStringAsync().Result;
            if (Success)
            {
                // A successful body is deserialized straight into LicenseData and written to local
                // storage in the same step.
                LicenseData = JsonConvert.DeserializeObject<LicenseData>(Content);
                LocalLicenseController.WriteLicense(LicenseData);
            }
            else
            {
                // A 5xx status leaves LicenseData null, while any other failure status gets an
                // empty LicenseData object.
                if ((int)res.StatusCode >= 500) LicenseData = null;
                else LicenseData = new LicenseData();
                TryGetMessage(Content);
            }
        }
        public LogInResponse(string message)
        {
            ClientError = true;
            Success = false;
            Content = message;
            LicenseData = null;
        }
        private void TryGetMessage(string json)
        {
            // The failure flag is set before parsing, so it holds even when the body is not JSON.
            // The parsed or fallback message is published to LicenseController at the end.
            LicenseController.VerificationFailedSilently = true;
            try
            {
                dynamic message = JsonConvert.DeserializeObject(json);
                // A JSON object without "msg" gives a null Message. Non-JSON text, or a JSON value
                // with no such member, throws and takes the fallback text.
                Message = message.msg;
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, MethodSource.Library, false, nameof(TryGetMessage));
                Message = "An unknown error occurred. Please check the log-in information.";
            }
            LicenseController.VerificationFailMessage = Message;
        }
        public void Show(bool silent)
        {
            if (silent || Success) return;
            System.Windows.Forms.MessageBox.Show(Message + "\n\nYour license could not be updated." +
                    "If you were logged in, your local license will suffice for a maximum of 30 days starting at the last time it was updated by the server." +
                    "\n\nIf this problem persists, please contact us at support@dataservice.example.", "JalmeRia LogIn Error",
                                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }
    }
}
