// Stand-in for the game server: starts it on 127.0.0.1 and runs until stopped.
// Options: --port N (27182), --echo-port N (1234, 0 for none), --difficulty N (50), --cc CODE (+44).
using System;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		GameServer server = new GameServer();
		int port = 27182, echoPort = 1234;
		for (int i = 0; i + 1 < args.Length; i += 2) {
			switch (args[i]) {
			case "--port": port = int.Parse(args[i + 1]); break;
			case "--echo-port": echoPort = int.Parse(args[i + 1]); break;
			case "--difficulty": server.Difficulty = int.Parse(args[i + 1]); break;
			case "--cc": server.CountryCode = args[i + 1]; break;
			default: throw new ArgumentException("Unknown option " + args[i]);
			}
		}
		server.Start(port, echoPort);
		Console.WriteLine("Game server stand-in on ws://127.0.0.1:" + port + "/api/1.0.0" + (echoPort > 0 ? ", echo on wss://localhost:" + echoPort + "/1.0.0" : ""));
		Thread.Sleep(Timeout.Infinite);
	}
}
