// Stand-in for Google.Cloud.Firestore, whose client is not served here and whose server can't be reached:
// each document is a JSON file <collection>/<document id>.json under $FIRESTORE_DIR, else ./firestore.
using Newtonsoft.Json.Linq;

namespace Google.Cloud.Firestore
{
    public class FirestoreDb
    {
        /// <summary>
        /// In this stub the project id is ignored and nothing is contacted, unlike the real
        /// FirestoreDb.Create, which connects to that project's database with default credentials.
        /// </summary>
        public static FirestoreDb Create(string projectId) => new FirestoreDb();
        public CollectionReference Collection(string path) =>
            new CollectionReference(Path.Combine(Environment.GetEnvironmentVariable("FIRESTORE_DIR") ?? "firestore", path));
    }
    public class SetOptions
    {
        public static readonly SetOptions MergeAll = new SetOptions();
    }
    public class CollectionReference
    {
        readonly string dir;
        internal CollectionReference(string dir) { this.dir = dir; }
        public DocumentReference Document(string id) => new DocumentReference(Path.Combine(dir, id + ".json"));
        public async Task<DocumentReference> AddAsync(object data)
        {
            // This stub names the new document with a 32-hex-digit Guid, where Firestore itself
            // picks a random 20-character id.
            var doc = Document(Guid.NewGuid().ToString("N"));
            await doc.SetAsync(data);
            return doc;
        }
    }
    public class DocumentReference
    {
        static readonly object gate = new object();
        readonly string file;
        internal DocumentReference(string file) { this.file = file; }
        public Task<DocumentSnapshot> GetSnapshotAsync()
        {
            lock (gate) return Task.FromResult(new DocumentSnapshot(File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null));
        }
        public Task SetAsync(object data, SetOptions options = null)
        {
            lock (gate)
            {
                var json = JObject.FromObject(data);
                if (options == SetOptions.MergeAll && File.Exists(file))
                {
                    var old = JObject.Parse(File.ReadAllText(file));
                    old.Merge(json, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    json = old;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, json.ToString());
            }
            return Task.CompletedTask;
        }
    }
    public class DocumentSnapshot
    {
        readonly JObject json;
        internal DocumentSnapshot(JObject json) { this.json = json; }
        // integers come as long, fractions as double, maps as dictionaries and arrays as lists, as Firestore gives them
        public Dictionary<string, object> ToDictionary() => json == null ? null : (Dictionary<string, object>)Value(json);
        static object Value(JToken token) => token switch
        {
            JObject o => o.Properties().ToDictionary(p => p.Name, p => Value(p.Value)),
            JArray a => a.Select(Value).ToList(),
            _ => ((JValue)token).Value,
        };
    }
}
