// Stands in for the game's server and CDN as a program: starts the Server on 127.0.0.1 and serves until stopped.
namespace GameServer
{
	public static class Program
	{
		// GameServer [port] [state file]. Settings: VELTERO_SERVER_PORT (default 8080), VELTERO_SERVER_DATA (the
		// folder holding game_resources/; default the data/ folder beside VelteRo.sln), VELTERO_SERVER_STATE
		// (default server-state.json in the run folder VELTERO_RUN_DIR, else ./run).
		public static int Main(string[] args)
		{
			string setting = Environment.GetEnvironmentVariable("VELTERO_SERVER_PORT");
			if (!int.TryParse(args.Length > 0 ? args[0] : string.IsNullOrEmpty(setting) ? "8080" : setting, out int port))
			{
				Console.Error.WriteLine("usage: GameServer [port] [state file]");
				return 2;
			}
			string data = Environment.GetEnvironmentVariable("VELTERO_SERVER_DATA");
			if (string.IsNullOrEmpty(data)) data = FindData(Directory.GetCurrentDirectory()) ?? FindData(AppContext.BaseDirectory) ?? "data";
			string state = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("VELTERO_SERVER_STATE");
			if (string.IsNullOrEmpty(state))
			{
				string run = Environment.GetEnvironmentVariable("VELTERO_RUN_DIR");
				state = Path.Combine(string.IsNullOrEmpty(run) ? "run" : run, "server-state.json");
			}
			Server server = new Server(port, data, state) { Log = Console.Out }.Start();
			Console.WriteLine("GameServer listening on " + server.Url + " (data " + Path.GetFullPath(data) + ", state " + Path.GetFullPath(state) + ")");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		static string FindData(string dir)
		{
			for (; dir != null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, "VelteRo.sln"))) return Path.Combine(dir, "data");
			return null;
		}
	}
}
