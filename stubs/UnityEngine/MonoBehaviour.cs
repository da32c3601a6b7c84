// Stand-in of the Unity engine (not Unity itself): MonoBehaviour, coroutines, yield instructions and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// StartCoroutine, Invoke and the stop calls work through the shared World lists; some members
	/// hold less than Unity's do.
	/// </summary>
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int m_doneFrame;
		/// <summary>
		/// isDone turns true once Time.frameCount reaches m_doneFrame, unlike Unity, where it
		/// tracks the real loading work.
		/// </summary>
		public bool isDone { get { return Time.frameCount >= m_doneFrame; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		internal int m_resumeFrame;
		internal float m_resumeTime = -1;
		internal Coroutine m_waitFor;
		internal AsyncOperation m_waitOp;
		internal bool m_endOfFrame;
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> m_coroutines = new List<Coroutine>();

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_owner = this, m_routine = routine };
			c.m_stack.Push(routine);
			m_coroutines.Add(c);
			World.coroutines.Add(c);
			World.Resume(c);
			return c;
		}
		public void StopCoroutine(Coroutine c) { if (c != null) World.Stop(c); }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in m_coroutines.ToArray()) if (c.m_routine == routine) World.Stop(c);
		}
		public void StopAllCoroutines() { foreach (var c in m_coroutines.ToArray()) World.Stop(c); }

		public void Invoke(string methodName, float time)
		{
			World.invokes.Add(new World.Invocation { owner = this, method = methodName, time = Time.time + time });
		}
		public void CancelInvoke() { World.invokes.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { World.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	/// <summary>
	/// min and max are dropped here, while Unity's RangeAttribute keeps them as fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
