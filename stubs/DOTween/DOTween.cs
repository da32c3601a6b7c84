// Stand-in of DOTween (DG.Tweening), not the vendor's code: a small tween engine with the members the game calls,
// driven by the engine stand-in's frames through a hidden updater object kept across scenes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only these ten eases exist here; DOTween has many more, such as the Bounce and Elastic
	/// families.
	/// </summary>
	public enum Ease { Linear, InSine, OutSine, InOutSine, OutQuad, InQuart, OutQuart, InBack, OutBack, InOutBack }
	public enum LoopType { Restart, Yoyo }
	/// <summary>
	/// Only linear paths exist here; DOTween also offers curved CatmullRom paths.
	/// </summary>
	public enum PathType { Linear }
	public enum PathMode { Full3D }
	/// <summary>
	/// Only Fast exists here; DOTween also has modes such as FastBeyond360 and LocalAxisAdd.
	/// </summary>
	public enum RotateMode { Fast }

	public abstract class Tween
	{
		internal object m_target;
		internal float m_duration;
		internal float m_delay;
		internal int m_loops = 1;
		internal LoopType m_loopType = LoopType.Restart;
		internal Ease m_ease = Ease.OutQuad;
		internal TweenCallback m_onComplete;
		internal bool m_playing = true;
		internal bool m_active = true;
		internal bool m_complete;
		internal bool m_nested;
		internal bool m_started;
		internal float m_elapsed;
		float m_waited;

		internal float fullDuration { get { return m_loops < 0 ? float.PositiveInfinity : m_duration * m_loops; } }

		// time: position inside one cycle, 0..m_duration
		internal abstract void Apply(float time);
		internal virtual void Rewind() { }

		internal void Update(float dt)
		{
			if (m_waited < m_delay)
			{
				m_waited += dt;
				if (m_waited < m_delay) return;
				dt = m_waited - m_delay;
			}
			Goto(m_elapsed + dt);
			if (m_active && m_elapsed >= fullDuration)
			{
				m_complete = true;
				if (m_onComplete != null) Call(m_onComplete);
				this.Kill();
			}
		}

		internal void Goto(float e)
		{
			m_started = true;
			if (m_duration <= 0f)
			{
				m_elapsed = 0f;
				Apply(0f);
				return;
			}
			if (e > fullDuration) e = fullDuration;
			int from = Cycle(m_elapsed), to = Cycle(e);
			for (int c = from; c < to && m_active; c++)
			{
				ApplyCycle(c, m_duration);
				if (m_loopType == LoopType.Restart) Rewind();
			}
			for (int c = from; c > to && m_active; c--) ApplyCycle(c, 0f);
			ApplyCycle(to, e - to * m_duration);
			m_elapsed = e;
		}

		// safe mode: a callback's exception is logged and the tween goes on
		internal static void Call(TweenCallback callback)
		{
			try { callback(); }
			catch (Exception e) { World.LogException(e); }
		}

		int Cycle(float e)
		{
			int c = (int)(e / m_duration);
			return m_loops >= 0 && c >= m_loops ? m_loops - 1 : c;
		}

		void ApplyCycle(int cycle, float t)
		{
			Apply(m_loopType == LoopType.Yoyo && (cycle & 1) == 1 ? m_duration - t : t);
		}

		internal static float Evaluate(Ease ease, float t)
		{
			const float s = 1.70158f;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.InQuart: return t * t * t * t;
				case Ease.OutQuart: t = 1f - t; return 1f - t * t * t * t;
				case Ease.InBack: return t * t * ((s + 1f) * t - s);
				case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
				case Ease.InOutBack:
					const float s2 = s * 1.525f;
					t *= 2f;
					if (t < 1f) return 0.5f * (t * t * ((s2 + 1f) * t - s2));
					t -= 2f;
					return 0.5f * (t * t * ((s2 + 1f) * t + s2) + 2f);
				default: return t * (2f - t); // OutQuad, DOTween's default ease
			}
		}
	}

	public class Tweener : Tween
	{
		Action m_capture;
		Action<float> m_set;
		bool m_captured;

		// capture reads the start value when the tween first runs; set gets the eased fraction 0..1
		internal Tweener(object target, float duration, Action capture, Action<float> set)
		{
			m_target = target;
			m_duration = duration;
			m_capture = capture;
			m_set = set;
		}

		internal override void Apply(float time)
		{
			if (!m_captured)
			{
				m_captured = true;
				m_capture();
			}
			m_set(m_duration > 0f ? Evaluate(m_ease, time / m_duration) : 1f);
		}
	}

	public sealed class Sequence : Tween
	{
		class Item
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
		}

		List<Item> m_items = new List<Item>();
		float m_lastAt;
		float m_pos;
		bool m_fresh = true;

		internal Sequence() { m_ease = Ease.Linear; }

		public Sequence Append(Tween t)
		{
			m_lastAt = m_duration;
			return Insert(m_lastAt, t);
		}

		public Sequence Join(Tween t) { return Insert(m_lastAt, t); }

		public Sequence AppendInterval(float interval)
		{
			m_duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			m_items.Add(new Item { at = m_duration, callback = callback });
			return this;
		}

		Sequence Insert(float at, Tween t)
		{
			t.m_nested = true;
			m_items.Add(new Item { at = at, tween = t });
			m_duration = Math.Max(m_duration, at + t.m_delay + t.fullDuration);
			return this;
		}

		internal override void Apply(float time)
		{
			float p0 = m_pos;
			bool fresh = m_fresh;
			m_pos = time;
			m_fresh = false;
			if (time >= p0)
			{
				for (int i = 0; i < m_items.Count && m_active; i++)
				{
					Item it = m_items[i];
					if (it.tween != null) Move(it, time);
					else if ((it.at > p0 || fresh) && it.at <= time) Call(it.callback);
				}
			}
			else
			{
				for (int i = m_items.Count - 1; i >= 0 && m_active; i--)
				{
					Item it = m_items[i];
					if (it.tween != null) Move(it, time);
					else if (it.at >= time && it.at < p0) Call(it.callback);
				}
			}
		}

		void Move(Item it, float time)
		{
			Tween t = it.tween;
			if (time < it.at && !t.m_started) return;
			float local = Math.Min(Math.Max(time - it.at - t.m_delay, 0f), t.fullDuration);
			if (t.m_started && local == t.m_elapsed) return;
			t.Goto(local);
		}

		internal override void Rewind()
		{
			for (int i = m_items.Count - 1; i >= 0; i--)
			{
				Tween t = m_items[i].tween;
				if (t != null && t.m_started) t.Goto(0f);
			}
			m_pos = 0f;
			m_fresh = true;
		}
	}

	public static class DOTween
	{
		static TweenUpdater s_updater;

		public static Sequence Sequence() { return Add(new Sequence()); }

		internal static T Add<T>(T t) where T : Tween
		{
			if (s_updater == null)
			{
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_updater = go.AddComponent<TweenUpdater>();
			}
			s_updater.m_tweens.Add(t);
			return t;
		}

		internal static int KillTarget(object target)
		{
			if (s_updater == null) return 0;
			int n = 0;
			foreach (Tween t in s_updater.m_tweens)
			{
				if (t.m_active && !t.m_nested && t.m_target == target)
				{
					t.Kill();
					n++;
				}
			}
			return n;
		}
	}

	class TweenUpdater : MonoBehaviour
	{
		internal List<Tween> m_tweens = new List<Tween>();

		void Update()
		{
			foreach (Tween t in m_tweens.ToArray())
			{
				if (!t.m_active || t.m_nested || !t.m_playing) continue;
				UnityEngine.Object target = t.m_target as UnityEngine.Object;
				if (!ReferenceEquals(target, null) && target == null) t.Kill(); // target destroyed
				else t.Update(Time.deltaTime);
			}
			m_tweens.RemoveAll(t => !t.m_active || t.m_nested);
		}
	}

	sealed class TweenWait : CustomYieldInstruction
	{
		Tween m_tween;
		public TweenWait(Tween t) { m_tween = t; }
		public override bool keepWaiting { get { return m_tween.m_active && !m_tween.m_complete; } }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_delay = delay; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { return t.SetLoops(loops, LoopType.Restart); }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.m_loops = loops;
			t.m_loopType = loopType;
			return t;
		}
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onComplete = action; return t; }
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween { t.m_playing = true; return t; }
		public static T Pause<T>(this T t) where T : Tween { t.m_playing = false; return t; }
		/// <summary>
		/// Kill takes no complete argument here; in DOTween, Kill(true) first jumps the tween to
		/// its end.
		/// </summary>
		public static void Kill(this Tween t) { t.m_active = false; }
		public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new TweenWait(t); }
	}

	public static class ShortcutExtensions
	{
		static Tweener To(object target, float duration, Action capture, Action<float> set)
		{
			return DOTween.Add(new Tweener(target, duration, capture, set));
		}

		// one float, read when the tween starts and eased towards endValue
		static Tweener To(object target, float duration, float endValue, Func<float> get, Action<float> set)
		{
			float from = 0f;
			return To(target, duration, () => from = get(), f => set(from + (endValue - from) * f));
		}

		// the game only calls it with complete false: the tweens stop where they are
		public static int DOKill(this Component target, bool complete = false) { return DOTween.KillTarget(target); }

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero;
			return To(target, duration, () => from = target.localScale, f => target.localScale = from + (endValue - from) * f);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero;
			return To(target, duration, () => from = target.position, f => target.position = from + (endValue - from) * f);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero;
			return To(target, duration, () => from = target.localPosition, f => target.localPosition = from + (endValue - from) * f);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z));
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z));
		}

		// Fast: each axis turns the short way round
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			Vector3 from = Vector3.zero, turn = Vector3.zero;
			return To(target, duration, () =>
			{
				from = target.eulerAngles;
				turn = new Vector3(ShortTurn(endValue.x - from.x), ShortTurn(endValue.y - from.y), ShortTurn(endValue.z - from.z));
			}, f => target.rotation = Quaternion.Euler(from + turn * f));
		}

		static float ShortTurn(float d)
		{
			d %= 360f;
			if (d > 180f) d -= 360f;
			else if (d < -180f) d += 360f;
			return d;
		}

		// moves from the current position through the waypoints at an even speed
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			Vector3[] points = null;
			float[] lengths = null;
			return To(target, duration, () =>
			{
				points = new Vector3[path.Length + 1];
				points[0] = target.position;
				path.CopyTo(points, 1);
				lengths = new float[points.Length];
				for (int i = 1; i < points.Length; i++) lengths[i] = lengths[i - 1] + (points[i] - points[i - 1]).magnitude;
			}, f =>
			{
				float d = f * lengths[lengths.Length - 1];
				int i = 1;
				while (i < points.Length - 1 && lengths[i] < d) i++;
				float seg = lengths[i] - lengths[i - 1];
				target.position = seg > 0f ? points[i - 1] + (points[i] - points[i - 1]) * ((d - lengths[i - 1]) / seg) : points[i];
			});
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			Vector2 from = Vector2.zero;
			return To(target, duration, () => from = target.anchoredPosition, f => target.anchoredPosition = from + (endValue - from) * f);
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y));
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y));
		}

		// numJumps arcs of height jumpPower while moving to endValue
		public static Sequence DOJumpAnchorPos(this RectTransform target, Vector2 endValue, float jumpPower, int numJumps, float duration)
		{
			Vector2 from = Vector2.zero;
			Tweener jump = To(target, duration, () => from = target.anchoredPosition, f =>
			{
				float j = f * numJumps;
				j -= (int)j;
				target.anchoredPosition = from + (endValue - from) * f + new Vector2(0f, jumpPower * 4f * j * (1f - j));
			}).SetEase(Ease.Linear);
			Sequence s = DOTween.Sequence().Append(jump);
			s.m_target = target;
			return s;
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a));
		}

		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a));
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			Color from = Color.white;
			return To(target, duration, () => from = target.color, f => target.color = from + (endValue - from) * f);
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.fillAmount, v => target.fillAmount = v);
		}

		public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v);
		}

		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
		{
			return To(target, duration, endValue, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v);
		}
	}
}
