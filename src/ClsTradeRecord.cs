/*
 * Holds one trade entry of a strategy's 交易記錄群 list. StopStgItem fills one in when a grid item is
 * closed, and StoreItemsAndTrades copies seven of its fields into the stored record list.
 */
using Newtonsoft.Json;

namespace calbeTia
{
    public class ClsTradeRecord
    {
        public int 編號 { get; set; }
        public string 模式 { get; set; }
        public int 子策略 { get; set; }
        public string 時間 { get; set; }
        public string OrderId { get; set; }
        public string 動作 { get; set; } // 買進,賣出
        public int 口數 { get; set; }
        public string 幣別 { get; set; }
        public string 基礎貨幣 { get; set; } // 幣別的前2個字
        public decimal 數量 { get; set; } // 張數
        public decimal 價格 { get; set; } // 委託價
        public decimal 成交價 { get; set; }
        /// <summary>
        /// JsonIgnore keeps this value out of the JSON snapshot that GetDictFromObject builds.
        /// </summary>
        [JsonIgnore]
        public decimal 部分成交量 { get; set; } // Partially traded quantity (e.g. 0.00001).
        public string 成交方式 { get; set; } // new,canceled,trade,filled
        public string 狀態 { get; set; } // 狀態欄(委託或成交)
    }
}
