/*
 * xUnit tests of the grid bot. Most share one temporary folder as the file-backed Firestore store,
 * pointed to by FIRESTORE_DIR, which the static constructor sets once along with an account unit
 * size of 2 and a precision of 1. Capture swaps Console.Out to collect what a run prints. Notice
 * polls the telegram folder, because notices are stored in the background. RunAndStop starts the
 * built program as a child process fed from stubs/feed.jsonl. The other tests drive StgGridTick,
 * ClsUtil and Global directly and set the Global settings they depend on.
 */
using System.Diagnostics;
using Binance.API.Csharp.Client.Models.WebSocket;
using calbeTia;
using Newtonsoft.Json;
using Xunit;

public class StrategyTests
{
    /// <summary>
    /// Created once, when the class is first used, and shared by every test here.
    /// </summary>
    static readonly string Dir = Directory.CreateTempSubdirectory("calbeTia").FullName;

    static StrategyTests()
    {
        // The stub reads this variable on each Collection call, so every later database access
        // lands under Dir.
        Environment.SetEnvironmentVariable("FIRESTORE_DIR", Dir);
        // LoadTask writes straight into this folder, and File.WriteAllText does not create
        // folders.
        Directory.CreateDirectory(Path.Combine(Dir, "task"));
        WorkMain.Instance = new WorkMain().InitClass();
        // With unitSize 2, LayGrid expects two levels of two orders on each side, which gives four
        // lines per side.
        Global.account.unitSize = 2;
        Global.account.precision = 1;
    }

    static string Capture(Func<Task> run)
    {
        // The original writer is restored in finally, so a failing run does not leave the console
        // redirected. GetResult rethrows the task's exception unwrapped.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { run().GetAwaiter().GetResult(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    // notices are written in the background: wait for them a while
    static bool Notice(string kind, string text)
    {
        var folder = Path.Combine(Dir, "telegram");
        // Up to 100 checks, 20 ms apart, for about two seconds of waiting. The loop's step sleeps
        // after each miss.
        for (int i = 0; i < 100; i++, Thread.Sleep(20))
            if (Directory.Exists(folder) && Directory.GetFiles(folder).Select(File.ReadAllText)
                .Any(s => s.Contains($"\"kind\": \"{kind}\"") && s.Contains($"\"text\": \"{text}\"")))
                return true;
        return false;
    }

    /// <summary>
    /// "ab ab".Split("ab") gives three parts, so the count of "ab" is 2.
    /// </summary>
    static int Count(string text, string word) => text.Split(word).Length - 1;

    [Fact]
    public void RunAndStop()
    {
        // This walks up from the test binaries to the first folder that holds stubs.
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
        // The child gets its own fresh folder, holding only copies of the stubs' task and account
        // documents, apart from Dir.
        var dir = Directory.CreateTempSubdirectory("calbeTia").FullName;
        foreach (var doc in new[] { "task", "account" })
        {
            Directory.CreateDirectory(Path.Combine(dir, doc));
            File.Copy(Path.Combine(root, "stubs", "firestore", doc, Global.agentId + ".json"), Path.Combine(dir, doc, Global.agentId + ".json"));
        }
        // setting.json is read from the folder holding calbeTia.dll, not from this working folder.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "calbeTia.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = dir,
        };
        start.Environment["FIRESTORE_DIR"] = dir;
        var feed = File.ReadAllText(Path.Combine(root, "stubs", "feed.jsonl"));
        (int, string) Run(string input)
        {
            using var bot = Process.Start(start);
            bot.StandardInput.Write(input);
            // Closing standard input makes Console.ReadLine return null, which ends Listen and
            // lets the bot shut down.
            bot.StandardInput.Close();
            var output = bot.StandardOutput.ReadToEnd() + bot.StandardError.ReadToEnd();
            bot.WaitForExit();
            return (bot.ExitCode, output);
        }
        var (code, output) = Run(feed);

        // Exit code 0 means MainProc finished without an exception.
        Assert.Equal(0, code);
        Assert.Contains("掛買單 price=91850.0", output);
        Assert.Contains("掛賣單 price=92300.0", output);
        // The 記錄 line reaches standard output through log4net's console appender.
        Assert.Contains("記錄,1001,BTCUSDT,BUY,FILLED,0.001,91950.0,0", output);
        Assert.Contains("買進 FILLED 0.001@91950.0", output);
        Assert.Contains("賣出 FILLED 0.001@92050.1", output);
        var task = File.ReadAllText(Path.Combine(dir, "task", Global.agentId + ".json"));
        foreach (var field in new[] { "任務啟動時間", "\"初始基準點\": 92000", "子策略群", "記錄" }) Assert.Contains(field, task);
        var notices = string.Join("", Directory.GetFiles(Path.Combine(dir, "telegram")).Select(File.ReadAllText));
        Assert.Contains("初始對價", notices);
        Assert.Contains("立馬收工", notices);
        // Single throws unless exactly one client message was written.
        Assert.Contains("\"action\": \"Stop\"", File.ReadAllText(Directory.GetFiles(Path.Combine(dir, Global.topicClient)).Single()));

        (code, output) = Run(feed + "{\"e\":\"aggTrade\",\n"); // the stream breaks off
        // The cut-off JSON line makes JObject.Parse throw on the stream task. The throw surfaces
        // at await streams and ends the process with a nonzero code.
        Assert.NotEqual(0, code);
        Assert.Contains("JsonReaderException", output);
    }

    [Fact]
    public async Task LoadTask()
    {
        // 未知 is a key the loader does not know, and the other keys set strategy fields.
        File.WriteAllText(Path.Combine(Dir, "task", Global.agentId + ".json"),
            "{\"未知\": 1, \"策略\": \"Other\", \"狀態\": 1, \"交易貨幣\": \"ETH\", \"模式\": \"實單\", \"掛單距離\": 4, \"BNBPrice\": 600, \"最大損失\": 12.5}");
        var stg = new StgGridTick();
        stg.LoadDocument(await Global.firestore.GetTask());

        // 交易貨幣 stays null even though the file holds "ETH".
        Assert.Equal(("實單", 4, 600m, 12.5m, null), (stg.模式, stg.掛單距離, stg.BNBPrice, stg.最大損失, stg.交易貨幣));
        // An unknown key raises a 錯誤 notice that names it.
        Assert.True(Notice("錯誤", "not found prop: 未知"));
    }

    [Theory]
    [InlineData(false, "100", "掛買單 price=900.0", "掛賣單 price=1200.0")] // fixed points from StgItemData.Close 1000
    [InlineData(true, "0.01", "掛買單 price=1999.8", "掛賣單 price=2000.4")] // dynamic 0.01% of the quote 2000
    public void LayGrid(bool fromQuote, string step, string lowestBuy, string highestSell)
    {
        // RbQuote picks the base point: the agent's quote of 2000 when checked, or
        // StgItemData.Close of 1000 otherwise, as the first assertion shows.
        Global.setting.RbQuote.Checked = fromQuote;
        Global.setting.RbFixPoint.Checked = !fromQuote;
        Global.setting.RbDynamicPercent.Checked = fromQuote;
        Global.setting.EdFixPoint.Text = Global.setting.EdDynamicPercent.Text = step;
        Global.agent.QuotePrice = 2000.0m;
        var stg = new StgGridTick { 掛單距離 = 2, tickSize = 0.1m };
        stg.StgItemData.Close = 1000.0m;

        var output = Capture(() => { stg.Start(); return Task.CompletedTask; });

        Assert.Equal(fromQuote ? 2000 : 1000, stg.arx策略.初始基準點);
        Assert.Equal((4, 4), (Count(output, "掛買單"), Count(output, "掛賣單"))); // 2 levels of unitSize 2 a side
        Assert.Contains(lowestBuy, output);
        Assert.Contains(highestSell, output);
    }

    [Fact]
    public void MoveOrZeroStepGrid()
    {
        Global.setting.RbQuote.Checked = Global.setting.RbDynamicPercent.Checked = false;
        Global.setting.RbFixPoint.Checked = true;
        Global.setting.EdFixPoint.Text = "0";
        var stg = new StgGridTick { 掛單距離 = 1, tickSize = 0.1m };
        // A zero step lays no orders, so nothing is printed.
        Assert.Equal("", Capture(() => stg.PutGridOrders(1000)));

        Global.setting.EdFixPoint.Text = "10";
        Global.agent.QuotePrice = 500.0m;
        // After the step is set to 10 and the quote to 500, moving the grid lays orders around
        // 500.
        Assert.Contains("掛買單 price=495.0", Capture(stg.MovePriceUp));
        Assert.Contains("掛賣單 price=510.0", Capture(stg.MovePriceDown));
    }

    [Fact]
    public void PriceRules()
    {
        // Cases for these inputs: "0.15%" is a percent of 1000, giving 1.5. A plain number is
        // taken as points. Unparsable text gives 0. PctOrPtR takes "2" as points but "0.5" as 0.5%
        // of 1000, which is 5.
        Assert.Equal(1.5m, ClsUtil.PctOrPt(1000, "0.15%"));
        Assert.Equal(100m, ClsUtil.PctOrPt(1000, "100"));
        Assert.Equal(0m, ClsUtil.PctOrPt(1000, "abc"));
        Assert.Equal(2m, ClsUtil.PctOrPtR(1000, "2"));
        Assert.Equal(5m, ClsUtil.PctOrPtR(1000, "0.5"));
        Assert.Equal(0m, ClsUtil.PctOrPtR(1000, "0"));

        // Round goes to the nearest step, so 100.15 becomes 100.2. A step of 0 rounds to a whole
        // number, so 100.4 becomes 100.
        Assert.Equal(100.2m, ClsUtil.Round(100.15m, 0.1m));
        Assert.Equal(100m, ClsUtil.Round(100.4m, 0));
        Assert.Equal((100.2m, 100.1m, -100.2m), (ClsUtil.Ceiling(100.15m, 0.1m), ClsUtil.Ceiling(100.1m, 0.1m), ClsUtil.Ceiling(-100.15m, 0.1m)));
        Assert.Equal((100.1m, 100.1m, -100.3m), (ClsUtil.Floor(100.19m, 0.1m), ClsUtil.Floor(100.1m, 0.1m), ClsUtil.Floor(-100.15m, 0.1m)));
    }

    [Fact]
    public void FillIsLogged()
    {
        // Newtonsoft turns quoted numbers such as "0.002" into the message's decimal fields.
        var msg = JsonConvert.DeserializeObject<OrderUpdatedMessage>(
            "{\"e\": \"ORDER_TRADE_UPDATE\", \"E\": 1765411203200, \"o\": {\"s\": \"ETHUSDT\", \"S\": \"SELL\", \"X\": \"FILLED\", \"i\": 7, \"l\": \"0.002\", \"L\": \"101.5\", \"rp\": \"0.3\"}}");

        var output = Capture(() => new StgGridTick().DoOrderUpdate(msg));

        Assert.Contains("記錄,7,ETHUSDT,SELL,FILLED,0.002,101.5,0.3", output);
        Assert.Matches(@"🔴 \d{4}-\d\d-\d\d \d\d:\d\d:\d\d:ETHUSDT 賣出 FILLED 0.002@101.5::101.5:0.002", output);
    }

    [Theory]
    [InlineData("模擬", false)]
    [InlineData("實單", true)]
    public async Task StoreStrategy(string mode, bool storedAgain)
    {
        // With every radio button unchecked, Start uses Close, 1000, as the base point.
        Global.setting.RbQuote.Checked = Global.setting.RbFixPoint.Checked = Global.setting.RbDynamicPercent.Checked = false;
        var stg = new StgGridTick { 模式 = mode };
        stg.StgItemData.Close = 1000;
        stg.Start();
        var item = stg.CreateStgItem(DateTime.Now, 1000);
        item.下單數 = 3;
        stg.子策略群.Add(item);
        stg.StopStgItem(item);
        var file = Path.Combine(Dir, "task", Global.agentId + ".json");
        // The file is deleted so that only what StoreItemsAndTrades writes next is checked.
        File.Delete(file);

        await stg.StoreItemsAndTrades();
        var doc = (await Global.firestore.GetTask()).ToDictionary();
        Assert.Equal(1000m, Convert.ToDecimal(doc["初始基準點"]));
        // Whole numbers come back as long from the file store, hence 3L.
        Assert.Equal(3L, ((Dictionary<string, object>)((List<object>)doc["子策略群"]).Single())["下單數"]);
        Assert.Equal(mode, ((Dictionary<string, object>)((List<object>)doc["記錄"]).Single())["模式"]);

        // A second store with nothing changed rewrites the file in 實單 mode but not in 模擬 mode, per
        // the InlineData.
        File.Delete(file);
        await stg.StoreItemsAndTrades();
        Assert.Equal(storedAgain, File.Exists(file));
    }

    [Fact]
    public void CloseSubStrategy()
    {
        var stg = new StgGridTick { 模式 = "模擬" };
        var item = stg.CreateStgItem(DateTime.Now, 110);
        item.價格 = 100;
        item.下單數 = 2;
        item.狀態 = enum狀態.作多;
        // 20 equals 2 × (110 − 100): 下單數 times the gap between the 110 given to CreateStgItem and
        // 價格. For 作空 the sign flips.
        Assert.Equal(20m, item.計算損益());
        stg.StopStgItem(item);
        item.狀態 = enum狀態.作空;
        Assert.Equal(-20m, item.計算損益());
        stg.StopStgItem(item);
        item.狀態 = enum狀態.空手;
        Assert.Equal(0m, item.計算損益());

        // Each StopStgItem call appends one closing trade, numbered from 1. A long position closes
        // with 賣出 and a short one with 買進, each at 價格 100.
        var (closeLong, closeShort) = (stg.listTrade[0], stg.listTrade[1]);
        Assert.Equal((1, "賣出", 2, 100m, "100平多倉"), (closeLong.編號, closeLong.動作, closeLong.口數, closeLong.價格, closeLong.幣別));
        Assert.Equal((2, "買進", 2, 100m, "100平空倉"), (closeShort.編號, closeShort.動作, closeShort.口數, closeShort.價格, closeShort.幣別));
    }

    [Fact]
    public async Task Notices()
    {
        // ClsUtil.TeleString stores a notice of kind 一般. Global.Error formats its arguments and
        // stores a notice of kind 錯誤.
        await ClsUtil.TeleString("收盤");
        Global.Error("錯誤 {0}", 42);
        Assert.True(Notice("一般", "收盤"));
        Assert.True(Notice("錯誤", "錯誤 42"));

        var output = Capture(() =>
        {
            Global.AddInfo("資訊");
            // Only a started item is printed, as "監看: text [編號]". The stopped item prints nothing.
            StgBase.AddStgInfo(new StgItemBase { 啟動 = true, 編號 = 3 }, "監看中");
            StgBase.AddStgInfo(new StgItemBase { 啟動 = false }, "已停止");
            return Task.CompletedTask;
        });
        Assert.Contains("資訊", output);
        Assert.Contains("監看: 監看中 [3]", output);
        Assert.DoesNotContain("已停止", output);
    }
}
