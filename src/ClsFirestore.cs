/*
 * Reads and writes the cloud database for one agent: its task and account documents, keyed by
 * Global.agentId, plus the telegram collection of notices and the Global.topicClient collection of
 * messages to the client form. GetTask and SetTaskExt share the TaskDoc reference. SetTaskExt
 * merges fields into the stored task rather than replacing it. CheckDictChanges keeps the last
 * dictionary it saw as JSON text, so a caller can tell a repeat from a change.
 */
using Google.Cloud.Firestore;
using Newtonsoft.Json;

namespace calbeTia
{
    public class ClsFirestore
    {
        /// <summary>
        /// Opened when the instance is built. ClsMsgForm also writes through it via
        /// Global.firestore.db.
        /// </summary>
        public readonly FirestoreDb db = FirestoreDb.Create(Global.projectId);
        /// <summary>
        /// Null until CheckDictChanges first runs, so its first call always returns false.
        /// </summary>
        string lastDict;
        DocumentReference TaskDoc { get { return db.Collection("task").Document(Global.agentId); } }
        public async Task<DocumentSnapshot> GetTask()
        {
            return await TaskDoc.GetSnapshotAsync();
        }
        public async Task<DocumentSnapshot> GetAccount()
        {
            return await db.Collection("account").Document(Global.agentId).GetSnapshotAsync();
        }
        // a notice for the Telegram relay
        public async Task TeleString(string kind, string text)
        {
            // AddAsync stores each notice under a new generated id, so notices add up and never
            // overwrite one another.
            await db.Collection("telegram").AddAsync(new Dictionary<string, object>
            {
                { "kind", kind },
                { "text", text },
                { "time", ClsUtil.TimeString(DateTime.Now) },
            });
        }
        public async Task SetTaskExt(Dictionary<string, object> dict)
        {
            // MergeAll replaces only the keys present in dict, keeps the other stored keys, and
            // creates the document if it is missing.
            await TaskDoc.SetAsync(dict, SetOptions.MergeAll);
        }
        // true when dict is the same as the last one given
        public bool CheckDictChanges(Dictionary<string, object> dict)
        {
            // The comparison is on serialized text, so the same entries added in another order can
            // serialize differently and count as a change.
            var json = JsonConvert.SerializeObject(dict);
            if (json == lastDict) return true;
            lastDict = json;
            return false;
        }
    }
    public class ClsMsgForm
    {
        // a message to the client form, through its queue
        public static void MsgForm(enum_Svr_OP op, string strategy, string action)
        {
            // Wait blocks until the message is stored. The op is written as its enum name.
            Global.firestore.db.Collection(Global.topicClient).AddAsync(new Dictionary<string, object>
            {
                { "op", $"{op}" },
                { "strategy", strategy },
                { "action", action },
            }).Wait();
        }
    }
}
