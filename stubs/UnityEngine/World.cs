// Stand-in of the Unity engine (not Unity itself): the player loop. It keeps every object, calls the lifecycle
// methods by name (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), runs coroutines, invokes and
// the end-of-frame destroy queue, one frame per UnityHost.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class World
	{
		internal class Invocation { public MonoBehaviour owner; public string method; public float time; }

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static bool inFrame;
		internal static string pendingScene;
		static Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		internal static void Clear()
		{
			foreach (var go in objects) { go.m_destroyed = true; foreach (var c in go.m_components) c.m_destroyed = true; }
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			pendingScene = null;
		}

		internal static MethodInfo FindMethod(Type t, string name)
		{
			string key = t.FullName + ":" + name;
			MethodInfo m;
			if (s_methods.TryGetValue(key, out m)) return m;
			for (Type k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
			{
				m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) break;
			}
			s_methods[key] = m;
			return m;
		}

		internal static MethodInfo FindMessage(Type t, string name, object value)
		{
			for (Type k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
			{
				foreach (var m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					var ps = m.GetParameters();
					if (ps.Length == 0) return m;
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
				}
			}
			return null;
		}

		// a script's exception is logged as an error and the frame goes on, as in Unity
		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
		}

		/// <summary>
		/// Logs only the exception's type name and message, with no stack trace; Unity logs a
		/// script's uncaught exception together with its stack trace.
		/// </summary>
		internal static void LogException(Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message); }

		internal static void CallLifecycle(Behaviour b, string name)
		{
			if (!(b is MonoBehaviour)) return;
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null) return;
			object r = Call(b, m, null);
			if (r is IEnumerator && b.gameObject.activeInHierarchy) ((MonoBehaviour)b).StartCoroutine((IEnumerator)r);
		}

		internal static void OnAdded(Component c)
		{
			var b = c as Behaviour;
			if (b == null || !c.gameObject.activeInHierarchy) return;
			b.m_awoken = true;
			CallLifecycle(b, "Awake");
			if (b.m_enabled && !b.IsDestroyed() && b.gameObject.activeInHierarchy) CallLifecycle(b, "OnEnable");
		}

		internal static void ActivateNew(GameObject go)
		{
			RefreshActivation(go);
		}

		// brings the notified active state of go's subtree in line with activeInHierarchy
		internal static void RefreshActivation(GameObject go)
		{
			bool now = go.activeInHierarchy;
			if (go.m_activeNotified != now)
			{
				go.m_activeNotified = now;
				foreach (var c in go.m_components.ToArray())
				{
					var b = c as Behaviour;
					if (b == null || b.m_destroyed) continue;
					if (now)
					{
						if (!go.activeInHierarchy) break;
						if (!b.m_awoken) { b.m_awoken = true; CallLifecycle(b, "Awake"); }
						if (b.m_enabled && go.activeInHierarchy && !b.IsDestroyed()) CallLifecycle(b, "OnEnable");
					}
					else
					{
						if (b.m_awoken && b.m_enabled) CallLifecycle(b, "OnDisable");
						var mb = b as MonoBehaviour;
						if (mb != null) mb.StopAllCoroutines();
					}
				}
			}
			foreach (var child in go.transform.m_children.ToArray()) RefreshActivation(child.gameObject);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (var child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
				foreach (var c in go.m_components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
				go.m_destroyed = true;
				go.transform.m_destroyed = true;
				objects.Remove(go);
				return;
			}
			var comp = obj as Component;
			if (comp != null)
			{
				// Destroying a Transform here destroys its whole GameObject; Unity instead refuses
				// to destroy a Transform component, leaves the object as it was and logs an error
				// telling the caller to destroy the GameObject.
				if (comp is Transform) { DestroyNow(comp.gameObject); return; }
				var b = comp as Behaviour;
				if (b != null && b.m_awoken)
				{
					if (b.m_enabled && b.gameObject.activeInHierarchy) CallLifecycle(b, "OnDisable");
					CallLifecycle(b, "OnDestroy");
				}
				var mb = comp as MonoBehaviour;
				if (mb != null) { mb.StopAllCoroutines(); mb.CancelInvoke(); behaviours.Remove(mb); }
				comp.m_destroyed = true;
				comp.gameObject.m_components.Remove(comp);
				return;
			}
			obj.m_destroyed = true;
		}

		internal static void Stop(Coroutine c)
		{
			c.m_done = true;
			coroutines.Remove(c);
			if (c.m_owner != null) c.m_owner.m_coroutines.Remove(c);
		}

		// runs the coroutine until its next yield, then records what it waits for
		internal static void Resume(Coroutine c)
		{
			c.m_waitFor = null; c.m_waitOp = null; c.m_resumeTime = -1; c.m_endOfFrame = false;
			while (!c.m_done)
			{
				if (c.m_owner.IsDestroyed()) { Stop(c); return; }
				IEnumerator top = c.m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Stop(c); LogException(e); return; }
				if (c.m_done) return;
				if (!more)
				{
					c.m_stack.Pop();
					if (c.m_stack.Count == 0) { Stop(c); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.m_stack.Push((IEnumerator)y); continue; }
				c.m_resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds) c.m_resumeTime = Time.time + ((WaitForSeconds)y).m_seconds;
				else if (y is Coroutine) c.m_waitFor = (Coroutine)y;
				else if (y is AsyncOperation) c.m_waitOp = (AsyncOperation)y;
				else if (y is WaitForEndOfFrame) { c.m_endOfFrame = true; c.m_resumeFrame = Time.frameCount; }
				return;
			}
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.m_done || c.m_endOfFrame != endOfFrame || Time.frameCount < c.m_resumeFrame) return false;
			if (c.m_resumeTime >= 0 && Time.time < c.m_resumeTime) return false;
			if (c.m_waitFor != null && !c.m_waitFor.m_done) return false;
			if (c.m_waitOp != null && !c.m_waitOp.isDone) return false;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray()) if (Ready(c, endOfFrame)) Resume(c);
		}

		static bool Live(MonoBehaviour b) { return !b.IsDestroyed() && b.m_enabled && b.m_awoken && b.gameObject.activeInHierarchy; }

		internal static void Frame()
		{
			inFrame = true;
			try
			{
				foreach (var b in behaviours.ToArray())
					if (!b.m_started && Live(b)) { b.m_started = true; CallLifecycle(b, "Start"); }
				foreach (var b in behaviours.ToArray())
					if (b.m_started && Live(b)) CallLifecycle(b, "Update");
				RunCoroutines(false);
				foreach (var inv in invokes.ToArray())
				{
					if (inv.time > Time.time || !invokes.Contains(inv)) continue;
					invokes.Remove(inv);
					if (inv.owner.IsDestroyed() || !inv.owner.gameObject.activeInHierarchy) continue;
					MethodInfo m = FindMethod(inv.owner.GetType(), inv.method);
					if (m != null) Call(inv.owner, m, null);
				}
				foreach (var b in behaviours.ToArray())
					if (b.m_started && Live(b)) CallLifecycle(b, "LateUpdate");
				RunCoroutines(true);
			}
			finally { inFrame = false; }
			EndOfFrame();
		}

		internal static void EndOfFrame()
		{
			foreach (var d in destroyQueue.ToArray())
			{
				if (d.Value > Time.time) continue;
				destroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				SceneManagement.SceneManager.Build(scene);
			}
		}
	}
}
