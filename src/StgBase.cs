/*
 * Base for trading strategies. It holds the strategy's settings, its sub-strategy items and its
 * trade records. It loads the settings from a stored document by reflection and writes the times,
 * items and records back through Global.firestore. Subclasses override Start, ExecQuote,
 * DoStopStrategy and DoOrderUpdate; the base versions only set the mode flag and start times, or
 * wait one millisecond. A failure while storing ends the whole process through PgmExit.
 */
using Binance.API.Csharp.Client.Models.WebSocket;
using Google.Cloud.Firestore;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;

namespace calbeTia
{
    public partial class StgBase
    {
        [Browsable(false)]
        public List<StgItemBase> listStgItem { get { return 子策略群; } }
        [Browsable(false)]
        public List<ClsTradeRecord> listTrade { get { return 交易記錄群; } }

        public string 版本 { get; set; }
        public string 模式 { get; set; }
        /// <summary>
        /// The type name without "Stg": StgGridTick gives "GridTick".
        /// </summary>
        public string 策略 { get { return this.GetType().Name.Replace("Stg", ""); } }
        public int 部位 { get { return 子策略群.Count; } }
        public string 用戶 { get; set; }
        public string Server { get; set; }
        public string 交易貨幣 { get; set; }
        /// <summary>
        /// The sum of 下單數 over all items, recomputed on every read.
        /// </summary>
        public int 總口數 { get { return CalcQty(); } }
        public int 固定口數 { get; set; }
        public decimal 口數大小倍率 { get; set; }
        [JsonIgnore]
        public decimal unitSize { get { return Global.unitSize; } }
        public string 啟動時間 { get; set; }
        public string 任務啟動時間 { get; set; }
        // fields, not properties: LoadDocument reports their stored lists as not found and goes on
        public List<StgItemBase> 子策略群 = new List<StgItemBase>();
        public List<ClsTradeRecord> 交易記錄群 = new List<ClsTradeRecord>();
        public ClsArx策略 arx策略 = new ClsArx策略();
        [JsonIgnore]
        public bool 實單;
        [JsonIgnore]
        public List<Dictionary<string, object>> list記錄;
        [JsonIgnore]
        public ConcurrentQueue<QuoteEntry> QuoteQueue = new ConcurrentQueue<QuoteEntry>();
        [JsonIgnore]
        public ClsItemData StgItemData = new ClsItemData();
        public int CalcQty()
        {
            return 子策略群.Sum(x => x.下單數);
        }
        public Dictionary<string, object> GetDictFromObject(object obj)
        {
            // Round-trips the object through JSON. JsonIgnore members are dropped, public fields
            // such as 子策略群 are kept, and nested objects come back as Newtonsoft JSON tokens.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(obj));
        }
        public void PgmExit(string msg)
        {
            Program.ProgramExit(0, msg);
        }
        public void 程式停止(string msg)
        {
            PgmExit(msg);
        }
        public virtual void Start()
        {
            // Real-order mode holds only when 模式 is exactly "實單".
            實單 = 模式 == "實單";
            啟動時間 = ClsUtil.TimeString(DateTime.Now);
            foreach (var item in 子策略群)
            {
                item.啟動時間 = ClsUtil.FormatString("[{0}] ", ClsUtil.TimeString(DateTime.Now));
            }
        }
        public virtual async Task ExecQuote(QuoteEntry qe)
        {
            await Task.Delay(1);
            return;
        }
        public virtual async Task DoStopStrategy()
        {
            await Task.Delay(1);
            return;
        }
        public void LoadDocument(DocumentSnapshot doc)
        {
            Dictionary<string, object> udictStg = doc.ToDictionary();
            foreach (string k in udictStg.Keys)
            {
                if (k == "策略" || k == "狀態" || k == "交易貨幣") continue; // 不用load進來
                // Matches public properties only, by exact case-sensitive name, so fields are
                // never found here.
                PropertyInfo pi = this.GetType().GetProperties().Where(x => x.Name == k).FirstOrDefault();
                //++ 20230417 增加交易 order Update下來可能設不到這個值, 會有Exception毀了
                if (pi == null)
                {
                    Global.Error("not found prop: " + k);
                    continue;
                }
                ClsUtil.SetPropertyValue(this, pi, udictStg[k]);
            }
        }
        public async Task StoreTime()
        {
            // The time is set on the object before the write, so it stays set even if the write
            // fails.
            任務啟動時間 = ClsUtil.FormatString("{0}", ClsUtil.TimeString(DateTime.Now));
            try
            {
                var dict = new Dictionary<string, object>()
                    {
                        { "任務啟動時間", 任務啟動時間 },
                    };
                await Global.firestore.SetTaskExt(dict);
            }
            catch (Exception ex)
            {
                var exStr = ClsFormat.FormatStringArgs("Exception: {0}\r\n{1}",
                ex.Message, ex.StackTrace);
                // A failed write ends the process, with the exception text as the stop message.
                PgmExit(exStr);
            }
        }
        public async Task StoreItemsAndTrades()
        {
            try
            {
                var dictStg = this.GetDictFromObject(this);
                // In simulated mode nothing is written when CheckDictChanges returns true for this
                // snapshot; real mode always writes.
                if (this.實單 == false)
                {
                    if (Global.firestore.CheckDictChanges(dictStg)) return;
                }
                // Rebuilt on every call from the full trade list, so each write carries every
                // record, not only the new ones.
                list記錄 = new List<Dictionary<string, object>>();
                foreach (var item in 交易記錄群)
                {
                    var dict = new Dictionary<string, object>()
                        {   // 7個欄位
                            { "模式", item.模式 },
                            { "編號", item.編號 },
                            { "OrderID", item.OrderId },
                            { "時間", item.時間 },
                            { "幣別", item.幣別 },
                            { "買賣", item.動作 },
                            { "口數", item.口數 },
                        };
                    list記錄.Add(dict);
                }
                // Writes 初始基準點, the item list and the record list to the task document in one
                // call.
                await this.arx策略.UpdateFirestoreStg(子策略群, list記錄);
            }
            catch (System.Exception ex)
            {
                var exStr = ClsFormat.FormatStringArgs("Exception: {0}\r\n{1}",
                ex.Message, ex.StackTrace);
                this.程式停止(exStr);
            }
        }
        public void DoQuote(QuoteEntry qe)
        {
            // ConcurrentQueue lets producers on other threads add quotes without locking.
            QuoteQueue.Enqueue(qe);
        }
        public static void AddStgInfo(StgItemBase sti, string msg)
        {
            if (sti.啟動 == false) return;
            // Items that are not running return above. A running item gets the tag 交易: when 狀態 is
            // 策略, and 監看: otherwise.
            var tag = sti.狀態 == enum狀態.策略 ? "交易:" : sti.啟動 == false ? "停止:" : "監看:";
            // 顯示在畫面上
            var message = WorkMain.Instance?.MessageReceived(ClsFormat.FormatStringTime("[{0}] {1} {2} [{3}]",
                ClsUtil.TimeString(DateTime.Now), tag, msg, sti.編號));
            // The message runs without the caller waiting, and this does nothing once
            // WorkMain.Instance is null.
            if (message != null) Task.Run(async () => await message);
        }
        public virtual void InitOrderCbQueue()
        {

        }
        public virtual async Task DoOrderUpdate(OrderUpdatedMessage msg)
        {
            await Task.Delay(1);
            return;
        }
    }
    // the strategy's record in the task document
    public class ClsArx策略
    {
        public decimal 初始基準點 { get; set; }
        public async Task UpdateFirestoreStg(List<StgItemBase> 子策略群, List<Dictionary<string, object>> 記錄)
        {
            await Global.firestore.SetTaskExt(new Dictionary<string, object>
            {
                { "初始基準點", 初始基準點 },
                { "子策略群", 子策略群 },
                { "記錄", 記錄 },
            });
        }
    }
}
