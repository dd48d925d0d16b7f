/*
 * Grid strategy. From a reference price it builds buy levels below and sell levels above, spaced
 * by a grid size taken from the settings and rounded to tickSize through ClsOrder.Create. Start
 * runs the first build synchronously. ExecQuote builds only while 初始 is set, and MovePriceUp and
 * MovePriceDown rebuild around the current quote. StopStgItem turns closed items into trade
 * records, order updates are logged through HandleOrderTradeUpdateNew, and stopping sends a stop
 * message and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Binance.API.Csharp.Client.Models.WebSocket;
using Newtonsoft.Json;
using Google.Cloud.Firestore;

namespace calbeTia
{
    public partial class StgGridTick : StgBase
    {
        public int 掛單距離 { get; set; }
        public int 最大持倉 { get; set; }
        public decimal 最大損失 { get; set; }
        public int 交易時間 { get; set; }
        public bool 交易記錄 { get; set; }
        public decimal BNBPrice { get; set; }
        [JsonIgnore]
        public decimal tickSize { get; set; }
        bool 初始;
        bool 翻滾掛單;
        decimal cMaxDD;
        
        public StgGridTick() : base()
        {
        }

        public StgItemGridTick CreateStgItem(DateTime dt, decimal price)
        {
            // The new item links back to this strategy through xStg, is running, has zero counts,
            // and keeps the quote time and price it was created at.
            return new StgItemGridTick
            {
                xStg = this,
                啟動 = true,
                編號 = 0,
                部位 = 0,
                下單數 = 0,
                進場價 = 0,
                qTime = dt,
                qPrice = price,
                啟動時間 = "",
                停止時間 = "",
            };
        }
        public void StopStgItem(StgItemGridTick sti)
        {
            // 作多 gives direction +1 and every other state -1. A positive amount is closed by
            // selling, so a long item with 下單數 3 at 價格 50 records 賣出 3 with 幣別 "50平多倉".
            int m = sti.狀態 == enum狀態.作多 ? 1 : -1;
            int amt = sti.下單數 * m;
            var pm = amt > 0 ? "多" : "空";
            this.listTrade.Add(new ClsTradeRecord
            {
                編號 = this.listTrade.Count + 1,
                模式 = this.模式,
                時間 = ClsUtil.TimeString(DateTime.Now),
                動作 = amt < 0 ? "買進" : "賣出",
                口數 = Math.Abs(amt),
                幣別 = sti.價格.ToString() + "平" + pm + "倉",
                數量 = Math.Abs(amt),
                價格 = sti.價格,
                成交價 = sti.價格,
            });
        }
        public override void Start()
        {
            初始 = true;
            翻滾掛單 = true;
            cMaxDD = 0; // reset Max DD

            decimal refPrice = 0;
            // The reference is the live quote when RbQuote is checked, and the last close in
            // StgItemData otherwise. The same value is saved as 初始基準點.
            if (Global.setting.RbQuote.Checked)
            {
                this.arx策略.初始基準點 = Global.agent.QuotePrice;
                refPrice = Global.agent.QuotePrice;
            }
            else
            {
                this.arx策略.初始基準點 = StgItemData.Close;
                refPrice = StgItemData.Close;
            }
            base.Start();
            // Blocks until the grid is built, so Start returns only after the build.
            PutGridOrders(refPrice).GetAwaiter().GetResult();
        }
        public override async Task ExecQuote(QuoteEntry qe)
        {
            try
            {
                // PutGridOrders clears 初始 on entry, so after Start's own call this branch does not
                // run again until Start sets the flag.
                if (初始)
                {
                    await PutGridOrders(qe.price);
                    return;
                }
            }
            catch (System.Exception)
            {
            }
        }

        public async Task PutGridOrders(decimal refPrice)
        {
            try
            {
                初始 = false;
                ClsUtil.TeleString("初始對價");

                // generate valid orders
                List<ClsOrder> li = new List<ClsOrder>();
                decimal price = 0;
                // A reference of 0 means the current quote, which MovePriceUp and MovePriceDown
                // rely on.
                if (refPrice == 0) price = Global.agent.QuotePrice;
                else price = refPrice;

                decimal gridSize = 0;
                // If neither option is checked, or PctOrPt cannot read the text, gridSize stays 0
                // and the check below returns without building anything.
                if (Global.setting.RbFixPoint.Checked)
                    gridSize = ClsUtil.PctOrPt(price, $"{Global.setting.EdFixPoint.Text}");
                else if (Global.setting.RbDynamicPercent.Checked)
                    gridSize = ClsUtil.PctOrPtR(price, $"{Global.setting.EdDynamicPercent.Text}");
                if (gridSize <= 0) return;

                gridSize = gridSize / 2; // 2021/5/3 測式單邊
                // 下方掛單
                decimal marginBottom = 掛單距離 * gridSize;
                decimal lineBottom = price - marginBottom;
                Console.WriteLine("買單2");
                // Prints the level one step beyond the number of running items below the price.
                Console.WriteLine(string.Format(
                    "{0:F" + Global.tradePrecision + "}", price - (listStgItem.Where(x => x.啟動).Count() + 1) * gridSize));
                // The loop runs while gridPrice is above lineBottom - gridSize, so lineBottom
                // itself gets a level. Price 100, half-size 1 and 掛單距離 3 give lineBottom 97 and
                // buys at 99, 98 and 97.
                for (decimal gridPrice = price - gridSize; gridPrice > lineBottom - gridSize; gridPrice -= gridSize)
                {
                    // unitSize is a decimal, so a fractional size rounds the copy count up: 1.5
                    // gives 2 orders per level, and 0 gives none.
                    for (int cc = 0; cc < unitSize; cc++)
                    {
                        var item = ClsOrder.Create(gridPrice, "Buy", this.tickSize, Global.tradePrecision);
                        li.Add(item);
                        Console.Write($"{Global.agent.QuoteTime.ToString("yyyy-MM-dd HH:mm:ss.fff")} price={Global.agent.QuotePrice} 掛買單 price=" + item.price);
                        Console.Write(Environment.NewLine);
                    }
                }
                // 上方掛單
                gridSize = gridSize * 2;// 2021/5/3 測式單邊
                decimal marginTop = 掛單距離 * gridSize;
                decimal lineTop = price + marginTop;
                Console.WriteLine("賣單2");
                Console.WriteLine(string.Format(
                    "{0:F" + Global.tradePrecision + "}", price + (listStgItem.Where(x => x.啟動).Count() + 1) * gridSize));
                // The same rule upward with the full size: price 100, size 2 and 掛單距離 3 give
                // lineTop 106 and sells at 102, 104 and 106.
                for (decimal gridPrice = price + gridSize; gridPrice < lineTop + gridSize; gridPrice += gridSize)
                {
                    for (int cc = 0; cc < unitSize; cc++)
                    {
                        var item = ClsOrder.Create(gridPrice, "Sell", this.tickSize, Global.tradePrecision);
                        li.Add(item);
                        Console.Write($"{Global.agent.QuoteTime.ToString("yyyy-MM-dd HH:mm:ss.fff")} price={Global.agent.QuotePrice} 掛賣單 price=" + item.price);
                        Console.Write(Environment.NewLine);
                    }
                }

                if (li.Count > 0)
                {
                    Console.WriteLine("li.count=" + li.Count);
                }
            }
            catch (Exception e)
            {
                // Errors, such as the FormatException from unreadable percent text, are only
                // printed.
                Console.WriteLine(e.Message);
            }
        }
        public async Task MovePriceUp()
        {
            Console.WriteLine("上方(空倉)對價位移");
            ClsUtil.TeleString("上方(空倉)對價");
            await PutGridOrders(0);
        }
        public async Task MovePriceDown()
        {
            Console.WriteLine("下方(多倉)對價位移");
            ClsUtil.TeleString("下方(多倉)對價");
            await PutGridOrders(0);
        }
        public override async Task DoStopStrategy()
        {
            // Sends the grid stop message before PgmExit ends the process.
            ClsMsgForm.MsgForm(enum_Svr_OP.SetStrategy, $"{enum_StrategyType.Grid}", $"{enum_bot_action.Stop}");
            PgmExit("立馬收工");
            await Task.Delay(1);
        }
        public override async Task DoOrderUpdate(OrderUpdatedMessage msg)
        {
            await Task.Delay(1);

            await HandleOrderTradeUpdateNew(msg.Order);
        }
        async Task HandleOrderTradeUpdateNew(OrderMessage msgOrder)
        {
            // Exceptions are swallowed, so a bad update does not reach the caller of
            // DoOrderUpdate.
            try
            {
                string icon, time, strAlert, buySell;
                decimal profit;

                // Builds the direction, icon, time, alert text and profit from the order message;
                // the profit is then passed to RecorderBuilder.
                galrozaUtil.LineMsgUtil.LineMsgBuilder(msgOrder, DateTime.Now, out buySell, out icon, out time, out strAlert, out profit);

                galrozaUtil.LineMsgUtil.RecorderBuilder(msgOrder, Global.Log, profit);

                Global.Log.Info(icon + " " + time + ":" + strAlert + ":" + ":" + msgOrder.LastFilledPrice + ":" + msgOrder.OrderLastFilledQuantity);
            }
            catch
            {
            }
            return;
        }
    }
}
