// Stand-in for the company's web service, its sign-in and its data.
// The real service can't be had here; this small ASP.NET Core server answers the calls the app (DataRepository) and
// the core library make: sign-in, capabilities, mobile PCs, settings, activities, tasks, the checksheet data lists,
// previous readings, documents, and it keeps what the app uploads. Its data is loaded fresh from data/*.json on each
// start and kept in memory (the files are never written); every answer is built from that data.
//
// Run:    dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
//         (`--data <folder>` reads the data from another folder of *.json)
// Tests:  var app = ServerHost.Start();           // free loopback port, fresh data (data: another folder)
//         string url = ServerHost.Url(app);       // e.g. "http://127.0.0.1:41234" (no trailing slash)
//         Store data = ServerHost.Data(app);      // what the server holds now (copies), for assertions
//         ServerHost.Stop(app);                   // or await app.DisposeAsync()
//
// Sign-in: GET api/v1/authenticationsettings (no token) gives the authority (this server's base URL);
// POST {authority}/connect/token with form fields username/password (grant_type=password) checks them
// against the employees in data/service.json and answers
// {"access_token":..,"token_type":"Bearer",..}; a wrong password gets 400 {"error":"invalid_grant"}.
// Every other /api route needs "Authorization: Bearer <token>" (401 otherwise).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class ServerHost
    {
        /// <summary>
        /// Starts the server on <paramref name="url"/> (port 0 = a free port) with fresh seed data, from the folder
        /// <paramref name="data"/> when given; returns once it listens.
        /// </summary>
        public static WebApplication Start(string url = "http://127.0.0.1:0", string data = null)
        {
            var app = Build(data == null ? new[] { "--urls", url } : new[] { "--urls", url, "--data", data });
            app.Start();
            return app;
        }

        /// <summary>The base address the started server listens on, without a trailing slash.</summary>
        public static string Url(WebApplication app) => app.Urls.First().TrimEnd('/');

        /// <summary>The server's in-memory data.</summary>
        public static Store Data(WebApplication app) => app.Services.GetRequiredService<Store>();

        public static void Stop(WebApplication app)
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        public static void Main(string[] args) => Build(args).Run();

        static WebApplication Build(string[] args)
        {
            var folder = Path.GetDirectoryName(typeof(ServerHost).Assembly.Location);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = folder });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Server", LogLevel.Information);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            builder.Services.AddSingleton(Store.Load(builder.Configuration["data"] ?? Path.Combine(folder, "data")));
            var app = builder.Build();
            var store = app.Services.GetRequiredService<Store>();
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Server");

            app.Use(async (ctx, next) =>
            {
                var path = ctx.Request.Path.Value ?? "";
                if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase)
                    && !path.TrimEnd('/').Equals("/api/v1/authenticationsettings", StringComparison.OrdinalIgnoreCase))
                {
                    var header = ctx.Request.Headers.Authorization.ToString();
                    string employee = null;
                    if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                        lock (store.Gate) store.Tokens.TryGetValue(header.Substring(7).Trim(), out employee);
                    if (employee == null)
                    {
                        log.LogInformation("{Method} {Path} refused: no valid bearer token", ctx.Request.Method, path);
                        ctx.Response.StatusCode = 401;
                        ctx.Response.Headers.WWWAuthenticate = "Bearer";
                        return;
                    }
                    ctx.Items["employee"] = employee;
                }
                await next();
                log.LogInformation("{Method} {Path} -> {Status}", ctx.Request.Method, path, ctx.Response.StatusCode);
            });

            app.MapGet("/api/v1/authenticationsettings", (HttpRequest req) => Json(req, store.Single("AuthenticationSettings")));
            app.MapPost("/connect/token", (HttpRequest req) => Token(req, store));
            app.MapGet("/documents/{name}", (string name) =>
            {
                var file = Path.Combine(folder, "data", "documents", Path.GetFileName(name));
                if (!File.Exists(file)) return Results.NotFound();
                var type = Path.GetExtension(file).ToLowerInvariant() switch { ".pdf" => "application/pdf", ".txt" => "text/plain", _ => "application/octet-stream" };
                return Results.File(file, type);
            });
            Api.Map(app, store, log);
            app.MapFallback((HttpContext ctx) =>
            {
                log.LogWarning("Unknown route: {Method} {Path}", ctx.Request.Method, ctx.Request.Path);
                return Results.NotFound();
            });
            return app;
        }

        static async Task<IResult> Token(HttpRequest req, Store store)
        {
            var form = req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;
            string user = form["username"], password = form["password"];
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
                return Results.Json(new { error = "invalid_request", error_description = "User name and password are required." }, statusCode: 400);
            lock (store.Gate)
            {
                var employee = store.Set("Employees").Values.FirstOrDefault(e =>
                    string.Equals(Store.Str(e["UserName"]), user, StringComparison.OrdinalIgnoreCase) && Store.Str(e["Password"]) == password);
                if (employee == null)
                    return Results.Json(new { error = "invalid_grant", error_description = "Wrong user name or password." }, statusCode: 400);
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
                store.Tokens[token] = Store.Id(employee);
                return Json(req, new JsonObject
                {
                    ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 86400,
                    ["EmployeeUniversalID"] = Store.Id(employee), ["EmployeeName"] = Store.Str(employee["EmployeeName"]),
                });
            }
        }

        static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static string BaseUrl(HttpRequest req) => $"{req.Scheme}://{req.Host}{req.PathBase}";

        /// <summary>Answers with <paramref name="node"/> as JSON; "{base}" in the data becomes this server's base URL.</summary>
        internal static IResult Json(HttpRequest req, JsonNode node) =>
            node == null ? Results.NotFound()
                : Results.Text(node.ToJsonString(Options).Replace("{base}", BaseUrl(req)), "application/json; charset=utf-8");

        internal static async Task<JsonObject> ReadBody(HttpRequest req)
        {
            try { return await JsonNode.ParseAsync(req.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject; }
            catch (JsonException) { return null; }
        }
    }
}
