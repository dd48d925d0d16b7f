// Stand-in for Binance.API.Csharp.Client, which is not served here and whose servers can't be reached:
// the futures stream messages that the bot reads, and BinanceStreams, which reads them from standard input.
using Binance.API.Csharp.Client.Models.WebSocket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Binance.API.Csharp.Client.Models.WebSocket
{
    public class AggregateTradeMessage
    {
        [JsonProperty("s")] public string Symbol { get; set; }
        [JsonProperty("p")] public decimal Price { get; set; }
        [JsonProperty("T")] public long TradeTime { get; set; } // ms since 1970
    }
    public class OrderUpdatedMessage
    {
        [JsonProperty("o")] public OrderMessage Order { get; set; }
    }
    public class OrderMessage
    {
        [JsonProperty("s")] public string Symbol { get; set; }
        [JsonProperty("S")] public string Side { get; set; }
        [JsonProperty("X")] public string Status { get; set; }
        [JsonProperty("i")] public long OrderId { get; set; }
        [JsonProperty("l")] public decimal OrderLastFilledQuantity { get; set; }
        [JsonProperty("L")] public decimal LastFilledPrice { get; set; }
        [JsonProperty("rp")] public decimal RealizedProfit { get; set; }
    }
}

namespace Binance.API.Csharp.Client
{
    public static class BinanceStreams
    {
        // one event a line: "aggTrade" goes to onTrade, "ORDER_TRADE_UPDATE" to onOrder; returns when the input ends
        public static void Listen(Action<AggregateTradeMessage> onTrade, Action<OrderUpdatedMessage> onOrder)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var json = JObject.Parse(line);
                switch ((string)json["e"])
                {
                    case "aggTrade": onTrade(json.ToObject<AggregateTradeMessage>()); break;
                    case "ORDER_TRADE_UPDATE": onOrder(json.ToObject<OrderUpdatedMessage>()); break;
                }
            }
        }
    }
}
