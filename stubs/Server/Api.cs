// The inspection routes of the stand-in web service. {pc} is a MobilePC UniversalID and is
// optional everywhere; an unknown PC or entity gives 404. Routing is case-insensitive and accepts trailing slashes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

namespace Server
{
    static class Api
    {
        // The E3 list family: api/v1/inspections/{List}[/{pc}]
        static readonly HashSet<string> Lists = new(StringComparer.OrdinalIgnoreCase)
        {
            "CheckSheets", "Indicators", "BarCodes", "IndicatorStates", "WorkOrderTasks", "IndicatorReadings", "StandardTasks",
            "AssetOperatingConditions", "Assets", "Employees", "WorkRequests", "Sites", "FluidSampleInfos", "FluidSampleBottleLabels",
            "FluidSampleSyringeLabels", "MeasurementPoints", "MeasurementPointReadings", "ChecksheetDocuments",
        };

        internal static void Map(WebApplication app, Store s, ILogger log)
        {
            var api = app.MapGroup("/api/v1/inspections");
            IResult Read(HttpRequest req, string pc, Func<JsonNode> answer)
            {
                lock (s.Gate)
                    return pc != null && s.Live("MobilePCs", pc) == null ? Results.NotFound($"Unknown mobile PC {pc}") : ServerHost.Json(req, answer());
            }
            static string Employee(HttpContext ctx) => ctx.Items["employee"] as string;
            static JsonArray Array(IEnumerable<JsonObject> items) => new(items.Select(x => (JsonNode)x).ToArray());

            // C1-C7: the routes the core library calls.
            api.MapGet("/supportedfunctionality", (HttpRequest req) => Read(req, null, () => s.Single("SupportedFunctionality")));
            api.MapGet("/mobilepcs", (HttpRequest req) => Read(req, null, () => Array(s.Set("MobilePCs").Values.Select(p => s.Render(p, 2)))));
            api.MapGet("/settings/{pc?}", (HttpContext ctx, string pc) => Read(ctx.Request, pc, () => Settings(s, pc, Employee(ctx))));
            api.MapGet("/activities/{pc?}", (HttpRequest req, string pc) => Read(req, pc, () => Array(OpenActivities(s, pc).Select(d =>
            {
                var o = s.Render(d, 2);
                // Only the task's own values: with a TaskAsset the app would take it as downloaded and skip E1/E2.
                foreach (var (key, set) in new[] { ("AssignedStandardTask", "StandardTasks"), ("AssignedWorkOrderTask", "WorkOrderTasks") })
                    if (s.Live(set, Store.Id(d[key])) is JsonObject task)
                        o[key] = new JsonObject(task.Where(p => p.Value is JsonValue).Select(p => KeyValuePair.Create(p.Key, p.Value.DeepClone())));
                return o;
            }))));
            api.MapPost("/starthistory/{id}/{pc?}", (HttpContext ctx, string id, string pc) => History(ctx, s, id, pc, "StartedOn"));
            api.MapPost("/endhistory/{id}/{pc?}", (HttpContext ctx, string id, string pc) => History(ctx, s, id, pc, "EndedOn"));
            api.MapPost("/mobileactivity/{pc?}", async (HttpContext ctx, string pc) =>
                Uploads.MobileActivity(s, log, await ServerHost.ReadBody(ctx.Request), pc, Employee(ctx)));

            // E1-E7: the routes written in the app.
            api.MapGet("/standardtask/{id}/{pc?}", (HttpRequest req, string id, string pc) => Read(req, pc, () => Task(s, "StandardTasks", id)));
            api.MapGet("/workordertask/{id}/{pc?}", (HttpRequest req, string id, string pc) => Read(req, pc, () => Task(s, "WorkOrderTasks", id)));
            api.MapGet("/previousindicatorreadings/{pc?}", (HttpRequest req, string pc) =>
                Read(req, pc, () => Array(s.Set("IndicatorReadings").Values.Where(r => r["PreviousReadingOn"] != null).Select(r => s.Render(r, 1)))));
            api.MapPost("/addimage/{pc?}", async (HttpContext ctx, string pc) => Uploads.Image(s, await ServerHost.ReadBody(ctx.Request), pc));
            api.MapPost("/uploadtransactions/{pc?}", async (HttpContext ctx, string pc) =>
                Uploads.Group(s, log, await ServerHost.ReadBody(ctx.Request), pc, Employee(ctx)));
            api.MapGet("/{list}/{pc?}", (HttpRequest req, string list, string pc) =>
            {
                if (!Lists.Contains(list)) { log.LogWarning("Unknown list: {List}", list); return Results.NotFound($"Unknown list {list}"); }
                return Read(req, pc, () => Array(ListItems(s, list, pc)));
            });
        }

        static IEnumerable<JsonObject> OpenActivities(Store s, string pc) => s.Set("DataCollectionSets").Values
            .Where(d => d["CompletedOn"] == null && (pc == null || Store.Id(d["AssignedComputer"]) == pc.ToLowerInvariant()));

        static JsonNode Settings(Store s, string pc, string employee)
        {
            var settings = s.Set("Settings").Values.FirstOrDefault(x => Store.Id(x["AssignedMobilePC"]) == pc?.ToLowerInvariant());
            if (settings == null) return null;
            var o = s.Render(settings, 2);
            o["CurrentEmployee"] = s.Render(s.Live("Employees", employee), 1);
            foreach (var (set, depth) in new[] { ("AlarmTypes", 0), ("AssetOperatingConditions", 0), ("FluidSampleBottleLabels", 1), ("FluidSampleSyringeLabels", 1) })
                o[set] = new JsonArray(s.Set(set).Values.Select(x => (JsonNode)s.Render(x, depth)).ToArray());
            return o;
        }

        static JsonNode Task(Store s, string set, string id) => s.Live(set, id) is JsonObject task ? s.Render(task, 4) : null;

        static IEnumerable<JsonObject> ListItems(Store s, string list, string pc)
        {
            // Checksheet data only for the open activities of this PC (all PCs when none is given).
            var sheets = OpenActivities(s, pc).Select(d => Store.Id(d["AssignedChecksheet"])).Where(x => x != null).ToHashSet();
            var readings = s.Set("IndicatorReadings").Values.Where(r => sheets.Contains(Store.Id(r["CollectedOnChecksheet"]))).ToList();
            var readingIds = readings.Select(Store.Id).ToHashSet();
            var items = list.ToLowerInvariant() switch
            {
                "checksheets" => s.Set("CheckSheets").Values.Where(c => sheets.Contains(Store.Id(c))),
                "indicatorreadings" => readings,
                "measurementpointreadings" => s.Set("MeasurementPointReadings").Values.Where(m => readingIds.Contains(Store.Id(m["IndicatorReading"]))),
                "fluidsampleinfos" => s.Set("FluidSampleInfos").Values.Where(f => readingIds.Contains(Store.Id(f["IndicatorReading"]))),
                "checksheetdocuments" => s.Set("ChecksheetDocuments").Values.Where(c => sheets.Contains(Store.Id(c["Checksheet"]))),
                _ => s.Set(list).Values,
            };
            var settings = s.Set("Settings").Values.FirstOrDefault(x => Store.Id(x["AssignedMobilePC"]) == pc?.ToLowerInvariant());
            foreach (var e in items.ToList())
            {
                var o = s.Render(e, 1);
                if (list.EndsWith("Tasks", StringComparison.OrdinalIgnoreCase)) o.Remove("TaskAsset");   // see activities: E1/E2 give the whole task
                if (list.EndsWith("Labels", StringComparison.OrdinalIgnoreCase) && settings != null) o["Settings"] = Store.Ref(Store.Id(settings));
                yield return o;
            }
        }

        static IResult History(HttpContext ctx, Store s, string id, string pc, string stamp)
        {
            lock (s.Gate)
            {
                if (pc != null && s.Live("MobilePCs", pc) == null) return Results.NotFound($"Unknown mobile PC {pc}");
                var h = new JsonObject { ["UniversalID"] = id, [stamp] = DateTime.UtcNow.ToString("o"), ["Employee"] = Store.Ref(ctx.Items["employee"] as string) };
                if (pc != null) h["MobilePC"] = Store.Ref(pc);
                s.Put("SynchronizationHistories", h);
                return Uploads.True;
            }
        }
    }
}
