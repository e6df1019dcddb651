// The start: does the Unity player's part (scenes, frames, taps) for typed lines read from standard input.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		string data = null, server = null;
		bool rooted = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
			else if (args[i] == "--rooted") rooted = true;
		}
		string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		if (data == null) data = string.IsNullOrEmpty(local) ? "save" : Path.Combine(local, "NorriLixCardGame");
		if (server == null) server = string.IsNullOrEmpty(local) ? "NorriLixServer" : Path.Combine(local, "NorriLixServer");

		Parse.ParseServer.Now = Parse.ParseServer.GameClock;   // the server's time moves with `wait`
		GameHost.Start(data, rooted, server);
		string line;
		while (!Engine.Quit && (line = Console.ReadLine()) != null)
		{
			if (Console.IsInputRedirected) Console.WriteLine("> " + line);
			string output = GameHost.Do(line);
			if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
		}
	}
}
