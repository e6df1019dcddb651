// Stand-in for the Unity engine: coroutines, Invoke, and Instantiate's copy of an object tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal object wait;
		internal int yieldFrame;
		internal double until;
	}

	internal static class Scheduler
	{
		private sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public float rate;
		}

		private static readonly List<Coroutine> routines = new List<Coroutine>();
		private static readonly List<Invocation> invokes = new List<Invocation>();

		public static void Clear()
		{
			routines.Clear();
			invokes.Clear();
		}

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine, method = method };
			routines.Add(co);
			Step(co);
			return co;
		}

		public static void Run()
		{
			foreach (Invocation inv in invokes.ToList())
			{
				if (inv.due > Engine.time + 1e-5 || !invokes.Contains(inv)) continue;
				if (inv.rate < 0) invokes.Remove(inv);
				else inv.due += inv.rate;
				if (!inv.owner.destroyed) Engine.CallMethod(inv.owner, inv.method, null);
			}
			foreach (Coroutine co in routines.ToList())
			{
				if (!co.done && Ready(co)) Step(co);
			}
			routines.RemoveAll(co => co.done);
		}

		private static bool Ready(Coroutine co)
		{
			if (co.wait is WaitForSeconds) return Engine.time >= co.until - 1e-5;
			if (co.wait is WWW www) return www.isDone;
			if (co.wait is Coroutine inner) return inner.done;
			// A yielded value that is not a WaitForSeconds, WWW or Coroutine, and not an
			// IEnumerator (which Step starts as its own Coroutine), resumes on the next frame.
			// This stub therefore does not wait on anything else, for example an AsyncOperation,
			// which Unity waits on until it is done.
			return Engine.frameCount > co.yieldFrame;
		}

		private static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				more = false;
			}
			if (!more || co.done)
			{
				co.done = true;
				foreach (Coroutine waiting in routines.Where(r => r.wait == co && !r.done).ToList()) Step(waiting);
				return;
			}
			co.wait = co.routine.Current;
			co.yieldFrame = Engine.frameCount;
			if (co.wait is WaitForSeconds w) co.until = Engine.time + w.seconds;
			else if (co.wait is IEnumerator nested) co.wait = Engine.StartRoutine(co.owner, nested, null);
		}

		public static void StopRoutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in routines.Where(r => r.owner == (object)owner && which(r))) co.done = true;
		}

		public static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
		{
			invokes.Add(new Invocation { owner = owner, method = method, due = Engine.time + delay, rate = rate });
		}

		public static void CancelInvokes(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}

		public static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
		}
	}

	internal static class Cloner
	{
		public static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).go;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
			{
				if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
			}
			if (copy.activeInHierarchy) Engine.ActiveChanged(copy, true);
			return map[original];
		}

		private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.activeSelfFlag = false;
			copy.layer = source.layer;
			Transform st = source.transform, ct = copy.transform;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			map[source] = copy;
			map[st] = ct;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component cc = (Component)c.ShallowCopy();
				cc.destroyed = false;
				if (cc is Behaviour b) b.awoken = b.started = b.onEnabled = false;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in st.children)
			{
				GameObject cg = CopyTree(child.go, map);
				cg.transform.parentT = ct;
				ct.children.Add(cg.transform);
			}
			copy.activeSelfFlag = source.activeSelfFlag;
			return copy;
		}

		private static void Remap(Component c, Dictionary<Object, Object> map)
		{
			// Only fields that hold an Object directly, an array or a List<> are pointed at the
			// copies. References held inside other objects, such as a serializable class stored in
			// a field, keep pointing at the original, whereas Unity remaps those too.
			for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = f.GetValue(c);
					if (value is Object o)
					{
						Object mapped;
						if (map.TryGetValue(o, out mapped)) f.SetValue(c, mapped);
					}
					else if (value is Array array)
					{
						Array copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++) copy.SetValue(Map(copy.GetValue(i), map), i);
						f.SetValue(c, copy);
					}
					else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
					{
						IList copy = (IList)Activator.CreateInstance(value.GetType());
						foreach (object item in list) copy.Add(Map(item, map));
						f.SetValue(c, copy);
					}
				}
			}
		}

		private static object Map(object item, Dictionary<Object, Object> map)
		{
			Object mapped;
			return item is Object o && map.TryGetValue(o, out mapped) ? mapped : item;
		}
	}
}
