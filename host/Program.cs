// The start: does the Unity player's part (scenes, frames, taps) for typed lines read from standard input.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		string data = null;
		bool rooted = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else if (args[i] == "--rooted") rooted = true;
		}
		if (data == null)
		{
			string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			data = string.IsNullOrEmpty(local) ? "save" : Path.Combine(local, "NorriLixCardGame");
		}

		GameHost.Start(data, rooted);
		string line;
		while (!Engine.Quit && (line = Console.ReadLine()) != null)
		{
			if (Console.IsInputRedirected) Console.WriteLine("> " + line);
			string output = GameHost.Do(line);
			if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
		}
	}
}
