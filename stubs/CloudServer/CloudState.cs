// Stand-in of the remote API (not the product's server): its state, tables of JSON rows.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    /// <summary>
    /// All data of the server as named tables (JSON arrays of rows), kept in memory and written to
    /// DATAFOLDER/state.json after every change. A fresh data folder is seeded from the seed folder:
    /// each SEED/NAME.json (an array) becomes table NAME.
    /// </summary>
    public class CloudState
    {
        private readonly string file;
        private readonly JObject root;

        public CloudState(string dataDir, string seedDir)
        {
            Directory.CreateDirectory(dataDir);
            file = Path.Combine(dataDir, "state.json");
            if (File.Exists(file))
            {
                root = JObject.Parse(File.ReadAllText(file));
                return;
            }
            root = new JObject();
            if (Directory.Exists(seedDir))
                foreach (string seed in Directory.GetFiles(seedDir, "*.json"))
                    root[Path.GetFileNameWithoutExtension(seed)] = JArray.Parse(File.ReadAllText(seed));
            Save();
        }

        public JArray Table(string name)
        {
            if (!(root[name] is JArray table))
                root[name] = table = new JArray();
            return table;
        }

        public JObject Find(string table, string key, object value)
        {
            JToken v = JToken.FromObject(value);
            return Table(table).OfType<JObject>().FirstOrDefault(r => JToken.DeepEquals(r[key], v));
        }

        /// <summary>Rows of a table that belong to one account ("userid").</summary>
        public JObject[] Of(string table, int userId)
        {
            return Table(table).OfType<JObject>().Where(r => (int?)r["userid"] == userId).ToArray();
        }

        /// <summary>Next free number of column key in table: its highest value + 1.</summary>
        public int NextId(string table, string key)
        {
            return Table(table).OfType<JObject>().Select(r => (int?)r[key] ?? 0).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>A fresh "lastupdate": unix seconds, strictly above the previous stamp.</summary>
        public long Stamp(long previous = 0)
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            return Math.Max(now, previous + 1);
        }

        public void Save()
        {
            File.WriteAllText(file, root.ToString(Formatting.Indented));
        }
    }
}
