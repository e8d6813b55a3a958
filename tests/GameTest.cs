using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does: its scenes, its commands and the stand-in engine's frame loop, against the server
/// stand-in started here on a free port with its clock on the day after the data's daily runs. Each test starts with
/// no stored prefs, a network and the server up; a test may stop the server to see a request fail.
/// </summary>
public abstract class GameTest
{
	static readonly string root = Root(AppContext.BaseDirectory);
	static int port;
	static Process server;

	static GameTest()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		StartServer();
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Kill();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
		Host.Register();
	}

	static string Root(string dir) => File.Exists(Path.Combine(dir, "stubs", "server.py")) ? dir : Root(Path.GetDirectoryName(dir));

	protected static void StartServer()
	{
		server = Process.Start(new ProcessStartInfo("python3", $"stubs/server.py --port {port} --now 14122026093000") { WorkingDirectory = root });
		for (int i = 0; i < 100; i++)
		{
			try { new TcpClient("127.0.0.1", port).Dispose(); break; }
			catch (SocketException) { Thread.Sleep(50); }
		}
	}

	protected static void StopServer()
	{
		server.Kill();
		server.WaitForExit();
	}

	protected GameTest()
	{
		if (server.HasExited) StartServer();
		ObscuredPrefs.DeleteAll();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	protected static void Load(string scene)
	{
		Application.LoadLevel(scene);
		Host.Settle();
	}

	protected static void Click(string name)
	{
		Host.Execute("click " + name);
		Host.Settle();
	}

	protected static void Wait(float seconds)
	{
		for (int i = 0; i < seconds / Engine.Step; i++) Engine.Frame();
	}

	protected static GameObject Find(string name) => GameObject.Find(name);
	protected static string Text(string name) => Find(name).GetComponent<tk2dTextMesh>().shown;
	protected static string T(string key) => LanguageManager.GetText(key);
	protected static int Count(string name) => Engine.All().Count(g => g.name == name);
	protected static AudioSource Audio(string name) => Find(name).GetComponent<AudioSource>();

	/// <summary>The IDs of the dungeon rows under the named object, top to bottom.</summary>
	protected static string[] Rows(string parent) => Find(parent).transform.Cast<Transform>()
		.Select(t => t.GetComponent<selectionItemController>()).Where(row => row != null).Select(row => row.ID).ToArray();
}
