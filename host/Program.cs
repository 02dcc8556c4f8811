// The start: plays the engine's part. It registers the scenes of the start path (Scenes.cs),
// loads Startup_Scene and runs the frame loop until the game waits for the player, printing each
// scene load, the loading labels and the state reached; with --press NAME it then clicks the
// button whose UIButtonMessage sends NAME (ROW/NAME: the one in that row of a list; move:X,Y or
// shoot:X,Y[:SECONDS] holds that stick of the mission HUD, Finger.cs; @NAME: the device's own,
// e.g. @pause, @resume, @back), and it ends when the app quits. Given a
// script's class name instead, it runs that MonoBehaviour alone on one object in an empty scene,
// as Unity runs a script placed in a scene, in real time, --press LABEL pressing its IMGUI controls
// (LABEL=TEXT typing TEXT into the text field after that label).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	static int Main(string[] args)
	{
		List<string> presses = new List<string>();
		string script = null;
		int frames = -1;
		bool verbose = false;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--press": presses.Add(args[++i]); break;
				case "--data": Engine.DataPath = args[++i]; break;
				case "--frames": frames = int.Parse(args[++i]); break;
				case "--verbose": verbose = true; break;
				default: script = args[i]; break;
			}
		}
		Engine.Reset();
		Console.WriteLine("data folder: " + Engine.DataPath);
		return script != null ? RunScript(script, frames < 0 ? 1800 : frames, presses) : Start(presses, frames < 0 ? 6000 : frames, verbose);
	}

	/// <summary>
	/// Runs one script as Unity runs it in a scene of its own, a frame each frame time of the clock,
	/// as scripts that time their steps by the clock need; the script logs what it does. Each press
	/// is taken by the first control that shows its label once the presses before it are taken.
	/// </summary>
	static int RunScript(string name, int frames, List<string> presses)
	{
		Type type = typeof(GameApp).Assembly.GetType(name) ?? Engine.FindType(name);
		if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
		{
			Console.WriteLine("No MonoBehaviour named " + name);
			return 2;
		}
		// The game's scenes, for a script that loads one; and a new Unity scene, holding a Main
		// Camera and the script's object.
		Scenes.Register();
		Engine.RegisterScene(name + "_Scene", () =>
		{
			new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
			new GameObject(name).AddComponent(type);
		});
		Application.LoadLevel(name + "_Scene");
		foreach (string press in presses)
			GUI.Press(press);
		Stopwatch clock = Stopwatch.StartNew();
		for (int i = 0; i < frames && !Engine.QuitRequested; i++)
		{
			Engine.Step();
			TimeSpan ahead = TimeSpan.FromSeconds(Time.realtimeSinceStartup) - clock.Elapsed;
			if (ahead > TimeSpan.Zero)
				Thread.Sleep(ahead);
		}
		Console.WriteLine("ran " + name + " for " + Time.frameCount + " frames (" + Time.time.ToString("0.0") + " s)");
		return Engine.Exceptions.Count == 0 ? 0 : 1;
	}

	static int Start(List<string> presses, int maxFrames, bool verbose)
	{
		if (!verbose)
			UnityEngine.Debug.Writer = line => { };
		Scenes.Register();
		Engine.SceneLoaded += (scene, index) => Console.WriteLine(Stamp() + "scene loaded: " + scene + " (" + index + ")");
		Application.LoadLevel("Startup_Scene");
		string label = null;
		int idle = 0;
		Stopwatch clock = Stopwatch.StartNew();
		for (int frame = 0; frame < maxFrames; frame++)
		{
			if (Engine.QuitRequested)
			{
				Console.WriteLine(Stamp() + "QUIT " + Scenes.State());
				return Engine.Exceptions.Count == 0 ? 0 : 1;
			}
			if (!Scenes.InBackground)
				Engine.Step();
			// An online match runs a frame each frame time of the clock, as its peers' timers need.
			TimeSpan ahead = TimeSpan.FromSeconds(Engine.FrameTime) - clock.Elapsed;
			if (Scenes.InMatch() && ahead > TimeSpan.Zero)
				Thread.Sleep(ahead);
			clock.Restart();
			string text = Scenes.LoadingLabel;
			if (!string.IsNullOrEmpty(text) && text != label)
			{
				label = text;
				Console.WriteLine(Stamp() + "loading label: " + text);
			}
			idle = Scenes.WaitingForPlayer() || presses.Count > 0 && Scenes.SearchTakes(presses[0]) ? idle + 1 : 0;
			if (idle < 30)
				continue;
			if (presses.Count == 0)
			{
				Console.WriteLine(Stamp() + "REACHED " + Scenes.State());
				return Engine.Exceptions.Count == 0 ? 0 : 1;
			}
			string press = presses[0];
			presses.RemoveAt(0);
			Console.WriteLine(Stamp() + (Scenes.Press(press) ? "pressed " : "no button to press: ") + press);
			idle = 0;
		}
		Console.WriteLine(Stamp() + "STOPPED after " + maxFrames + " frames: " + Scenes.State());
		return 1;
	}

	static string Stamp()
	{
		return "[frame " + Time.frameCount + ", " + Time.time.ToString("0.00") + " s] ";
	}
}
