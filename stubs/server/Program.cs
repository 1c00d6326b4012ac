// Stand-in for the app's server (a replacement written from the app's scripts, not the real server).
// Usage: dotnet run --project stubs/server -- [--port 8080] [--seed FILE] [--files DIR]
using System;
using System.Threading;

namespace StubServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 8080;
			string seedPath = null;
			string filesDir = null;
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				if (args[i] == "--port" && int.TryParse(value, out port))
				{
					i++;
				}
				else if (args[i] == "--seed" && value != null)
				{
					seedPath = value;
					i++;
				}
				else if (args[i] == "--files" && value != null)
				{
					filesDir = value;
					i++;
				}
				else
				{
					Console.Error.WriteLine("usage: Server [--port 8080] [--seed FILE] [--files DIR]");
					return 2;
				}
			}
			AppServer server = AppServer.Start(port, seedPath, filesDir);
			Console.WriteLine("listening on 127.0.0.1:" + server.Port);
			ManualResetEvent done = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				done.Set();
			};
			done.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
