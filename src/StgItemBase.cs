/*
 * Common state of one sub-strategy item: its running flag, number, position, order count, state,
 * entry price and times, plus a link to its owning strategy.
 */
using System.ComponentModel;
using Google.Cloud.Firestore;
using Newtonsoft.Json;

namespace calbeTia
{
    public class StgItemBase
    {
        /// <summary>
        /// JsonIgnore avoids a reference loop, because the strategy serializes its item list.
        /// </summary>
        [JsonIgnore]
        [ReadOnly(true)]
        public StgBase xStg { get; set; }
        public bool 啟動 { get; set; }
        public int 編號{ get; set; }
        public int 部位 { get; set; }
        public int 下單數 { get; set; }
        /// <summary>
        /// Stored as the member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum狀態 狀態 { get; set; }
        public decimal 進場價 { get; set; }
        public string 啟動時間 { get; set; }
        public string 停止時間 { get; set; }
    }
}
