/*
 * Grid item with runtime-only quote and price fields, plus stored 價格, profit, fee and trade count.
 * 計算損益 values the open position at the last quote price.
 */
using calbeTia;
using Binance.API.Csharp.Client.Models.WebSocket;
using Google.Cloud.Firestore;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace calbeTia
{
    public class StgItemGridTick : StgItemBase
    {
        // extended properties
        [JsonIgnore]
        public decimal cost;
        [JsonIgnore]
        public decimal amount;
        [JsonIgnore]
        public decimal position;
        [JsonIgnore]
        public DateTime qTime;
        [JsonIgnore]
        public decimal qPrice;
        [JsonIgnore]
        public decimal upperPrice;
        [JsonIgnore]
        public decimal lowerPrice;
        [JsonIgnore]
        public DateTime stopTime;

        [Browsable(false)]
        [JsonIgnore]
        public StgGridTick stg { get { return (StgGridTick)xStg; } }

        public decimal 價格 { get; set; }

        public decimal 損益 { get; set; }
        /// <summary>
        /// 空手 gives 0. 作多 uses +1 and any other state -1, so 價格 100, qPrice 103 and 下單數 2 give 6
        /// when long and -6 otherwise.
        /// </summary>
        public decimal 計算損益()
        {
            if (this.狀態 == enum狀態.空手) return 0;
            int m = this.狀態 == enum狀態.作多 ? 1 : -1;
            return (qPrice - 價格) * this.下單數 * m;
        }
        public decimal 手續費 { get; set; }
        public int 交易次數 { get; set; }
        public decimal middlePrice { get; set; } = -1;
    }
}
