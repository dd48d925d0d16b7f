/*
 * Runs the bot from start to stop. It loads setting.json into Global.setting, loads the account
 * and task documents, builds a StgGridTick as Global.workStrategy, and reads the exchange streams
 * on a background task. The main loop feeds each queued quote to the strategy. The first quote
 * starts the strategy and starts the order-update reader alongside the loop. Once the streams have
 * ended and the quote queue is empty, it drains the remaining order updates, rethrows any stream
 * error, and stops the strategy.
 */
using log4net;
using log4net.Config;
using Newtonsoft.Json;

namespace calbeTia
{
    public class WorkMain
    {
        /// <summary>
        /// The caller sets this. This class never assigns it.
        /// </summary>
        public static WorkMain Instance;
        public WorkMain InitClass()
        {
            // BasicConfigurator attaches a console appender, so log4net lines go to standard
            // output.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Global).Assembly));
            return this;
        }
        public async Task MessageReceived(string msg)
        {
            Console.WriteLine(msg);
            await Task.CompletedTask;
        }
        public async Task MainProc(string[] args)
        {
            // PopulateObject fills the existing Global.setting and keeps defaults for keys the
            // file lacks. A missing file throws.
            JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "setting.json")), Global.setting);
            ClsUtil.LoadDocumentObject(Global.account, (await Global.firestore.GetAccount()).ToDictionary());
            var stg = new StgGridTick();
            stg.LoadDocument(await Global.firestore.GetTask());
            Global.workStrategy = stg;

            var streams = Task.Run(Global.agent.Connect);
            Task orders = null;
            // The loop continues until the streams have ended and the queue is empty, so quotes
            // queued just before the input ended are still handled.
            while (!streams.IsCompleted || !stg.QuoteQueue.IsEmpty)
            {
                if (!stg.QuoteQueue.TryDequeue(out var qe))
                {
                    // While no quote is waiting, it polls every 10 ms.
                    await Task.Delay(10);
                    continue;
                }
                // Close is set before ExecQuote sees the quote.
                stg.StgItemData.Close = qe.price;
                await stg.ExecQuote(qe);
                // Once orders is set, later quotes skip the start-up steps, so Start runs exactly
                // once.
                if (orders != null) continue;
                // the first quote
                stg.Start();
                await stg.StoreTime();
                Global.systemReady = true;
                // Not awaited here, so order updates are handled alongside the quote loop.
                orders = TakeOrders();
            }
            // If no quote ever arrived, orders is still null and TakeOrders runs now to drain the
            // queued updates.
            await (orders ?? TakeOrders());
            await streams; // a stream that failed stops here with its error, not as a normal end
            await stg.DoStopStrategy();
        }
        async Task TakeOrders()
        {
            // Each update is handled and then stored, one at a time, until the queue stops
            // reporting more output. Connect's CompleteAdding ends this loop.
            while (await Global.queueOrderUpdate.OutputAvailableAsync())
            {
                await Global.workStrategy.DoOrderUpdate(await Global.queueOrderUpdate.TakeAsync());
                await Global.workStrategy.StoreItemsAndTrades();
            }
        }
    }
}
