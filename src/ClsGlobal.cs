/*
 * Holds the account values and the settings-form choices loaded at start-up, and the agent that
 * carries exchange streams into the program. Connect sets the latest quote from each trade and
 * hands it to Global.workStrategy.DoQuote, then queues each order update on
 * Global.queueOrderUpdate. It marks that queue complete once the streams end, whether they end
 * normally or with an error. ClsSetting copies the shape of form controls, so a JSON settings file
 * can fill it. ClsFormat formats through string.Format.
 */
using Binance.API.Csharp.Client;

namespace calbeTia
{
    public class ClsAccount
    {
        public decimal unitSize { get; set; } // orders a grid level
        public decimal precision { get; set; } // decimal places of the prices printed
    }
    // the settings form's choices, read from setting.json
    public class ClsSetting
    {
        /// <summary>
        /// Only Checked is kept, so JSON such as {"RbQuote":{"Checked":true}} fills it and other
        /// control fields are ignored.
        /// </summary>
        public class RadioButton
        {
            public bool Checked { get; set; }
        }
        public class TextBox
        {
            public string Text { get; set; }
        }
        /// <summary>
        /// These start non-null so JsonConvert.PopulateObject and the tests can set Checked or Text
        /// directly.
        /// </summary>
        public RadioButton RbQuote { get; set; } = new RadioButton();
        public RadioButton RbFixPoint { get; set; } = new RadioButton();
        public RadioButton RbDynamicPercent { get; set; } = new RadioButton();
        public TextBox EdFixPoint { get; set; } = new TextBox();
        public TextBox EdDynamicPercent { get; set; } = new TextBox();
    }
    public class ClsAgent
    {
        /// <summary>
        /// Connect sets this from every trade, on the thread that runs Connect.
        /// </summary>
        public decimal QuotePrice { get; set; }
        public DateTime QuoteTime { get; set; }
        // the exchange's streams until they end: trades to the strategy's quotes, order updates to Global.queueOrderUpdate
        public void Connect()
        {
            try
            {
                BinanceStreams.Listen(trade =>
                {
                    // TradeTime is in Unix milliseconds. It is shown here in local time.
                    QuoteTime = DateTimeOffset.FromUnixTimeMilliseconds(trade.TradeTime).LocalDateTime;
                    QuotePrice = trade.Price;
                    // Global.workStrategy must be set before Connect starts, as WorkMain.MainProc
                    // does.
                    Global.workStrategy.DoQuote(new QuoteEntry { timestamp = QuoteTime, symbol = trade.Symbol, price = trade.Price });
                }, Global.queueOrderUpdate.Add);
            }
            finally
            {
                // This runs in finally, so readers of the queue learn that no more updates will
                // come even when Listen throws.
                Global.queueOrderUpdate.CompleteAdding();
            }
        }
    }
    public class ClsAuth
    {
    }
    public class ClsChannel
    {
    }
    public class ClsMonitor
    {
    }
    public class ClsFormat
    {
        public static string FormatStringArgs(string fmt, params object[] args)
        {
            // string.Format throws FormatException when fmt refers to an argument index that args
            // lacks.
            return string.Format(fmt, args);
        }
        public static string FormatStringTime(string fmt, params object[] args)
        {
            // It formats exactly as FormatStringArgs does, with nothing time-specific applied.
            return FormatStringArgs(fmt, args);
        }
    }
}
