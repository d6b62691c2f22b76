// Stand-in for the app's REST backend: the catalogue (categories, filter tags, trainers, assets in
// en-US and zh-CN, app info, version, geo table), seeded from catalog.json.
//
// catalog.json keeps each asset row short: a row is AssetDefaults, then Sections[its CategoryID],
// then Videos[its VideoID], then the row's own fields, each overriding the one before. A field
// "X_zhCN" gives X in the zh-CN rows. "{VideoID}", "{TrainerID}", "{RowID}" and "{Title}" in a
// text are replaced by the row's values, "{Title}" by the row's language's title.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace CylaRen.Server
{
    public sealed class Catalog
    {
        const string ZhSuffix = "_zhCN";

        readonly object _lock = new object();
        readonly JsonObject _data;

        Catalog(JsonObject data)
        {
            _data = data;
        }

        public static Catalog Load()
        {
            using (Stream s = typeof(Catalog).Assembly.GetManifestResourceStream("catalog.json"))
            {
                return new Catalog(JsonNode.Parse(s).AsObject());
            }
        }

        /// <summary>
        /// The catalogue version; the app syncs when it differs from the one it holds.
        /// </summary>
        public string Version
        {
            get { lock (_lock) { return (string)_data["Version"]; } }
            set { lock (_lock) { _data["Version"] = value; } }
        }

        /// <summary>
        /// Adds an asset row, given with the fields of catalog.json's "Assets" entries (a VideoID of
        /// "Videos" or the video's own fields). Change Version too so that the app syncs.
        /// </summary>
        public void AddAsset(JsonObject asset)
        {
            lock (_lock)
            {
                _data["Assets"].AsArray().Add(asset.DeepClone());
            }
        }

        /// <summary>
        /// Removes the asset rows of this VideoID and CategoryID (to undo AddAsset).
        /// </summary>
        public void RemoveAsset(string videoID, string categoryID)
        {
            lock (_lock)
            {
                var assets = _data["Assets"].AsArray();
                foreach (var row in assets.Where(a => (string)a["VideoID"] == videoID && (string)a["CategoryID"] == categoryID).ToList())
                {
                    assets.Remove(row);
                }
            }
        }

        /// <summary>
        /// Adds a trainer row, given with the fields of catalog.json's "Trainers" entries; RemoveTrainer
        /// undoes it. Change Version too so that the app syncs.
        /// </summary>
        public void AddTrainer(JsonObject trainer)
        {
            lock (_lock)
            {
                _data["Trainers"].AsArray().Add(trainer.DeepClone());
            }
        }

        public void RemoveTrainer(string id)
        {
            lock (_lock)
            {
                var trainers = _data["Trainers"].AsArray();
                foreach (var row in trainers.Where(t => (string)t["ID"] == id).ToList())
                {
                    trainers.Remove(row);
                }
            }
        }

        public JsonNode AppInfo
        {
            get { lock (_lock) { return _data["AppInfo"].DeepClone(); } }
        }

        public JsonArray Categories
        {
            get { return Rows("Categories"); }
        }

        public JsonArray FilterTags
        {
            get { return Rows("FilterTags"); }
        }

        public JsonArray Trainers
        {
            get { return Rows("Trainers"); }
        }

        /// <summary>
        /// The asset rows of "en-US" or "zh-CN"; null for another language.
        /// </summary>
        public JsonArray Assets(string language)
        {
            bool zh = language == "zh-CN";
            if (!zh && language != "en-US")
            {
                return null;
            }

            lock (_lock)
            {
                var videos = _data["Videos"].AsArray().ToDictionary(v => (string)v["VideoID"], v => v.AsObject());
                var sections = _data["Sections"].AsObject();
                var rows = new JsonArray();
                foreach (var asset in _data["Assets"].AsArray().Select(a => a.AsObject()))
                {
                    var row = new JsonObject();
                    Merge(row, _data["AssetDefaults"].AsObject());
                    Merge(row, sections[(string)asset["CategoryID"]]?.AsObject());
                    Merge(row, videos.GetValueOrDefault((string)asset["VideoID"] ?? string.Empty));
                    Merge(row, asset);
                    row["RowID"] = rows.Count + 1;
                    foreach (var key in row.Select(p => p.Key).Where(k => k.EndsWith(ZhSuffix)).ToList())
                    {
                        if (zh)
                        {
                            row[key.Substring(0, key.Length - ZhSuffix.Length)] = row[key].DeepClone();
                        }
                        row.Remove(key);
                    }
                    foreach (var key in row.Where(p => p.Value is JsonValue v && v.TryGetValue(out string _)).Select(p => p.Key).ToList())
                    {
                        row[key] = ((string)row[key]).Replace("{VideoID}", (string)row["VideoID"])
                            .Replace("{TrainerID}", (string)row["TrainerID"]).Replace("{RowID}", row["RowID"].ToString())
                            .Replace("{Title}", (string)row["Title"]);
                    }
                    rows.Add(row);
                }
                return rows;
            }
        }

        /// <summary>
        /// Country, region and city of an IP address from the "Geo" table; "NONE" when unknown.
        /// </summary>
        public GeoBody Geo(string ipAddress)
        {
            lock (_lock)
            {
                var known = _data["Geo"].AsArray().FirstOrDefault(g => (string)g["IPAddress"] == ipAddress?.Trim());
                return new GeoBody
                {
                    IPAddress = ipAddress ?? "NA",
                    Country = (string)known?["Country"] ?? "NONE",
                    Region = (string)known?["Region"] ?? "NONE",
                    City = (string)known?["City"] ?? "NONE"
                };
            }
        }

        JsonArray Rows(string name)
        {
            lock (_lock)
            {
                var rows = new JsonArray();
                foreach (var item in _data[name].AsArray())
                {
                    var row = item.DeepClone().AsObject();
                    row["RowID"] = rows.Count + 1;
                    rows.Add(row);
                }
                return rows;
            }
        }

        static void Merge(JsonObject target, JsonObject source)
        {
            if (source != null)
            {
                foreach (var pair in source)
                {
                    target[pair.Key] = pair.Value?.DeepClone();
                }
            }
        }
    }
}
