// Stand-in for the game's API and download server: the console program. Usage: GameServer [port] (default 8765).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var server = new Server { Log = Console.Out };
			int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 8765);
			AppDomain.CurrentDomain.ProcessExit += delegate { server.Stop(); };
			Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + port + " (use it as http_proxy and https_proxy)");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
