using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The player and the game-server stand-in in this process, joined as the README's start joins
/// them; tests type the player's commands.
/// </summary>
public static class Play
{
	public static readonly GameServer Server = new GameServer { Difficulty = 5 };
	public static readonly int Port = FreePort(), PeerPort = FreePort();
	static readonly List<string> printed = new List<string>();
	static readonly HashSet<string> users = new HashSet<string>();
	static string texted;

	static Play()
	{
		// The tests' thread is one of the pool's; the sockets' callbacks must not wait for another.
		System.Threading.ThreadPool.SetMinThreads(16, 16);
		Server.Texted = line => texted = line;
		Server.Start(Port, 1234);
		Environment.SetEnvironmentVariable("VELDETO_SERVERS", "ws://127.0.0.1:" + Port + "/api/1.0.0,ws://127.0.0.1:" + PeerPort + "/api/1.0.0");
		Host.Printed += line => { lock (printed) printed.Add(line); };
		Player.Start();
	}

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>Runs player commands and returns what was printed meanwhile.</summary>
	public static string Run(params string[] commands)
	{
		int mark;
		lock (printed) mark = printed.Count;
		foreach (string command in commands) Player.Execute(command);
		lock (printed) return string.Join("\n", printed.Skip(mark));
	}

	public static string Text(string name)
	{
		GameObject go = GameObject.Find(name);
		return go.GetComponent<InputField>() != null ? go.GetComponent<InputField>().text : go.GetComponent<Text>().text;
	}

	/// <summary>Runs frames until done, for five seconds at most.</summary>
	public static void Until(Func<bool> done)
	{
		for (int i = 0; i < 50 && !done(); i++) Player.Frames(0.1);
	}

	/// <summary>The first three sign-up steps; the texted code comes back.</summary>
	public static string SignUpToCode(string user)
	{
		Run("scene Main", "click signupClick", "type Firstname " + user, "type Lastname Tester", "type Username " + user, "click signupClick",
			"type Email " + user + "@example.com", "type Password secret1", "click signUp", "type Phone 7700900123", "click signUp");
		return texted.Split(' ').Last();
	}

	public static void Login(string user)
	{
		if (users.Add(user)) Run("type ConfirmationCode " + SignUpToCode(user), "click signUp");
		Run("scene Login", "type Username " + user, "type Password secret1", "click loginClick");
		Assert.Equal("Home", Host.sceneName);
	}

	public static string Mine() { return Run("tap 540 960 6", "answer yes", "press OK"); }
}
