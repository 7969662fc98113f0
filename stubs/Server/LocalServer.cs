// Local stand-in for the remote building API (Solsatra), the weather service, the FCM backoffice and the media host, which can't be had here: the host on 127.0.0.1, its routes, the tokens it issues and the feedbacks and FCM tokens it stores.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Telnorex.Server
{
    /// <summary>
    /// The local server. <see cref="Start"/> binds 127.0.0.1 on the port given and serves, relative
    /// to <see cref="BaseAddress"/>, the routes of server-api.md §8. Disposing it stops the host.
    /// Tokens: <c>oauth/token</c> issues an access token for the client credentials of the data file;
    /// <c>api/login/{clientId}</c> needs it ("Authorization: Bearer …") and issues the automation
    /// token. The connection probe, the instants, the path-form aggregations, the feedback post and
    /// the FCM registration answer 401 without a token issued here (the app handles a refusal
    /// there); the other routes don't look at the headers.
    /// </summary>
    public sealed class LocalServer : IDisposable, IAsyncDisposable
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly WebApplication _app;
        private readonly ILogger _logger;
        private readonly ConcurrentDictionary<string, string> _accessTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _loginTokens = new ConcurrentDictionary<string, string>();
        private readonly List<JsonNode> _feedbacks = new List<JsonNode>();
        private bool _disposed;

        /// <summary>"http://127.0.0.1:{port}/", with the final '/'.</summary>
        public string BaseAddress { get; }
        public DataStore Data { get; }

        /// <summary>
        /// stubs/Server/data.json in the sources when it is there, else the copy beside the
        /// server's assembly.
        /// </summary>
        public static string DefaultDataPath
        {
            get
            {
                var source = typeof(LocalServer).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                    .Cast<System.Reflection.AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "DataPath")?.Value;
                return source != null && File.Exists(source) ? source : Path.Combine(AppContext.BaseDirectory, "data.json");
            }
        }

        /// <summary>Feedbacks posted since the start, oldest first.</summary>
        public IReadOnlyList<string> Feedbacks
        {
            get { lock (_feedbacks) return _feedbacks.Select(f => f.ToJsonString()).ToList(); }
        }

        private LocalServer(int port, string dataPath)
        {
            BaseAddress = $"http://127.0.0.1:{port}/";
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = Array.Empty<string>(),
                ContentRootPath = AppContext.BaseDirectory,
                EnvironmentName = Environments.Production
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => { o.SingleLine = true; o.TimestampFormat = "HH:mm:ss "; });
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            builder.WebHost.UseUrls();
            _app = builder.Build();
            _logger = _app.Services.GetService(typeof(ILoggerFactory)) is ILoggerFactory f ? f.CreateLogger("Telnorex.Server") : null;
            Data = new DataStore(dataPath ?? DefaultDataPath, m => _logger?.LogInformation(m));
            MapRoutes(_app);
        }

        /// <summary>Starts the server on 127.0.0.1:<paramref name="port"/> with the data file given (null: the shipped one).</summary>
        public static LocalServer Start(int port, string dataPath = null)
        {
            var server = new LocalServer(port, dataPath);
            server._app.StartAsync().GetAwaiter().GetResult();
            return server;
        }

        /// <summary>Blocks until the host stops (Ctrl+C or SIGTERM for the command line).</summary>
        public void WaitForShutdown() => _app.WaitForShutdownAsync().GetAwaiter().GetResult();

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

        public async ValueTask DisposeAsync()
        {
            if (_disposed) return;
            _disposed = true;
            try
            {
                await _app.StopAsync();
            }
            finally
            {
                await _app.DisposeAsync();
            }
        }

        #region Helpers

        private IResult Json(object body, int status = 200) => Results.Json(body, JsonOptions, statusCode: status);

        private static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        /// <summary>
        /// True when the request carries a token issued here: an access token in Authorization
        /// ("Bearer …", one credential, as a real server reads it) or a login token in
        /// automation-token. A header sent with several values is read as one and refused.
        /// </summary>
        private bool IsAuthorized(HttpRequest request)
        {
            var token = request.Headers.Authorization.ToString().Trim();
            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) token = token.Substring(7).Trim();
            if (token.Length > 0 && _accessTokens.ContainsKey(token)) return true;
            var login = request.Headers["automation-token"].ToString().Trim();
            return login.Length > 0 && _loginTokens.ContainsKey(login);
        }

        private IResult Refused(HttpRequest request)
        {
            _logger?.LogWarning("401 {Method} {Path}: no token issued here", request.Method, request.Path + request.QueryString);
            return Json(new { error = "unauthorized" }, 401);
        }

        private static async Task<string> ReadBody(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        /// <summary>The value of a parameter from the query, else from a form or JSON body already read.</summary>
        private static string Param(HttpRequest request, string body, params string[] names)
        {
            foreach (var name in names)
            {
                var q = request.Query[name].FirstOrDefault();
                if (!string.IsNullOrEmpty(q)) return q;
            }
            if (string.IsNullOrWhiteSpace(body)) return null;
            var trimmed = body.TrimStart();
            if (trimmed.StartsWith("{"))
            {
                try
                {
                    var node = JsonNode.Parse(body) as JsonObject;
                    foreach (var name in names)
                    {
                        var hit = node?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
                        if (hit?.Value != null) return hit.Value.Value.ToString();
                    }
                }
                catch (JsonException)
                {
                }
                return null;
            }
            var form = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(trimmed);
            foreach (var name in names)
                if (form.TryGetValue(name, out var v) && !string.IsNullOrEmpty(v.FirstOrDefault())) return v.FirstOrDefault();
            return null;
        }

        #endregion

        private void MapRoutes(WebApplication app)
        {
            // Token (S1): POST oauth/token?grant_type=client_credentials&client_id=…&client_secret=…
            app.MapPost("/oauth/token", async (HttpRequest request) =>
            {
                var body = await ReadBody(request);
                var id = Param(request, body, "client_id");
                var secret = Param(request, body, "client_secret");
                var data = Data.Current;
                if (!(data.Clients ?? new List<ClientData>()).Any(c => c.Id == id && c.Secret == secret))
                {
                    _logger?.LogWarning("token refused for client '{Client}'", id);
                    return Json(new { error = "invalid_client" }, 401);
                }
                var token = NewToken();
                _accessTokens[token] = id;
                return Json(new { access_token = token, token_type = "bearer", expires_in = 3600 });
            });

            // Login (S2): needs the access token.
            app.MapGet("/api/login/{clientId?}", (HttpRequest request, string clientId) =>
            {
                if (!IsAuthorized(request)) return Refused(request);
                var token = NewToken();
                _loginTokens[token] = clientId ?? string.Empty;
                return Json(new { token });
            });

            // Connection probe (S3).
            app.MapGet("/api/building/consumption", (HttpRequest request) =>
            {
                if (!IsAuthorized(request)) return Refused(request);
                var readings = Data.Readings;
                var household = (Data.Current.Consumption?.Sources ?? new List<SourceData>()).Where(s => !BuildingApi.IsNeighbour(s.Name)).Select(s => s.Name);
                return Json(new { today = Math.Round(readings.Sum(household, DateTime.Today, DateTime.Today.AddDays(1)), 3), unit = "kWh" });
            });

            // Advices (S4, S5), their images as base64 text (S4b) and savings (S6, S7).
            app.MapGet("/api/v1/admin/advices", (HttpRequest request) => Json(BuildingApi.Advices(Data.Current, BaseUrl(request))));
            app.MapGet("/api/v1/admin/advices/images/{file}", (HttpRequest request, string file) =>
            {
                var media = Media.Find(Data.Current, "advices/" + file);
                if (media == null) return NotFound(request);
                return Results.Text(Convert.ToBase64String(media.Value.Bytes), "text/plain", Encoding.UTF8);
            });
            app.MapGet("/api/v1/data/instantaneous/savings", () => Json(BuildingApi.Savings(Data.Current)));

            // Instants (S8, S9: checked; S10: not, its caller throws on a refusal).
            app.MapGet("/api/instants/{objectId}/{type}", (HttpRequest request, string objectId, string type) =>
                IsAuthorized(request) ? Json(BuildingApi.Instants(Data.Current, Data.Readings, type)) : Refused(request));
            app.MapGet("/api/v1/data/instantaneous/type/{type}", (string type) => Json(BuildingApi.Instants(Data.Current, Data.Readings, type)));

            // Sources (S11, S12).
            app.MapGet("/api/v1/admin/data/sources", () => Json(BuildingApi.SourcesAnswer(Data.Current, Data.Readings)));

            // Gen B aggregated series (S15, S16, S17): condo/source/{s}, condo/type/{s}, gate/{s}/.
            app.MapGet("/api/v1/data/aggregated/{**rest}", (HttpRequest request, string rest) =>
            {
                var parts = (rest ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
                string kind, source;
                if (parts.Length == 3 && parts[0] == "condo") { kind = parts[1]; source = parts[2]; }
                else if (parts.Length == 2 && parts[0] == "gate") { kind = "gate"; source = parts[1]; }
                else return NotFound(request);
                return Json(BuildingApi.Aggregated(Data.Current, Data.Readings, kind, source, request.Query["step"], request.Query["start"], request.Query["stop"]));
            });

            // Animations (S18, S19) and feedbacks (S20-S23).
            app.MapGet("/api/v1/admin/animations", (HttpRequest request) => Json(BuildingApi.Animations(Data.Current, BaseUrl(request))));
            app.MapGet("/api/v1/admin/feedbacks", () =>
            {
                List<JsonNode> list;
                lock (_feedbacks) list = _feedbacks.Select(f => f.DeepClone()).ToList();
                return Json(new { Feedbacks = list, data = list });
            });
            app.MapPost("/api/v1/admin/feedbacks", async (HttpRequest request) =>
            {
                if (!IsAuthorized(request)) return Refused(request);
                JsonNode node;
                try
                {
                    node = JsonNode.Parse(await ReadBody(request));
                }
                catch (JsonException)
                {
                    return Json(new { error = "invalid_json" }, 400);
                }
                if (!(node is JsonObject feedback)) return Json(new { error = "invalid_json" }, 400);
                lock (_feedbacks)
                {
                    feedback["Id"] = _feedbacks.Count + 1;
                    feedback["ReceivedAt"] = BuildingApi.Iso(DateTime.Now);
                    _feedbacks.Add(feedback);
                }
                return Json(feedback.DeepClone(), 201);
            });

            // FCM token registration (F1): {"token_fcm":"…"}.
            app.MapPost("/api/v1/admin/fcm", async (HttpRequest request) =>
            {
                if (!IsAuthorized(request)) return Refused(request);
                var token = Param(request, await ReadBody(request), "token_fcm");
                if (string.IsNullOrEmpty(token)) return Json(new { error = "token_fcm missing" }, 400);
                return Json(new { token_fcm = token, registered = true });
            });

            // Weather (W1-W3).
            app.MapGet("/weather/current", (HttpRequest request) =>
            {
                var body = WeatherApi.Current(Data.Current, request.Query["q"], request.Query["units"]);
                return body == null ? NotFound(request) : Json(body);
            });
            app.MapGet("/weather/forecast", (HttpRequest request) =>
            {
                var body = WeatherApi.Forecast(Data.Current, request.Query["q"], request.Query["units"]);
                return body == null ? NotFound(request) : Json(body);
            });
            app.MapGet("/weather/gfs.xml", (HttpRequest request) =>
            {
                var ll = ((string)request.Query["_ll"] ?? string.Empty).Split(',');
                if (ll.Length != 2
                    || !double.TryParse(ll[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    || !double.TryParse(ll[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                    return Results.Text("<error>_ll=lat,lon expected</error>", "application/xml", Encoding.UTF8, 400);
                var xml = WeatherApi.Gfs(Data.Current, lat, lon);
                return xml == null ? NotFound(request) : Results.Text(xml, "application/xml", Encoding.UTF8);
            });

            // Media files (U1).
            app.MapGet("/media/{**path}", (HttpRequest request, string path) =>
            {
                var media = Media.Find(Data.Current, path);
                return media == null ? NotFound(request) : Results.Bytes(media.Value.Bytes, media.Value.ContentType);
            });

            // Gen A aggregations (S13, S14), the '&k=v' pairs sitting in the path or in the query, and
            // every unknown path.
            app.MapFallback((HttpRequest request) =>
            {
                var path = Uri.UnescapeDataString(request.Path.Value ?? string.Empty);
                const string prefix = "/api/aggregations";
                if (HttpMethods.IsGet(request.Method) && path.StartsWith(prefix, StringComparison.Ordinal))
                    return Aggregations(request, path.Substring(prefix.Length));
                // Instants with an empty object id ("api/instants//all").
                if (HttpMethods.IsGet(request.Method) && path.StartsWith("/api/instants/", StringComparison.Ordinal) && !path.EndsWith("/", StringComparison.Ordinal))
                    return IsAuthorized(request) ? Json(BuildingApi.Instants(Data.Current, Data.Readings, path.Substring(path.LastIndexOf('/') + 1))) : Refused(request);
                return NotFound(request);
            });
        }

        private IResult Aggregations(HttpRequest request, string tail)
        {
            if (!IsAuthorized(request)) return Refused(request);
            var data = Data.Current;
            var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in tail.Split('&').Skip(1).Select(p => p.Split('=', 2)).Where(p => p.Length == 2))
                pairs[pair[0].TrimStart('?', '/')] = pair[1];
            foreach (var q in request.Query)
                pairs[q.Key.TrimStart('&')] = q.Value;
            if (pairs.ContainsKey("aggregation_source"))
                return Json(BuildingApi.Combo(data, Data.Readings, pairs));

            var parts = tail.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 3)
            {
                var body = BuildingApi.Donut(data, Data.Readings, parts[0], parts[1], parts[2]);
                if (body != null) return Json(body);
            }
            return NotFound(request);
        }

        private IResult NotFound(HttpRequest request)
        {
            _logger?.LogWarning("404 {Method} {Path}", request.Method, request.Path + request.QueryString);
            return Json(new { error = "not_found", path = request.Path.Value }, 404);
        }
    }
}
