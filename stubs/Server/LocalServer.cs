// Stand-in for the JalmeRia servers that the add-in calls (api.dataservice.example): licence (always refuses),
// usage upload, help pages and the data API answering from data.json. Listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace JalmeRiaServer
{
    public class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;

        /// <summary>The address to give the add-in's JALMERIA_API setting, ending in "/".</summary>
        public string Address { get; }
        /// <summary>Path and body of each request received, in order.</summary>
        public List<Tuple<string, string>> Received { get; } = new List<Tuple<string, string>>();

        public LocalServer(int port)
        {
            Address = $"http://127.0.0.1:{port}/";
            _data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            _listener.Prefixes.Add(Address);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public static void Main(string[] args)
        {
            using (var server = new LocalServer(args.Length > 0 ? int.Parse(args[0]) : 8642))
            {
                Console.WriteLine($"Listening on {server.Address}; set JALMERIA_API={server.Address}. Stop it with Ctrl+C or kill.");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try { context = _listener.EndGetContext(ar); }
            catch { return; }
            _listener.BeginGetContext(OnRequest, null);

            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = context.Request.Url.AbsolutePath.Trim('/');
            lock (Received) Received.Add(Tuple.Create(path, body));

            int status = 200;
            string type = "application/json", answer;
            try
            {
                JObject request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                switch (path)
                {
                    case "":
                        type = "text/plain";
                        answer = "JalmeRia server stand-in";
                        break;
                    case "member":
                        status = 401;
                        answer = Message("This licence could not be verified for this device.");
                        break;
                    case "usage":
                        answer = Message("OK");
                        break;
                    case "help-excel":
                    case "help-powerpoint":
                    case "help-word":
                        type = "text/html";
                        string host = path.Substring(5);
                        answer = $"<html><head><title>JalmeRia Help</title></head><body><h1>JalmeRia for {host}</h1>" +
                                 "<p>The JalmeRia Tools tab holds the add-in's functions; the Help group opens this page.</p></body></html>";
                        break;
                    case "comp_list":
                        answer = Rows(Table("companies").Where(c => Is(c, "industry", request) && Is(c, "region", request)));
                        break;
                    case "comp_nm":
                        answer = Rows(Table("companies").Where(c => Contains(c, "name", request)));
                        break;
                    case "sector_nm":
                        answer = Rows(Table("sectors").Where(s => Contains(s, "name", request)));
                        break;
                    case "country_series":
                        answer = CountrySeries(request);
                        break;
                    default:
                        status = 404;
                        answer = Message($"Unknown endpoint {path}.");
                        break;
                }
            }
            catch (Exception e)
            {
                status = 400;
                answer = Message(e.Message);
            }

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private IEnumerable<JObject> Table(string name) => _data[name].Cast<JObject>();

        private static bool Is(JObject row, string key, JObject request) =>
            string.Equals((string)row[key], (string)request[key], StringComparison.OrdinalIgnoreCase);

        private static bool Contains(JObject row, string key, JObject request) =>
            ((string)row[key]).IndexOf((string)request["searchby"] ?? "", StringComparison.OrdinalIgnoreCase) >= 0;

        // the months from "day" on, period_m of them, of the series named by "data" for country_iso
        private string CountrySeries(JObject request)
        {
            var series = Table("country_series").FirstOrDefault(s => Is(s, "country_iso", request) && Is(s, "data", request));
            if (series == null) return Rows(Enumerable.Empty<JObject>());
            DateTime from = DateTime.Parse((string)request["day"]), to = from.AddMonths((int)request["period_m"]);
            return Rows(((JObject)series["values"]).Properties()
                .Where(p => DateTime.Parse(p.Name) >= from && DateTime.Parse(p.Name) < to)
                .Select(p => new JObject(new JProperty("date", p.Name), new JProperty("value", p.Value))));
        }

        private static string Rows(IEnumerable<JObject> rows) => new JObject(new JProperty("data", new JArray(rows))).ToString();

        private static string Message(string msg) => new JObject(new JProperty("msg", msg)).ToString();

        public void Dispose() => _listener.Close();
    }
}
