/*
 * Process-wide shared state: one static instance of each service object, created when the class is
 * first used, plus the order and order-update collections and the logging and message helpers.
 * Trade size and precision are read through to the account object on every access, so they follow
 * any change there.
 */
using System.Collections.Concurrent;
using Google.Cloud.Firestore;
using Nito.AsyncEx;
using Binance.API.Csharp.Client.Models.WebSocket;

namespace calbeTia
{
    public class Global
    {
        // constants **********************************
        public const bool KEEP_CHANNEL = false;

        public static readonly ClsAccount account = new ClsAccount();
        public static readonly ClsAgent agent = new ClsAgent();
        public static readonly ClsAuth auth = new ClsAuth();
        public static readonly ClsChannel channel = new ClsChannel();
        public static readonly ClsFirestore firestore = new ClsFirestore();
        public static readonly ClsMonitor monitor = new ClsMonitor();
        public static readonly ClsSetting setting = new ClsSetting();

        // const
        public const string agentId = "YOUR_AGENT_ID";
        public const string projectId = "your-firebase-project-id"; // Firebase專案ID
        public const string topicServer = "serverQ";
        public const string topicClient = "clientQ";
        public static string subscriptionId = "";

        // variables **********************************
        public static StgBase workStrategy;
        /// <summary>
        /// A ConcurrentDictionary, so several threads can add and read orders without taking their
        /// own locks.
        /// </summary>
        public static ConcurrentDictionary<string, ClsOrder> dictOrder = new ConcurrentDictionary<string, ClsOrder>();
        /// <summary>
        /// AsyncCollection lets a consumer await the next order update until a producer adds one.
        /// </summary>
        public static AsyncCollection<OrderUpdatedMessage> queueOrderUpdate = new AsyncCollection<OrderUpdatedMessage> ();
        
        public static bool systemReady = false;
        /// <summary>
        /// The logger is named after the Global type.
        /// </summary>
        public static log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType); // 取得 logger 代理

        public static decimal unitSize { get { return account.unitSize; } }
        public static decimal tradePrecision { get { return account.precision; } }
        public static string tradeCoin { get { return ""; } }
        public static string baseCoin { get { return ""; } }
        /// <summary>
        /// Does nothing while WorkMain.Instance is null, which is the case before Main sets it and
        /// after MainProc returns. The message task runs without the caller waiting.
        /// </summary>
        public static void AddInfo(string msg)
        {
            var message = WorkMain.Instance?.MessageReceived("Recv: \r\n" + msg + "\r\n");
            if (message != null) Task.Run(async () => await message);
        }
        /// <summary>
        /// Writes the text to the log and posts the same text under the 錯誤 category, without
        /// waiting for the post to finish.
        /// </summary>
        public static void Error(string fmt, params object[] args)
        {
            // log
            Global.Log.Error(string.Format(fmt, args));
            // telegram
            var content = ClsFormat.FormatStringArgs(fmt, args);
            Task.Run(async () => await Global.firestore.TeleString("錯誤", content));
        }
    }
}
