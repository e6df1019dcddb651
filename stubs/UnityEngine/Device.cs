// Stand-in for the Unity engine: the phone (network, WWW, Android calls, PlayerPrefs, Resources) and media components.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Device
	{
		public static bool Connected = true;
		public static bool Rooted = false;
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public class WWWRequest
	{
		public string url;
		public byte[] postData;
		public Dictionary<string, string> headers;
	}

	public class WWW
	{
		public static Dictionary<string, Func<WWWRequest, string>> Hosts = new Dictionary<string, Func<WWWRequest, string>>();

		private readonly int startFrame;
		private readonly string response;
		private readonly string failure;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			startFrame = Engine.frameCount;
			Func<WWWRequest, string> handler;
			Uri uri;
			if (!Device.Connected) failure = "No connection";
			else if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !Hosts.TryGetValue(uri.Host, out handler)) failure = "Could not resolve host";
			else
			{
				try { response = handler(new WWWRequest { url = url, postData = postData, headers = headers ?? new Dictionary<string, string>() }); }
				catch (Exception e) { failure = e.Message; }
			}
		}

		public bool isDone { get { return Engine.frameCount > startFrame; } }
		public string error { get { return isDone ? failure : null; } }
		public string text { get { return isDone && failure == null ? response ?? "" : ""; } }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
		/// <summary>
		/// On success this is always a blank 8×8 texture, whatever the response holds, while Unity
		/// decodes the downloaded image.
		/// </summary>
		public Texture2D texture { get { return isDone && failure == null ? new Texture2D(8, 8) : null; } }
	}

	public class AndroidJavaClass
	{
		private readonly string className;

		public AndroidJavaClass(string className) { this.className = className; }

		/// <summary>
		/// Only the root check is answered, with Device.Rooted. Every other call throws here
		/// instead of reaching Java as in Unity.
		/// </summary>
		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (className == "th.co.dralano.norrilix.RootUtil" && methodName == "isDeviceRooted") return (T)(object)Device.Rooted;
			throw new InvalidOperationException("AndroidJavaClass stand-in: no " + className + "." + methodName);
		}
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { object v; return values.TryGetValue(key, out v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { object v; return values.TryGetValue(key, out v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return values.TryGetValue(key, out v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static void DeleteKey(string key) { values.Remove(key); Save(); }
		public static void DeleteAll() { values.Clear(); Save(); }

		/// <summary>
		/// Unlike Unity, which keeps changes until Save or quitting, every set and delete here
		/// rewrites the whole file at once.
		/// </summary>
		private static void Set(string key, object value)
		{
			values[key] = value;
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			System.IO.File.WriteAllLines(File, values.Select(kv => Escape(kv.Key) + "\t" + kv.Value.GetType().Name + "\t" +
				Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
		}

		internal static void Load()
		{
			values.Clear();
			if (!System.IO.File.Exists(File)) return;
			foreach (string line in System.IO.File.ReadAllLines(File))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string text = Unescape(parts[2]);
				values[Unescape(parts[0])] = parts[1] == "Int32" ? int.Parse(text, CultureInfo.InvariantCulture)
					: parts[1] == "Single" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
			}
		}

		private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		private static readonly string[] textFiles = { ".xml", ".txt", ".json", ".bytes" };
		private static readonly string[] audioFiles = { ".mp3", ".wav", ".ogg" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			string dir = Path.Combine(Engine.ResourcesFolder, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
				.OrderBy(f => f, StringComparer.Ordinal).Select(Asset).FirstOrDefault(a => a != null && type.IsInstanceOfType(a));
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Engine.ResourcesFolder, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(Asset)
				.Where(a => a != null && type.IsInstanceOfType(a)).ToArray();
		}

		private static Object Asset(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(file);
			if (textFiles.Contains(ext)) return new TextAsset { name = name, text = System.IO.File.ReadAllText(file) };
			if (audioFiles.Contains(ext)) return new AudioClip { name = name, length = 1 };   // the blank placeholders last a second
			return null;
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip { name = name, length = (float)lengthSamples / frequency }; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute;
		private bool playing;
		private double playedAt;
		// a clip that does not loop ends after its length
		public bool isPlaying { get { return playing && (loop || Engine.realTime - playedAt < clip.length); } }
		public void Play() { playing = clip != null; playedAt = Engine.realTime; }
		public void Stop() { playing = false; }
		/// <summary>
		/// Plays nothing and leaves isPlaying unchanged, unlike Unity, which plays the clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class Animator : Behaviour
	{
		internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public string state { get; private set; }
		/// <summary>
		/// Triggers stay true here, since no state machine runs to consume them as Unity's does,
		/// and Play only records the state name.
		/// </summary>
		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool b && b; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int i ? i : 0; }
		public void Play(string stateName) { state = stateName; }
	}

	public class Animation : Behaviour
	{
		public List<string> clips = new List<string>();
		public string playing { get; private set; }
		public bool isPlaying { get { return playing != null; } }
		public bool Play() { return clips.Count > 0 && Play(clips[0]); }
		/// <summary>
		/// Returns true for any name, even one not in clips, while Unity returns false when it
		/// cannot play the clip.
		/// </summary>
		public bool Play(string clipName) { playing = clipName; return true; }
		public void Stop() { playing = null; }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}
}
