// Stand-in for the game's server: runs StandInServer as a program until Enter or Ctrl+C.
// Usage: dotnet run --project stubs/Server -- [url]; without a url, GEMRUSH_SERVER_URL, else http://127.0.0.1:5080/.
using System;
using System.Threading;

namespace Calvabex.GemRushServer {
	public static class Program {
		public static void Main(string[] args) {
			string url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GEMRUSH_SERVER_URL");
			if (string.IsNullOrEmpty(url)) url = "http://127.0.0.1:5080/";
			var server = new StandInServer();
			server.Start(url);
			Console.WriteLine("GemRush stand-in server listening on " + server.Url);
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
			if (!Console.IsInputRedirected) new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
			stop.WaitOne();
			server.Stop();
		}
	}
}
