/*
 * Entry point: builds the WorkMain singleton, runs its main procedure, then clears the singleton.
 * ProgramExit posts a stop message and ends the process.
 */
using Google.Cloud.Firestore;
using System.Collections.Concurrent;

namespace calbeTia
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            WorkMain.Instance = new WorkMain().InitClass();
            await WorkMain.Instance.MainProc(args);
            WorkMain.Instance = null;
        }
        public static async Task DoStopping(string msg)
        {
            await Global.firestore.TeleString("一般", msg);
        }
        public static void ProgramExit(int code, string msg)
        {
            Task.Run(async () => await DoStopping(msg));
            // Gives the stop message about 200 ms to go out before Environment.Exit ends the
            // process.
            Thread.Sleep(200);
            Environment.Exit(code);
        }
    }
}
