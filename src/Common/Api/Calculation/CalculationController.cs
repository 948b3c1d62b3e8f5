/*
 * Runs one calculation call end to end inside its constructor and exposes the result as a status,
 * headers and a table of values. Formula and arguments become a CalculationParameters object,
 * which is serialized as the JSON body. The body is posted synchronously to that object's endpoint
 * through ApiController's shared client. The reply's "data" array is flattened into Headers and
 * Values. Each stage reports problems through SetStatus, and later stages check
 * IsSuccessStatusCode, so the last SetStatus call decides what callers see.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using IxreLio.Common.Api.Calculation.Parameters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxreLio.Common.Errors;
using System.Net;

namespace IxreLio.Common.Api.Calculation
{
    public class CalculationController
    {
        public int StatusCode { get; private set; } = 200;
        public string StatusMessage { get; private set; } = "No message";
        /// <summary>
        /// Only 200–299 count as success. The initial 200 means an instance reads as successful
        /// until a stage reports otherwise.
        /// </summary>
        public bool IsSuccessStatusCode { get => StatusCode < 300 && StatusCode > 199; }
        public int Columns { get; private set; }
        public int Rows { get; private set; }
        public string[] Headers { get; private set; }
        public object[][] Values { get; private set; }
        public CalculationController(string formula, object[] parameters)
        {
            CalculationParameters calculationParams = GetParams(formula, parameters);
            // GetParams has already set 400 or 500 when it returns null; stopping here keeps that
            // null away from GetRequestBody.
            if (!IsSuccessStatusCode) return;
            var requestBody = GetRequestBody(calculationParams);
            var json = GetServerResponse(calculationParams, requestBody);
            if(json == default)
            {
                // An error status already set by GetServerResponse is kept. The status becomes 400
                // only if it still reads as success.
                SetStatus(IsSuccessStatusCode ? 400 : StatusCode, StatusMessage ?? "The server sent an empty response.");
                return;
            }
            ParseJSON(json);
        }
        private void SetStatus(int status, string message)
        {
            StatusCode = status;
            StatusMessage = message;
        }
        private CalculationParameters GetParams(string formula, object[] parameters)
        {
            // Null is reported as an invalid call (400). A parameter set whose IsValid is false,
            // for example CompanyListParams given three arguments, is reported as 500 with its own
            // message.
            var calculationParams = CalculationParameterController.GetParams(formula, parameters);
            if (calculationParams == null)
            {
                SetStatus(400, "The api call provided was not valid.");
                return null;
            }
            if (!calculationParams.IsValid)
            {
                SetStatus(500, calculationParams.ValidationErrorMessage);
                return null;
            }
            return calculationParams;
        }
        private StringContent GetRequestBody(CalculationParameters calculationParams)
        {
            return new StringContent(calculationParams.GetParams(), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Indexing a JSON array or a plain value by key throws, so such failures read as null,
        /// just like a missing key.
        /// </summary>
        private string TryGetJsonValue(JToken token, string key)
        {
            try { return token[key]?.ToString(); }
            catch { return null;}
        }
        /// <summary>
        /// For a failed reply the order is: "msg", then "data", then a fixed empty-response text.
        /// For example, {"data":"bad date"} with status 422 yields "bad date".
        /// </summary>
        private string GetErrorMessage(JToken json, HttpResponseMessage res)
        {
            if (res.IsSuccessStatusCode) return "OK.";
            if (json == default) return "The server sent an empty response.";
            string statusMessage = TryGetJsonValue(json, "msg");
            string statusData = TryGetJsonValue(json, "data");
            if (statusMessage == null) statusMessage = statusData ?? "The server sent an empty response.";
            return statusMessage;
        }
        private JToken GetServerResponse(CalculationParameters parameters, StringContent requestBody)
        {
            
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                if(requestBody == default || parameters == default)
                {
                    SetStatus(500, "Some of your arguments were null.");
                    return default;
                }
                var request = new HttpRequestMessage(HttpMethod.Post, ApiController.GetCustomEndpoint(parameters.Endpoint));
                if(request == default)
                {
                    SetStatus(500, "Request could not be created. Please check your internet connection and try again.");
                    return default;
                }
                request.Content = requestBody;
                // Blocks on .Result. Any network or parse exception lands in the catch below and
                // becomes a 500 carrying the exception text.
                var response = ApiController.ApiClient.SendAsync(request).Result;
                if(response == default)
                {
                    SetStatus(500, "Request could not be created. Please check your internet connection and try again.");
                    return default;
                }
                // The body is parsed before the status is checked, so error replies must be JSON
                // too. A non-JSON error page throws and is reported as 500.
                JToken json = JToken.Parse(response.Content.ReadAsStringAsync().Result);
                SetStatus((int)response.StatusCode, GetErrorMessage(json, response));
                if (!response.IsSuccessStatusCode) return null;
                return JToken.Parse(response.Content.ReadAsStringAsync().Result);
            }
            catch (Exception ex)
            {
                SetStatus(500, ex.Message);
                return default;
            }
        }
        private void ParseJSON(JToken json)
        {
            // Every empty shape of reply ends as 400 with the same no-data message. This covers no
            // children, no "data" key, an empty array, a first row without properties, and rows
            // that all lack columns.
            if (!json.HasValues)
            {
                SetStatus(400, "There is no data for the requested parameters.");
                return;
            }
            var data = json["data"];
            if (data == default)
            {
                SetStatus(400, "There is no data for the requested parameters.");
                return;
            }
            Rows = data.Count();
            if (Rows <= 0)
            {
                SetStatus(400, "There is no data for the requested parameters.");
                return;
            }
            int rowIndex = -1;
            // Headers come only from the first row's property names, so later rows are read
            // positionally against them.
            ParseHeaders(data[0]);
            if (!IsSuccessStatusCode)
            {
                SetStatus(400, "There is no data for the requested parameters.");
                return;
            }
            Values = new object[Rows][];
            bool anyValues = false;
            while (++rowIndex < Rows)
            {
                var row = data[rowIndex];
                // A skipped row leaves a null entry at its index in Values, so callers can meet
                // null rows even on success.
                if (row == default) continue;

                var columns = row.Count();
                if (columns <= 0) continue;

                if (!anyValues)
                {
                    anyValues = true;
                }
                int colIndex = 0;
                object[] cols = new object[columns];
                foreach (var col in row)
                {
                    // Each row is read as a JSON object: its children are taken as JProperty and
                    // only their values are kept.
                    cols[colIndex] = GetValue(((JProperty)col).Value);
                    colIndex++;
                }
                Values[rowIndex] = cols;
            }
            if (!anyValues)
            {
                SetStatus(400, "There is no data for the requested parameters.");
                return;
            }
            // Reached only when at least one row had values. It replaces the status set by
            // GetServerResponse.
            SetStatus(200, "OK");
        }
        private static object GetValue(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                case JTokenType.None:
                    return null;
                case JTokenType.Boolean: return value.ToObject(typeof(bool));
                // Integers within ±int.MaxValue come back as int, larger ones as double. For
                // example, 42 gives int 42, while 3000000000 gives double 3.0E9.
                case JTokenType.Integer: return Math.Abs(value.ToObject<double>()) <= int.MaxValue ? value.ToObject(typeof(int)) : value.ToObject(typeof(double));
                case JTokenType.Float: return value.ToObject(typeof(double));
                // Strings, dates, arrays, objects and other token types fall back to their
                // ToString text.
                default: return value.ToString();
            }
        }
        private void ParseHeaders(Newtonsoft.Json.Linq.JToken json)
        {
            Columns = json.Count();
            if (Columns <= 0)
            {
                SetStatus(400, "The server response was not valid.");
                return;
            }
            Headers = new string[Columns];
            int i = 0;
            foreach (var col in json)
            {
                Headers[i] = ((JProperty)col).Name;
                i++;
            }
        }
    }
}
