// Stand-in for the Unity engine: the frame loop, script life cycle, scene loading, Destroy, Time, Input, Application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Engine
	{
		public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		public static bool Quit;
		public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

		private static readonly List<GameObject> all = new List<GameObject>();
		private static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		private static string pendingLevel;
		private static List<Action> later = new List<Action>();
		internal static HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();
		internal static int frameCount;
		internal static double time, realTime;
		internal static float deltaTime, unscaledDeltaTime, timeScale = 1f;
		internal static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
		internal static string loadedLevelName = "";

		public static IEnumerable<GameObject> Objects { get { return all.ToArray(); } }

		public static void Reset(string dataFolder)
		{
			foreach (GameObject go in all) go.destroyed = true;
			all.Clear();
			destroys.Clear();
			Scheduler.Clear();
			pendingLevel = null;
			later = new List<Action>();
			keysNext.Clear();
			keysNow.Clear();
			frameCount = 0;
			time = realTime = 0;
			deltaTime = unscaledDeltaTime = 0f;
			timeScale = 1f;
			loadedLevelName = "";
			Directory.CreateDirectory(dataFolder);
			persistentDataPath = dataFolder;
			PlayerPrefs.Load();
			Device.Connected = true;
			Device.Rooted = false;
			Quit = false;
		}

		public static void LoadScene(string name) { Call(() => Load(name)); }

		public static void Call(Action action)
		{
			Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, InlineScheduler.Instance).GetAwaiter().GetResult();
		}

		private static void Load(string name)
		{
			foreach (GameObject go in Objects.Where(g => g.transform.parentT == null && !g.keep)) DestroyNow(go);
			loadedLevelName = name;
			Action build;
			if (Scenes.TryGetValue(name, out build)) Guard(build);
			else Debug.LogError("Level '" + name + "' couldn't be loaded: no scene builder registered");
		}

		public static void Frame(float dt) { Call(() => Step(dt)); }

		private static void Step(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			realTime += dt;
			keysNow = keysNext;
			keysNext = new HashSet<KeyCode>();
			List<Action> answers = later;
			later = new List<Action>();

			List<MonoBehaviour> scripts = Scripts();
			foreach (MonoBehaviour b in scripts)
			{
				if (!b.started && Runs(b))
				{
					b.started = true;
					object result = Send(b, "Start");
					if (result is System.Collections.IEnumerator routine) StartRoutine(b, routine, null);
				}
			}
			foreach (MonoBehaviour b in scripts) if (b.started && Runs(b)) Send(b, "Update");
			foreach (Action answer in answers) Guard(answer);
			Scheduler.Run();
			foreach (MonoBehaviour b in scripts) if (b.started && Runs(b)) Send(b, "LateUpdate");

			foreach (KeyValuePair<Object, double> d in destroys.Where(d => d.Value <= time + 1e-5).ToList())
			{
				destroys.Remove(d);
				DestroyNow(d.Key);
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				Load(level);
			}
		}

		public static void Run(float seconds, float dt = 0.05f)
		{
			double end = realTime + seconds - 1e-5;
			while (realTime < end && !Quit) Frame(dt);
		}

		public static void Press(KeyCode key) { keysNext.Add(key); }

		/// <summary>Runs the action in the next frame, as an outside service's answer arrives (stand-ins use it).</summary>
		public static void Later(Action action) { later.Add(action); }

		// The phone leaves (true) or comes back to (false) the game: OnApplicationPause on every running script.
		public static void Pause(bool paused)
		{
			Call(() => { foreach (MonoBehaviour b in Scripts()) if (Runs(b) && FindMethod(b.GetType(), "OnApplicationPause", 1) != null) CallMethod(b, "OnApplicationPause", paused); });
		}

		internal static void Register(GameObject go) { all.Add(go); }
		internal static void RequestLevel(string name) { pendingLevel = name; }

		private static List<MonoBehaviour> Scripts()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in all) if (!go.destroyed) list.AddRange(go.components.OfType<MonoBehaviour>());
			return list;
		}

		private static bool Runs(Behaviour b) { return !b.destroyed && b.awoken && b.enabled && b.go.activeInHierarchy; }

		internal static void Awaken(Behaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && !b.onEnabled && !b.destroyed && b.go.activeInHierarchy) SetEnabledState(b, true);
		}

		internal static void SetEnabledState(Behaviour b, bool on)
		{
			if (b.onEnabled == on) return;
			b.onEnabled = on;
			Send(b, on ? "OnEnable" : "OnDisable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Component c in go.components.ToList())
			{
				if (!(c is Behaviour b) || b.destroyed) continue;
				if (nowActive) Awaken(b);
				else
				{
					if (b.enabled && b.awoken) SetEnabledState(b, false);
					if (b is MonoBehaviour mb) Scheduler.StopRoutines(mb, r => true);
				}
			}
			foreach (Transform child in go.transform.children.ToList())
			{
				if (child.go.activeSelfFlag) ActiveChanged(child.go, nowActive);
			}
		}

		internal static void QueueDestroy(Object obj, float delay) { destroys.Add(new KeyValuePair<Object, double>(obj, time + delay)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.go);
				foreach (Component c in go.components.ToList()) DestroyComponent(c);
				go.destroyed = true;
				if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
				all.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.go);
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.go.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		private static void DestroyComponent(Component c)
		{
			if (c is Behaviour b)
			{
				if (b.onEnabled) SetEnabledState(b, false);
				if (b is MonoBehaviour mb)
				{
					Scheduler.StopRoutines(mb, r => true);
					Scheduler.CancelInvokes(mb, null);
				}
				if (b.awoken) Send(b, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name + "/" + args), out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
			}
			methods[(type, name + "/" + args)] = m;
			return m;
		}

		internal static object Send(Object target, string message)
		{
			MethodInfo m = FindMethod(target.GetType(), message, 0);
			return m == null ? null : Execute(target, m, new object[0]);
		}

		internal static object CallMethod(Object target, string name, object arg)
		{
			MethodInfo m = arg == null ? FindMethod(target.GetType(), name, 0) : null;
			object[] args = new object[0];
			if (m == null)
			{
				m = FindMethod(target.GetType(), name, 1);
				args = new object[] { arg };
			}
			if (m == null)
			{
				Debug.LogError("Trying to call method " + target.GetType().Name + "." + name + " which does not exist");
				return null;
			}
			return Execute(target, m, args);
		}

		private static object Execute(Object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return null;
			}
		}

		internal static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Console.WriteLine(e); }
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, System.Collections.IEnumerator routine, string method)
		{
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			return Scheduler.Start(owner, routine, method);
		}
	}

	internal sealed class InlineScheduler : TaskScheduler
	{
		public static readonly InlineScheduler Instance = new InlineScheduler();
		protected override void QueueTask(Task task) { TryExecuteTask(task); }
		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) { return TryExecuteTask(task); }
		protected override IEnumerable<Task> GetScheduledTasks() { return new Task[0]; }
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.deltaTime; } }
		public static float time { get { return (float)Engine.time; } }
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
		public static float realtimeSinceStartup { get { return (float)Engine.realTime; } }
		public static float unscaledDeltaTime { get { return Engine.unscaledDeltaTime; } }
	}

	public static class Input
	{
		/// <summary>
		/// All three test one set. A key given to Engine.Press counts as pressed, held and released
		/// during exactly the next frame, unlike Unity, where these report separate moments of a
		/// key's life.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return Engine.keysNow.Contains(key); }
		public static bool GetKey(KeyCode key) { return Engine.keysNow.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return Engine.keysNow.Contains(key); }
	}

	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public static string loadedLevelName { get { return Engine.loadedLevelName; } }
		public static string persistentDataPath { get { return Engine.persistentDataPath; } }
		/// <summary>
		/// Always Android here, whatever the host, while Unity reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static NetworkReachability internetReachability
		{
			// Only the local-network value or NotReachable; the carrier-network value is never
			// reported here.
			get { return Device.Connected ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}
		/// <summary>
		/// The scene is rebuilt by the action registered in Engine.Scenes at the end of the current
		/// or next frame, after LateUpdate and timed destroys, instead of from a built scene as in
		/// Unity.
		/// </summary>
		public static void LoadLevel(string name) { Engine.RequestLevel(name); }
		/// <summary>
		/// Only prints the URL, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
		/// <summary>
		/// Only sets Engine.Quit, which stops Engine.Run, where Unity ends the player.
		/// </summary>
		public static void Quit() { Engine.Quit = true; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}
}
