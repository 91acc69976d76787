// Stands in for the app's backend (the REST API behind every host the app names): ASP.NET Core minimal API,
// data kept in memory from data.json, one catch-all route keyed on Controller/Action.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ZALTALIA.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            string setting = Environment.GetEnvironmentVariable("ZALTALIA_SERVER_PORT");
            int at = Array.IndexOf(args, "--port");
            if (at >= 0 && at + 1 < args.Length) setting = args[at + 1];
            if (!string.IsNullOrEmpty(setting)) port = int.Parse(setting);
            string data = Environment.GetEnvironmentVariable("ZALTALIA_SERVER_DATA");
            at = Array.IndexOf(args, "--data");
            if (at >= 0 && at + 1 < args.Length) data = args[at + 1];
            WebApplication app = ServerHost.Start(port, string.IsNullOrEmpty(data) ? null : data);
            Console.WriteLine("ZALTALIA server listening on " + ServerHost.Url(app));
            app.WaitForShutdown();
        }
    }

    public static class ServerHost
    {
        // port 0 picks a free port; ServerHost.Url(app) gives the address it is bound to.
        public static WebApplication Start(int port, string dataPath = null)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new[] { "--hostBuilder:reloadConfigOnChange=false" } });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            Store store = new Store(dataPath ?? Store.FindData());
            builder.Services.AddSingleton(store);
            WebApplication app = builder.Build();
            app.Map("/{**path}", async context => await (await Router.Handle(context, store)).ExecuteAsync(context));
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static string Url(WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

        public static Store Data(WebApplication app) => app.Services.GetRequiredService<Store>();
    }

    public enum Access { Open, Token, TokenOrEmpty }

    public sealed class Call
    {
        public string Method;
        public string[] Args;
        public IQueryCollection Query;
        public JsonNode Body;
        public JsonObject Caller;
        public Store Data;
        public string Arg(int i) => i < Args.Length ? Uri.UnescapeDataString(Args[i]) : null;
        public long Num(int i) => long.TryParse(Arg(i), out long n) ? n : 0;
        public string Str(string name) => Body is JsonObject o && o[name] is JsonNode n ? (n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString()) : null;
        public long Long(string name) => long.TryParse(Str(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out long n) ? n : (double.TryParse(Str(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? (long)d : 0);
        public double Dbl(string name) => double.TryParse(Str(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0;
        public string Q(string name) => Query[name].ToString();
    }

    public static class Router
    {
        static readonly string[] Prefixes = { "api", "app", "portal", "dorreria", "service" };
        static readonly Dictionary<string, (Access Access, Func<Call, IResult> Handler)> Routes = new(StringComparer.OrdinalIgnoreCase);

        static Router()
        {
            Login.Register();
            Documents.Register();
            Menu.Register();
            ApplicationForm.Register();
            Occurrences.Register();
            Rota.Register();
            Staff.Register();
            Tasking.Register();
            Push.Register();
        }

        public static void Add(string controllerAction, Access access, Func<Call, IResult> handler) => Routes[controllerAction] = (access, handler);

        public static async Task<IResult> Handle(HttpContext context, Store store)
        {
            string[] segments = (context.Request.Path.Value ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length > 0 && Prefixes.Contains(segments[0], StringComparer.OrdinalIgnoreCase)) segments = segments[1..];
            if (segments.Length > 0 && (segments[0].Equals("UploadedFile", StringComparison.OrdinalIgnoreCase) || segments[0].Equals("PolicyDocs", StringComparison.OrdinalIgnoreCase)))
                return Documents.File(store, string.Join("/", segments.Select(Uri.UnescapeDataString)));
            if (segments.Length < 2 || !Routes.TryGetValue(segments[0] + "/" + segments[1], out var route))
                return Results.NotFound("No such endpoint: " + context.Request.Path);

            string raw = "";
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8)) raw = await reader.ReadToEndAsync();
            JsonNode body = null;
            if (raw.Length > 0)
            {
                try { body = JsonNode.Parse(raw, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); }
                catch (JsonException) { return Results.BadRequest("The body is not JSON."); }
            }

            string auth = context.Request.Headers.Authorization.ToString().Trim();
            string token = auth.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase) ? auth.Substring(6).Trim() : auth;
            JsonObject caller;
            lock (store) caller = store.Caller(token);
            if (route.Access == Access.Token && caller == null) return Results.Unauthorized();
            if (route.Access == Access.TokenOrEmpty && caller == null && token != "") return Results.Unauthorized();

            Call call = new Call { Method = context.Request.Method, Args = segments[2..], Query = context.Request.Query, Body = body, Caller = caller, Data = store };
            try { lock (store) return route.Handler(call); }
            catch (Exception e)
            {
                Console.Error.WriteLine(context.Request.Method + " " + context.Request.Path + ": " + e);
                return Results.Problem(e.Message, statusCode: 500);
            }
        }

        static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static IResult Json(JsonNode node) => Results.Text(node?.ToJsonString(Relaxed) ?? "null", "application/json", Encoding.UTF8);
        public static IResult Many(IEnumerable<JsonNode> nodes) => Json(new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray()));
        public static IResult Text(string text) => Results.Text(text, "text/plain", Encoding.UTF8);
    }

    public sealed class Store
    {
        public readonly JsonObject Root;
        public readonly Dictionary<string, JsonObject> Tokens = new();
        public readonly JsonArray AuditLog = new();
        long nextId = 10000;

        public Store(string path)
        {
            Root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            Rota.Prepare(this);
        }

        public static string FindData()
        {
            string beside = Path.Combine(AppContext.BaseDirectory, "data.json");
            if (File.Exists(beside)) return beside;
            for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "stubs", "Server", "data.json");
                if (File.Exists(candidate)) return candidate;
            }
            throw new FileNotFoundException("stubs/Server/data.json not found");
        }

        public long NextId() => ++nextId;
        public string PassNew => (string)Root["PassNew"];
        public JsonArray List(string name) => Root[name] as JsonArray ?? (JsonArray)(Root[name] = new JsonArray());
        public IEnumerable<JsonObject> Items(string name) => List(name).OfType<JsonObject>();
        public IEnumerable<JsonObject> Items(string name, string coDB) => Items(name).Where(i => Same(i["CoDB"], coDB));
        public JsonObject Company(string coDB) => Items("Companies").FirstOrDefault(c => Same(c["CoDB"], coDB));
        public JsonObject CompanyById(long coID) => Items("Companies").FirstOrDefault(c => L(c["CoID"]) == coID);
        public JsonObject Staff(string coDB, long staffID) => Items("Staff", coDB).FirstOrDefault(s => L(s["StaffID"]) == staffID);

        // Numbers whatever their stored type (parsed from data.json, or written by a handler as int, long or double).
        public static double D(JsonNode n) => n == null ? 0 : double.Parse(n.ToJsonString().Trim('"'), System.Globalization.CultureInfo.InvariantCulture);
        public static double? DN(JsonNode n) => n == null ? null : D(n);
        public static long L(JsonNode n) => (long)D(n);
        public static long? LN(JsonNode n) => n == null ? null : L(n);
        public JsonObject Caller(string token) => token != null && Tokens.TryGetValue(token, out JsonObject who) ? who : null;

        public string NewToken(JsonObject who)
        {
            string token = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');
            Tokens[token] = who;
            return token;
        }

        public static bool Same(JsonNode node, string text) => node != null && string.Equals(node.ToString(), text, StringComparison.OrdinalIgnoreCase);
        public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        public static JsonObject Pick(JsonObject from, params string[] names)
        {
            JsonObject to = new JsonObject();
            foreach (string name in names) to[name] = from[name]?.DeepClone();
            return to;
        }
    }

    public static class Pdf
    {
        // A one-page PDF showing the given title.
        public static byte[] Make(string title)
        {
            string text = title.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string stream = "BT /F1 18 Tf 72 720 Td (" + text + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
