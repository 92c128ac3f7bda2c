// The stand-in web service's data: entities as JSON objects keyed by UniversalID (lower case), in sets named like
// the list routes (Assets, Indicators, IndicatorReadings, ...). Stored entities point at each other with
// {"UniversalID": ..} references; Render nests the referenced objects and the derived child lists the app reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Server
{
    public sealed class Store
    {
        Dictionary<string, Dictionary<string, JsonObject>> sets = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, JsonObject> singles = new(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, string> Tokens = new();                    // bearer token -> employee id
        internal readonly HashSet<string> AppliedTransactions = new();                  // upload transaction ids
        internal readonly object Gate = new();

        /// <summary>Reads every data/*.json: each is an object whose array members are sets and object members single objects.</summary>
        public static Store Load(string folder)
        {
            var store = new Store();
            foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                foreach (var (name, value) in JsonNode.Parse(File.ReadAllText(file)).AsObject())
                {
                    if (value is JsonArray list)
                    {
                        store.Set(name);
                        foreach (var e in list) store.Put(name, e.DeepClone().AsObject());
                    }
                    else store.singles[name] = value.DeepClone().AsObject();
                }
            return store;
        }

        // Public reads hand out copies, taken under the lock.
        public IReadOnlyList<string> SetNames { get { lock (Gate) return sets.Keys.ToList(); } }
        public List<JsonObject> All(string set) { lock (Gate) return Set(set).Values.Select(e => e.DeepClone().AsObject()).ToList(); }
        public JsonObject Get(string set, string id) { lock (Gate) return Live(set, id)?.DeepClone().AsObject(); }
        public JsonObject Single(string name) { lock (Gate) return singles.GetValueOrDefault(name)?.DeepClone().AsObject(); }

        internal Dictionary<string, JsonObject> Set(string name) =>
            sets.TryGetValue(name, out var d) ? d : sets[name] = new Dictionary<string, JsonObject>();
        internal JsonObject Live(string set, string id) => id != null && Set(set).TryGetValue(id.ToLowerInvariant(), out var e) ? e : null;
        internal JsonObject Find(string id, out string set)
        {
            foreach (var (name, d) in sets)
                if (d.TryGetValue(id, out var e)) { set = name; return e; }
            set = null;
            return null;
        }
        internal IEnumerable<JsonObject> Where(string set, string property, string id) => Set(set).Values.Where(e => Id(e[property]) == id);
        internal IEnumerable<JsonObject> History(string indicator) =>
            Where("IndicatorReadings", "PreviousReadingOn", indicator).OrderByDescending(r => Date(r["DateAndTimeCollected"]));

        /// <summary>Inserts, or merges the given properties into the stored entity with the same UniversalID.</summary>
        internal JsonObject Put(string set, JsonObject entity)
        {
            var id = Id(entity) ?? throw new InvalidDataException($"{set}: entity without UniversalID");
            entity["UniversalID"] = id;
            var d = Set(set);
            if (!d.TryGetValue(id, out var old)) return d[id] = entity;
            foreach (var (k, v) in entity.ToList())
            {
                entity.Remove(k);
                old[k] = v;
            }
            return old;
        }

        internal Dictionary<string, Dictionary<string, JsonObject>> Snapshot() => sets.ToDictionary(s => s.Key,
            s => s.Value.ToDictionary(e => e.Key, e => e.Value.DeepClone().AsObject()), StringComparer.OrdinalIgnoreCase);
        internal void Restore(Dictionary<string, Dictionary<string, JsonObject>> snapshot) => sets = snapshot;

        // ---- rendering: what the app reads ----

        // References never nested: back-references, and PersistentReference members that carry only the id.
        static readonly HashSet<string> NoExpand = new(StringComparer.OrdinalIgnoreCase)
        {
            "ParentIndicator", "ParentStandardTask", "WorkOrderTask", "PreviousReadingOn", "CollectedOnChecksheet", "IndicatorReading",
            "Checksheet", "AssignedChecksheet", "AssignedComputer", "AssignedMobilePC", "CollectedForDataCollectionSet", "AlarmType",
            "Settings", "Indicator", "Asset", "FluidLabel", "MeasurementPoint", "SelectedReading", "CreatedFromStandardTask",
            "CreatedFromWorkOrderTask", "SourceReading",
        };
        static readonly HashSet<string> Hidden = new(StringComparer.OrdinalIgnoreCase) { "UserName", "Password" };

        /// <summary>A copy of <paramref name="e"/> with references nested <paramref name="depth"/> levels deep (cycles left as references).</summary>
        internal JsonObject Render(JsonObject e, int depth, HashSet<string> path = null)
        {
            path ??= new HashSet<string>();
            var id = Id(e);
            if (id != null) path.Add(id);
            var o = new JsonObject();
            foreach (var (k, v) in e)
                if (!Hidden.Contains(k)) o[k] = RenderValue(k, v, depth, path);
            if (depth > 0 && id != null) AddChildren(o, id, depth, path);
            if (id != null) path.Remove(id);
            return o;
        }

        JsonNode RenderValue(string key, JsonNode v, int depth, HashSet<string> path)
        {
            if (v is JsonArray list) return new JsonArray(list.Select(x => RenderValue(key, x, depth, path)).ToArray());
            // A site (it has no references) and an asset are always nested whole: a bare {"UniversalID"} would store a site
            // without its name, an asset without its Indicators (which clears their link to it).
            if (v is JsonObject && Id(v) is string id && !NoExpand.Contains(key) && !path.Contains(id) && Find(id, out var set) is JsonObject target
                && (depth > 0 || key == "Site" || set == "Assets"))
                return Render(target, Math.Max(depth - 1, set == "Assets" ? 1 : 0), path);
            return v?.DeepClone();
        }

        // One-to-many members the app reads from nested JSON, derived from the children's references.
        void AddChildren(JsonObject o, string id, int depth, HashSet<string> path)
        {
            JsonArray Kids(IEnumerable<JsonObject> items, int d) => new(items.Select(x => (JsonNode)Render(x, d, path)).ToArray());
            Find(id, out var set);
            switch (set)
            {
                case "Indicators":
                    o["IndicatorStates"] = Kids(Where("IndicatorStates", "ParentIndicator", id).OrderBy(Sequence), depth - 1);
                    o["MeasurementPoints"] = Kids(Where("MeasurementPoints", "Indicator", id).OrderBy(Sequence), depth - 1);
                    var history = History(id).ToList();
                    o["PreviousReadings"] = Kids(history, depth - 1);
                    // Nested under their indicator they carry it as IndicatorToRead, which the app re-links as PreviousReadingOn.
                    foreach (var r in o["PreviousReadings"].AsArray().OfType<JsonObject>()) r["IndicatorToRead"] = Ref(id);
                    if (history.Count > 0) o["MostRecentReading"] = Render(history[0], depth - 1, path);
                    break;
                case "StandardTasks":
                    o["StandardTaskIndicators"] = Kids(Where("StandardTaskIndicators", "ParentStandardTask", id).OrderBy(Sequence), depth - 1);
                    break;
                case "WorkOrderTasks":
                    o["WorkOrderTaskIndicators"] = Kids(Where("WorkOrderTaskIndicators", "WorkOrderTask", id).OrderBy(Sequence), depth - 1);
                    break;
                case "Assets":
                    o["Indicators"] = Kids(Where("Indicators", "ParentAsset", id), 0);
                    break;
            }
        }

        // ---- bodies the app posts (CheckSheet, Image): nested entities become references ----

        static readonly Dictionary<string, (string Set, string BackReference)> Owned = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Readings"] = ("IndicatorReadings", "CollectedOnChecksheet"),
            ["MeasurementPointReadings"] = ("MeasurementPointReadings", "IndicatorReading"),
            ["FluidSampleInfo"] = ("FluidSampleInfos", "IndicatorReading"),
        };
        static readonly HashSet<string> Dropped = new(StringComparer.OrdinalIgnoreCase) { "Photos", "SelectedReading" };

        /// <summary>Stores the owned children (readings, points, fluid samples) in their sets and returns the entity with references.</summary>
        internal JsonObject Normalize(JsonObject source)
        {
            var id = Id(source);
            var o = new JsonObject();
            foreach (var (k, v) in source)
            {
                if (v == null || Dropped.Contains(k)) continue;
                if (Owned.TryGetValue(k, out var own))
                {
                    foreach (var child in (v is JsonArray a ? a.OfType<JsonObject>() : new[] { v as JsonObject }).Where(c => Id(c) != null))
                    {
                        var n = Normalize(child);
                        n[own.BackReference] ??= Ref(id);
                        Put(own.Set, n);
                        if (v is JsonObject) o[k] = Ref(Id(child));
                    }
                    continue;
                }
                o[k] = v switch
                {
                    JsonObject c when Id(c) is string cid => Ref(cid),
                    JsonArray a when a.Any(x => Id(x) != null) => new JsonArray(a.Where(x => Id(x) != null).Select(x => (JsonNode)Ref(Id(x))).ToArray()),
                    _ => v.DeepClone(),
                };
            }
            return o;
        }

        // ---- small JSON helpers ----

        public static string Id(JsonNode n) => n is JsonObject o ? Str(o["UniversalID"])?.ToLowerInvariant() : null;
        public static JsonObject Ref(string id) => new() { ["UniversalID"] = id?.ToLowerInvariant() };
        public static string Str(JsonNode n) => n is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;
        public static double? Num(JsonNode n) =>
            n is JsonValue && double.TryParse(n.ToJsonString().Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        public static DateTime Date(JsonNode n) =>
            DateTime.TryParse(Str(n), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : DateTime.MinValue;
        static double Sequence(JsonObject e) => Num(e["Sequence"]) ?? 0;
    }
}
