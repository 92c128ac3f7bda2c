// What the app sends to the stand-in web service: upload transaction groups (E6), mobile
// activities (C7) and images (E5). A group is applied in order and as a whole (rolled back when a transaction
// fails); transactions already applied are skipped. Create/modify upserts the entity of ClassName from its
// DataContract XML; Process turns a checksheet's readings into previous readings of their indicators;
// mProcessActivity / mClose complete the activity, which then leaves the activity list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Server
{
    static class Uploads
    {
        internal static readonly IResult True = Results.Text("true", "application/json");

        static readonly Dictionary<string, string> Sets = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Sample"] = "CheckSheets", ["IndicatorReading"] = "IndicatorReadings", ["MeasurementPointReading"] = "MeasurementPointReadings",
            ["DataCollectionSet"] = "DataCollectionSets", ["InspectionPhoto"] = "Images", ["WorkRequest"] = "WorkRequests",
            ["RequestForWork"] = "WorkRequests", ["FluidSampleInfo"] = "FluidSampleInfos",
        };
        static readonly Dictionary<string, string> Contracts = new()
        {
            ["DotNetChecksheet"] = "Sample", ["DotNetIndicatorReading"] = "IndicatorReading", ["DotNetMeasurementPointReading"] = "MeasurementPointReading",
            ["DotNetDataCollectionSet"] = "DataCollectionSet", ["RemoteInspectionPhoto"] = "InspectionPhoto", ["DotNetWorkRequest"] = "WorkRequest",
            ["DotNetRequestForWork"] = "RequestForWork", ["DotNetFluidSampleInfo"] = "FluidSampleInfo",
        };
        // XML element=JSON property where the names differ; "!" marks properties cleared when the XML leaves them out
        // (the XML carries the whole current state, and null members are not written).
        static readonly Dictionary<string, string> Members = new(StringComparer.OrdinalIgnoreCase)
        {
            ["IndicatorReading"] = "ValueCollectedQuantity=ValueCollected! ValueCollectedUnit=UOMIdentifier! CollectedByEmployee=CollectedBy! " +
                "AssetUnavailableForReading=AssetUnavailable! AssetOperatingCondition=CurrentAssetOperatingCondition! CurrentState! " +
                "DateAndTimeCollected! Fixed! IncorrectReading! LowerCumulativeReading! ReasonForLowerReading! Notes! FluidSampleInfo!",
            ["MeasurementPointReading"] = "ValueCollectedUnit=UOMIdentifier! ValueCollected! State! DateCollected! Fixed! Notes!",
            ["Sample"] = "CollectedBy=CollectedByEmployee MobileComputingActivity=CollectedForDataCollectionSet StandardJob=CreatedFromStandardJob " +
                "StandardTask=CreatedFromStandardTask WorkOrderTask=CreatedFromWorkOrderTask Notes!",
            ["DataCollectionSet"] = "DateAndTimeUploaded=DateAndTimeLastUploaded Checksheet=AssignedChecksheet",
            ["InspectionPhoto"] = "Asset=ForAsset Checksheet=ForChecksheet Indicator=ForIndicator IndicatorReading=ForIndicatorReading " +
                "MeasurementPoint=ForMeasurementPoint MeasurementPointReading=ForMeasurementPointReading Site=ForSite WorkRequest=ForWorkRequest",
        };
        static readonly HashSet<string> Texts = new(StringComparer.OrdinalIgnoreCase)
        {
            "UniversalID", "Notes", "Title", "LongDescription", "MeasurementPointName", "FileName", "Subject", "Caption", "Comments", "CreatedBy",
            "PhotoName", "UOMIdentifier", "AssetBarCode", "BottleBarCode", "SyringeBarCode", "Photo", "Thumbnail",
        };
        // Enum members the DataContract serializer writes by name.
        static readonly Dictionary<string, int> EnumNames = new()
        {
            ["evGALLENEXDesktop"] = 5, ["evGALLENEXMobile"] = 10, ["evGALLENEXRemote"] = 15, ["ev4DAnalytics"] = 20,
            ["NotSpecified"] = 1, ["MeterRollOver"] = 2, ["PreviousReadingIncorrect"] = 3,
            ["HandheldDatalogger"] = 1, ["PaperChecksheet"] = 2, ["RemoteComputer"] = 3,
            ["New"] = 10, ["Assigned"] = 15, ["Downloaded"] = 20, ["Uploaded"] = 30, ["Completed"] = 30, ["Closed"] = 40, ["Canceled"] = 50,
            ["NoRating"] = 0, ["OneStar"] = 1, ["TwoStars"] = 2, ["ThreeStars"] = 3, ["FourStars"] = 4, ["FiveStars"] = 5,
        };
        static readonly string[] HistoryMembers =
        {
            "ValueCollected", "UOMIdentifier", "CurrentState", "DateAndTimeCollected", "CollectedBy", "Notes", "AssetUnavailable",
            "CurrentAssetOperatingCondition", "Fixed", "LowerCumulativeReading", "ReasonForLowerReading", "IncorrectReading", "ReadingSource", "ValueCollectedCombined",
        };

        /// <summary>E6: POST uploadtransactions/{pc} with an UploadTransactionGroup; answers true when every transaction was applied.</summary>
        internal static IResult Group(Store s, ILogger log, JsonObject group, string pc, string employee)
        {
            if (group == null) return Results.BadRequest("An UploadTransactionGroup JSON body is required.");
            lock (s.Gate)
            {
                if (pc != null && s.Live("MobilePCs", pc) == null) return Results.NotFound($"Unknown mobile PC {pc}");
                var snapshot = s.Snapshot();
                var applied = new List<string>();
                try
                {
                    foreach (var t in group["UploadTransactions"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    {
                        var id = Store.Id(t);
                        if (id != null && (s.AppliedTransactions.Contains(id) || applied.Contains(id))) continue;
                        Apply(s, t, employee);
                        if (id != null) applied.Add(id);
                    }
                }
                catch (Exception e)
                {
                    s.Restore(snapshot);
                    log.LogWarning("Upload group refused: {Message}", e.Message);
                    return Results.BadRequest(e.Message);
                }
                s.AppliedTransactions.UnionWith(applied);
                s.Put("UploadGroups", new JsonObject
                {
                    ["UniversalID"] = Guid.NewGuid().ToString(), ["ReceivedOn"] = DateTime.UtcNow.ToString("o"), ["Transactions"] = applied.Count,
                    ["SynchronizationHistory"] = group["SynchronizationHistory"]?.DeepClone(), ["UsageTimeInSeconds"] = group["UsageTimeInSeconds"]?.DeepClone(),
                    ["ForChecksheet"] = Store.Ref(Store.Id(group["ForChecksheet"])), ["ForDataCollectionSet"] = Store.Ref(Store.Id(group["ForDataCollectionSet"])),
                    ["MobilePC"] = Store.Ref(pc), ["Employee"] = Store.Ref(employee),
                });
                log.LogInformation("Upload group: {Count} transaction(s) applied", applied.Count);
                return True;
            }
        }

        static void Apply(Store s, JsonObject t, string employee)
        {
            var className = Store.Str(t["ClassName"]) ?? throw new InvalidDataException("Transaction without ClassName");
            var instance = Store.Str(t["UniversalIDOfTheInstance"])?.ToLowerInvariant();
            var method = Store.Str(t["MethodName"]);
            var xml = Store.Str(t["XML"]);
            var type = Store.Str(t["TransactionType"]);
            if (!string.IsNullOrEmpty(method) && string.IsNullOrWhiteSpace(xml))
            {
                switch (method)
                {
                    case "Process": Process(s, instance, employee); break;
                    case "mProcessActivity": Complete(s, instance, 30); break;
                    case "mClose": Complete(s, instance, 40); break;
                    default: throw new InvalidDataException($"Unknown method {className}.{method}");
                }
            }
            else if (!Sets.TryGetValue(className, out var set)) throw new InvalidDataException($"Unknown ClassName {className}");
            else if (type == "3" || type == "Deletion") s.Set(set).Remove(instance ?? "");
            else
            {
                if (string.IsNullOrWhiteSpace(xml)) throw new InvalidDataException($"{className} {instance}: no XML");
                if (set == "DataCollectionSets" && s.Live(set, instance) == null) throw new InvalidDataException($"Unknown activity {instance}");
                Upsert(s, XElement.Parse(xml), className, instance);
            }
        }

        /// <summary>Turns DataContract XML into the JSON entity of <paramref name="className"/> and stores it (and its nested entities).</summary>
        static JsonObject Upsert(Store s, XElement root, string className, string id, string parent = null)
        {
            var rename = new Dictionary<string, string>();
            var cleared = new List<string>();
            foreach (var m in (Members.GetValueOrDefault(className) ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = m.TrimEnd('!').Split('=');
                if (parts.Length == 2) rename[parts[0]] = parts[1];
                if (m.EndsWith('!')) cleared.Add(parts[^1]);
            }
            var set = Sets.GetValueOrDefault(className);
            var o = new JsonObject();
            id = (El(root, "UniversalID")?.Value ?? id
                  ?? (className == "FluidSampleInfo" ? Store.Id(s.Where(set, "IndicatorReading", parent).FirstOrDefault()) : null)
                  ?? Guid.NewGuid().ToString()).ToLowerInvariant();
            foreach (var c in root.Elements())
            {
                if ((string)c.Attribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance")) == "true") continue;
                var name = rename.GetValueOrDefault(c.Name.LocalName, c.Name.LocalName);
                if (!c.HasElements)
                {
                    if (c.Value.Length > 0) o[name] = Scalar(name, c.Value);
                }
                else if (El(c, "Standard") is XElement date) o[name] = date.Value;
                else if (El(c, "Quantity") is XElement quantity)
                {
                    o[name] = Scalar(name, quantity.Value);
                    if (El(c, "Unit")?.Value is { Length: > 0 } unit) o["UOMIdentifier"] ??= unit;
                }
                else if (El(c, "UniversalID") is XElement reference) o[name] = Store.Ref(reference.Value);
                else if (c.Elements().All(x => Contracts.ContainsKey(x.Name.LocalName)))
                {
                    // Nested entities (a reading's FluidSampleInfo, MeasurementPointReadings): stored on their own, pointing back here.
                    var children = c.Elements().Select(x => Upsert(s, x, Contracts[x.Name.LocalName], null, id)).ToList();
                    if (name == "FluidSampleInfo") o[name] = Store.Ref(Store.Id(children[0]));
                }
                else o[name] = Upsert(s, c, "", null, id).DeepClone();
            }
            if (set == null) return o;   // a plain nested value
            o["UniversalID"] = id;
            if (parent != null) o["IndicatorReading"] ??= Store.Ref(parent);
            if (s.Live(set, id) is JsonObject old)
                foreach (var k in cleared.Where(k => o[k] == null)) old.Remove(k);
            return s.Put(set, o);
        }

        static XElement El(XElement e, string name) => e.Elements().FirstOrDefault(x => x.Name.LocalName == name);

        static JsonNode Scalar(string name, string text)
        {
            if (Texts.Contains(name)) return text;
            if (bool.TryParse(text, out var b)) return b;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return EnumNames.TryGetValue(text, out var n) ? n : text;
        }

        /// <summary>Process: the entered readings of the checksheet become previous readings of their indicators.</summary>
        static void Process(Store s, string checksheet, string employee)
        {
            var cs = s.Live("CheckSheets", checksheet) ?? throw new InvalidDataException($"Unknown checksheet {checksheet}");
            if (cs["ProcessedOn"] != null) return;
            var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            foreach (var r in s.Where("IndicatorReadings", "CollectedOnChecksheet", checksheet).ToList())
            {
                if (r["ValueCollected"] == null && r["CurrentState"] == null && r["AssetUnavailable"]?.ToJsonString() != "true") continue;
                var indicator = Store.Id(r["IndicatorToRead"]);
                var h = new JsonObject { ["UniversalID"] = Guid.NewGuid().ToString(), ["PreviousReadingOn"] = Store.Ref(indicator), ["SourceReading"] = Store.Ref(Store.Id(r)) };
                foreach (var k in HistoryMembers)
                    if (r[k] != null) h[k] = r[k].DeepClone();
                var points = s.Where("MeasurementPointReadings", "IndicatorReading", Store.Id(r)).Where(m => m["ValueCollected"] != null || m["State"] != null)
                    .OrderBy(m => Store.Num(m["Sequence"]) ?? 0).ToList();
                if (points.Count > 0 && h["ValueCollectedCombined"] == null)
                    h["ValueCollectedCombined"] = string.Join("; ", points.Select(m => $"{Store.Str(m["MeasurementPointName"])} " +
                        (Store.Str(m["ValueCollected"]) ?? Store.Str(s.Live("IndicatorStates", Store.Id(m["State"]))?["StateName"]))));
                h["DateAndTimeCollected"] ??= now;
                h["CollectedBy"] ??= cs["CollectedByEmployee"]?.DeepClone() ?? Store.Ref(employee);
                s.Put("IndicatorReadings", h);
                if (s.Live("Indicators", indicator) is JsonObject ind && Store.Num(ind["TypeOfValueMeasured"]) == 1 && Store.Num(r["ValueCollected"]) is double meter)
                    ind["MeterReading"] = meter;
            }
            cs["ProcessedOn"] = now;
        }

        /// <summary>mProcessActivity / mClose (and a posted mobile activity): the activity is done and leaves the activity list.</summary>
        static void Complete(Store s, string activity, int status)
        {
            var dcs = s.Live("DataCollectionSets", activity) ?? throw new InvalidDataException($"Unknown activity {activity}");
            dcs["Status"] = status;
            dcs["CompletedOn"] ??= DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            if (s.Live("StandardTasks", Store.Id(dcs["AssignedStandardTask"])) is JsonObject task) task["LastDoneOn"] = dcs["CompletedOn"].DeepClone();
        }

        /// <summary>C7: a locally built checksheet with its Readings; stored, processed, and its activity completed. Idempotent.</summary>
        internal static IResult MobileActivity(Store s, ILogger log, JsonObject checksheet, string pc, string employee)
        {
            var id = Store.Id(checksheet);
            if (id == null) return Results.BadRequest("A CheckSheet JSON body with a UniversalID is required.");
            lock (s.Gate)
            {
                if (pc != null && s.Live("MobilePCs", pc) == null) return Results.NotFound($"Unknown mobile PC {pc}");
                if (s.Live("CheckSheets", id)?["ProcessedOn"] != null) return True;
                var snapshot = s.Snapshot();
                try
                {
                    var cs = s.Put("CheckSheets", s.Normalize(checksheet));
                    Process(s, id, employee);
                    var activity = Store.Id(cs["CollectedForDataCollectionSet"]);
                    if (s.Live("DataCollectionSets", activity) != null) Complete(s, activity, 30);
                    else log.LogWarning("Mobile activity {Id} names no known activity ({Activity})", id, activity);
                }
                catch (InvalidDataException e)
                {
                    s.Restore(snapshot);
                    return Results.BadRequest(e.Message);
                }
                return True;
            }
        }

        /// <summary>E5: one photo (Image JSON); stored by UniversalID with its links (ForChecksheet, ForIndicatorReading, ...).</summary>
        internal static IResult Image(Store s, JsonObject image, string pc)
        {
            if (Store.Id(image) == null) return Results.BadRequest("An Image JSON body with a UniversalID is required.");
            lock (s.Gate)
            {
                if (pc != null && s.Live("MobilePCs", pc) == null) return Results.NotFound($"Unknown mobile PC {pc}");
                s.Put("Images", s.Normalize(image));
                return True;
            }
        }
    }
}
