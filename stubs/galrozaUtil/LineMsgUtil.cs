// Stand-in for galrozaUtil.LineMsgUtil, the maker's own message library, which can't be had:
// the LINE-style notice of a fill, and its record line in the log.
using Binance.API.Csharp.Client.Models.WebSocket;

namespace galrozaUtil
{
    public static class LineMsgUtil
    {
        public static void LineMsgBuilder(OrderMessage order, DateTime dt, out string buySell, out string icon, out string time, out string strAlert, out decimal profit)
        {
            bool buy = order.Side == "BUY";
            buySell = buy ? "買進" : "賣出";
            icon = buy ? "🟢" : "🔴";
            time = dt.ToString("yyyy-MM-dd HH:mm:ss");
            strAlert = $"{order.Symbol} {buySell} {order.Status} {order.OrderLastFilledQuantity}@{order.LastFilledPrice}";
            profit = order.RealizedProfit;
        }
        public static void RecorderBuilder(OrderMessage order, log4net.ILog log, decimal profit)
        {
            log.Info($"記錄,{order.OrderId},{order.Symbol},{order.Side},{order.Status},{order.OrderLastFilledQuantity},{order.LastFilledPrice},{profit}");
        }
    }
}
