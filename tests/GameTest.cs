using System;
using System.IO;
using System.Linq;
using UnityEngine;
using NorriLix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, each test in its own data folder with a fresh backend, store and VIP service.
public abstract class GameTest : IDisposable
{
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	protected readonly string server = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	protected readonly StringWriter log = new StringWriter();
	private readonly TextWriter console = Console.Out;

	protected GameTest()
	{
		Console.SetOut(log);
		// The seed's news, missions and VIP dates are around this day.
		Parse.ParseServer.Now = () => new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Utc);
		GameHost.Start(folder, false, server);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		foreach (string dir in new[] { folder, server }.Where(Directory.Exists)) Directory.Delete(dir, true);
	}

	/// <summary>Types the lines as a player would and returns what they printed.</summary>
	protected string Do(params string[] lines)
	{
		return string.Join("\n", lines.Select(GameHost.Do).Where(s => s != null));
	}

	protected static T Script<T>() where T : MonoBehaviour
	{
		return Engine.Objects.Select(g => g.GetComponent<T>()).FirstOrDefault(s => s != null);
	}

	protected static GameObject Obj(string name)
	{
		return GameHost.Find(name);
	}

	protected static PlayerProfile Profile
	{
		get { return Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile; }
	}

	protected static string Scene
	{
		get { return Application.loadedLevelName; }
	}

	/// <summary>Starts the game again, on that phone folder (this test's by default) and the same server, and waits for Init.</summary>
	protected void Restart(string phone = null)
	{
		GameHost.Start(phone ?? folder, false, server);
		Do("wait 4.1");
	}

	/// <summary>From the first launch through the terms to the Title scene.</summary>
	protected void ToTitle()
	{
		Do("wait 4.1", "Term GoToTitle", "wait 1");
	}

	/// <summary>Signs in as a guest and waits for the Lobby to finish loading.</summary>
	protected void ToLobbyAsGuest()
	{
		ToTitle();
		Do("Title StartGameFromGuest", "wait 3");
	}

	/// <summary>Signs in with the Facebook stand-in user and waits for the Lobby to finish loading.</summary>
	protected void ToLobbyAsFacebook()
	{
		ToTitle();
		Do("Title StartGame", "wait 3");
	}
}
