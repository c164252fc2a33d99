// Stand-in for the game's API and download server: the console program. Usage: GameServer [port] (default 8765).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var server = new Server { Log = Console.Out };
			int port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 8765);
			Console.WriteLine("Game server stand-in listening on http://127.0.0.1:" + port + " (use it as http_proxy and https_proxy)");
			// Ctrl+C or a kill stops it, which takes its certificate out of the user's root store.
			var stop = new ManualResetEventSlim();
			using (PosixSignalRegistration.Create(PosixSignal.SIGINT, signal => { signal.Cancel = true; stop.Set(); }))
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, signal => { signal.Cancel = true; stop.Set(); }))
				stop.Wait();
			server.Stop();
		}
	}
}
