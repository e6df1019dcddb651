// The start: resets the stand-ins, registers the scene builders and turns typed lines into frames and taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static partial class GameHost
{
	public const float Step = 0.05f;

	/// <summary>Starts the game on that phone folder; the server keeps its rows in serverFolder (null: in memory only).</summary>
	public static void Start(string dataFolder, bool rooted = false, string serverFolder = null)
	{
		Engine.Reset(dataFolder);
		Parse.ParseServer.Reset(serverFolder);
		Facebook.FacebookService.Reset();
		Store.AppStore.Reset();
		VIPService.VipCheckService.Reset();
		NorriLix.PB.Reset();
		Device.Rooted = rooted;
		SpecialController.ResetSelectedItem();
		LobbyController.isNeedShowWhale = false;
		managers = null;

		Engine.Scenes["Init"] = () => Scene("Init", BuildInit);
		Engine.Scenes["Term"] = () => Scene("Term", go => go.AddComponent<TermController>());
		Engine.Scenes["Title"] = () => Scene("Title", BuildTitle);
		Engine.Scenes["Lobby"] = () => Scene("Lobby", BuildLobby);
		Engine.Scenes["GamePlay"] = () => Scene("GamePlay", BuildGamePlay);
		Engine.LoadScene("Init");
	}

	/// <summary>
	/// Runs one typed line: `object Method [object]`, `wait s`, `key KeyCode`, `type input text`, `show`, `net on|off`, `pause`, `resume`, `quit`.
	/// Returns what the line prints (null when nothing).
	/// </summary>
	public static string Do(string line)
	{
		try
		{
			return Run(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidCastException)
		{
			return "can't read the line: " + line;
		}
		finally
		{
			Parse.ParseServer.KeepClock();
		}
	}

	private static string Run(string[] words)
	{
		if (words.Length == 0) return null;
		switch (words[0])
		{
			case "quit":
				Engine.Quit = true;
				return null;
			case "show":
				return Show();
			case "wait":   // a wait over an hour (a phone left lying) runs a frame a second
				float seconds = words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : Step;
				Engine.Run(seconds, seconds > 3600 ? 1f : Step);
				return null;
			case "key":
				Engine.Press((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				Engine.Frame(Step);
				return null;
			case "type":   // text typed into the input field on that object
				GameObject field = words.Length > 1 ? Find(words[1]) : null;
				if (field == null || field.GetComponent<UIInput>() == null) return "no active input " + (words.Length > 1 ? words[1] : "");
				field.GetComponent<UIInput>().value = words.Length > 2 ? string.Join(" ", words.Skip(2)) : "";
				return null;
			case "net":
				Device.Connected = words.Length > 1 && words[1] == "on";
				return null;
			case "pause":
			case "resume":
				Engine.Pause(words[0] == "pause");
				Engine.Frame(Step);
				return null;
		}
		if (words.Length < 2) return "unknown line: " + words[0];
		return Tap(words[0], words[1], words.Length > 2 ? words[2] : null);
	}

	/// <summary>The active object of that name (a copy made from a prefab counts too); "Name#2" is the third one.</summary>
	public static GameObject Find(string name)
	{
		int index = 0, hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index)) name = name.Substring(0, hash);
		return Engine.Objects.Where(g => g.activeInHierarchy && (g.name == name || g.name == name + "(Clone)"))
			.ElementAtOrDefault(index);
	}

	// A tap: the public method on the object's script, as the NGUI button on that object would call it.
	private static string Tap(string objectName, string method, string arg)
	{
		GameObject go = Find(objectName);
		if (go == null) return "no active object " + objectName;
		foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
		{
			MethodInfo m = script.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
			if (m == null) continue;
			object[] args = new object[0];
			if (arg != null)
			{
				object value = Argument(arg, m.GetParameters()[0].ParameterType);
				if (value == null) return "no active object " + arg + " for " + method;
				args = new[] { value };
			}
			string off = Off(script, method, go, args.FirstOrDefault());
			if (off != null) return off;
			Engine.Call(() =>   // on the engine's thread, so the scripts' task continuations run in order
			{
				try
				{
					m.Invoke(script, args);
				}
				catch (TargetInvocationException e)
				{
					Console.WriteLine(e.InnerException);   // as Unity logs an exception in a button's handler
				}
			});
			Engine.Frame(Step);
			return null;
		}
		return objectName + " has no script with a public method " + method + (arg == null ? "()" : "(x)");
	}

	// Null when a button that makes this tap is on (or no button makes it), else "<button> is off".
	private static string Off(MonoBehaviour script, string method, GameObject go, object arg)
	{
		string[] fields;
		List<GameObject> buttons = new List<GameObject>();
		if (TapButtons.TryGetValue(script.GetType().Name + "." + method, out fields))
		{
			foreach (string field in fields)
			{
				string[] parts = field.Split('.');
				object owner = parts.Length == 1 ? script
					: script.GetType().Assembly.GetType(parts[0]).GetProperty("Instance").GetValue(null);
				object value = owner.GetType().GetField(parts[parts.Length - 1]).GetValue(owner);
				buttons.Add(value as GameObject ?? (value as Component).gameObject);
			}
		}
		else
		{
			GameObject argObject = arg as GameObject ?? (arg is Component c ? c.gameObject : null);
			buttons.AddRange(new[] { go, argObject }.Where(g => g != null && g.GetComponent<UIButton>() != null));
		}
		if (buttons.Count == 0 || buttons.Any(b => b.activeInHierarchy && OnScreen(b.transform)
			&& (b.GetComponent<UIButton>() == null || b.GetComponent<UIButton>().isEnabled))) return null;
		return string.Join(" or ", buttons.Select(b => b.name)) + " is off";
	}

	private static object Argument(string text, Type type)
	{
		if (type == typeof(GameObject)) return Find(text);
		if (typeof(Component).IsAssignableFrom(type))
		{
			GameObject go = Find(text);
			return go == null ? null : go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
		}
		if (type.IsEnum) return Enum.Parse(type, text, true);
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	/// <summary>The loaded scene, every active label's text and sprite's name that is on screen, then every sound playing.</summary>
	public static string Show()
	{
		StringBuilder sb = new StringBuilder("scene " + Application.loadedLevelName);
		foreach (GameObject go in Engine.Objects.Where(g => g.activeInHierarchy && OnScreen(g.transform)))
		{
			foreach (UILabel label in go.GetComponents<UILabel>())
			{
				if (label.enabled && !string.IsNullOrEmpty(label.text)) sb.Append("\n" + PathOf(go) + " \"" + label.text + "\"");
			}
			foreach (UISprite sprite in go.GetComponents<UISprite>())
			{
				if (!sprite.enabled || sprite.alpha <= 0 || string.IsNullOrEmpty(sprite.spriteName)) continue;
				UIButton button = go.GetComponent<UIButton>();
				sb.Append("\n" + PathOf(go) + " [" + sprite.spriteName + "]" + (button != null && !button.isEnabled ? " (off)" : ""));
			}
		}
		foreach (AudioSource audio in Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<AudioSource>()))
		{
			if (audio.enabled && audio.isPlaying)
			{
				sb.Append("\n" + PathOf(audio.gameObject) + " plays " + audio.clip.name + " volume "
					+ audio.volume.ToString(CultureInfo.InvariantCulture) + (audio.loop ? " loop" : ""));
			}
		}
		return sb.ToString();
	}

	// The scripts hide panels by parking them far away or scaling them to zero.
	private static bool OnScreen(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			if (t.localScale.x == 0 || Mathf.Abs(t.localPosition.x) >= 5000 || Mathf.Abs(t.localPosition.y) >= 5000) return false;
		}
		return true;
	}

	private static string PathOf(GameObject go)
	{
		return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
	}

	// ---- building blocks of the scene builders ----

	// Builds a scene root while it is inactive, so every field is filled before the scripts awake.
	private static GameObject Scene(string name, Action<GameObject> build)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		build(root);
		root.SetActive(true);
		return root;
	}

	private static GameObject Obj(GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	private static T Add<T>(GameObject parent, string name) where T : Component
	{
		return Obj(parent, name).AddComponent<T>();
	}

	// A panel or button that `show` lists by name while it is on screen.
	private static GameObject Panel(GameObject parent, string name, bool active = true)
	{
		GameObject go = Obj(parent, name, active);
		go.AddComponent<UISprite>().spriteName = name;
		return go;
	}

	private static UIButton Button(GameObject go)
	{
		if (go.GetComponent<UISprite>() == null) go.AddComponent<UISprite>().spriteName = go.name;
		return go.AddComponent<UIButton>();
	}

	private static List<T> Many<T>(int count, Func<int, T> make)
	{
		return Enumerable.Range(0, count).Select(make).ToList();
	}

	/// <summary>
	/// Fills every empty public field of an engine or NGUI type with a new child named after the field:
	/// panels and buttons get a sprite of that name, sprite animations frames named prefix + field.
	/// </summary>
	private static T Fill<T>(T script, GameObject owner = null, string prefix = "")
	{
		if (owner == null) owner = (script as Component).gameObject;
		foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = f.FieldType;
			if (f.GetValue(script) != null || type.Assembly == typeof(CloudControl).Assembly) continue;
			object value = null;
			if (type == typeof(GameObject)) value = Panel(owner, f.Name);
			else if (type == typeof(Transform)) value = Obj(owner, f.Name).transform;
			else if (type == typeof(AudioClip)) value = Clip(prefix + f.Name);
			else if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = type == typeof(UIButton) ? Panel(owner, f.Name) : Obj(owner, f.Name);
				if (type == typeof(UISpriteAnimation)) go.AddComponent<UISprite>();
				value = go.AddComponent(type);
				if (value is UISpriteAnimation anim) anim.namePrefix = prefix + f.Name;
			}
			if (value != null) f.SetValue(script, value);
		}
		return script;
	}

	private static void Park(params GameObject[] objects)
	{
		foreach (GameObject go in objects) go.transform.localPosition = Vector3.up * 10000;
	}

	private static void Shrink(params GameObject[] objects)
	{
		foreach (GameObject go in objects) go.transform.localScale = Vector3.zero;
	}

	// Puts filled parts inside the panel that shows them, so they hide with it.
	private static void Move(GameObject panel, params Component[] parts)
	{
		foreach (Component part in parts) part.transform.SetParent(panel.transform, false);
	}

	// Sets the script's GameObject fields of those names to new plain holders (no sprite).
	private static void Holders(object script, GameObject parent, params string[] fields)
	{
		foreach (string name in fields) script.GetType().GetField(name).SetValue(script, Obj(parent, name));
	}

	// Sets the script's GameObject fields of those names to new panels.
	private static void Panels(object script, GameObject parent, bool active, params string[] fields)
	{
		foreach (string name in fields) script.GetType().GetField(name).SetValue(script, Panel(parent, name, active));
	}
}
