// Stand-in of the Unity engine (not Unity itself): Transform and RectTransform hierarchy and positions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Positions, rotations and scales are kept local and turned into world values by walking up
	/// the parent chain. CopyFrom lets GameObject swap a Transform for a RectTransform in place.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal virtual void CopyFrom(Transform t)
		{
			m_gameObject = t.m_gameObject;
			m_parent = t.m_parent;
			m_children = t.m_children;
			CopyLocal(t);
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(t)] = this;
			foreach (var c in m_children) c.m_parent = this;
		}
		internal virtual void CopyLocal(Transform t)
		{
			m_localPosition = t.m_localPosition; m_localRotation = t.m_localRotation; m_localScale = t.m_localScale;
		}

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int i) { return m_children[i]; }
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			if (m_parent != null) m_parent.m_children.Remove(this);
			else gameObject.m_dontDestroy = false;
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			World.RefreshActivation(gameObject);
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		/// <summary>
		/// A root object has no sibling order here: SetSiblingIndex does nothing and
		/// GetSiblingIndex gives 0, while Unity orders root objects within the scene.
		/// </summary>
		public int GetSiblingIndex() { return m_parent == null ? 0 : m_parent.m_children.IndexOf(this); }
		public void SetSiblingIndex(int i)
		{
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Mathf.Clamp(i, 0, m_parent.m_children.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { if (m_parent != null) SetSiblingIndex(m_parent.m_children.Count); }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
			{
				Transform found = null;
				foreach (var c in t.m_children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? local : m_parent.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			Vector3 q = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
			return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (var t in Walk(includeInactive))
				foreach (var c in t.gameObject.m_components) if (!c.m_destroyed && c is T) return (T)(object)c;
			return default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			foreach (var t in Walk(includeInactive))
				foreach (var c in t.gameObject.m_components) if (!c.m_destroyed && c is T) list.Add((T)(object)c);
			return list.ToArray();
		}
		/// <summary>
		/// Inactive objects on the way up are searched too, whereas Unity's GetComponentInParent
		/// skips them by default.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
		internal IEnumerable<Transform> Walk(bool includeInactive)
		{
			if (!includeInactive && !gameObject.activeInHierarchy) yield break;
			yield return this;
			foreach (var c in m_children.ToArray())
				foreach (var t in c.Walk(includeInactive)) yield return t;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// anchorMin and anchorMax are only stored and copied, and nothing here reads them, unlike
		/// Unity, where they place the rectangle against its parent.
		/// </summary>
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);

		internal override void CopyLocal(Transform t)
		{
			base.CopyLocal(t);
			var r = t as RectTransform;
			if (r == null) return;
			anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta;
		}

		// anchors are taken as meeting at the parent's centre: the anchored position is the local position
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { Vector2 max = offsetMax; SetOffsets(value, max); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { Vector2 min = offsetMin; SetOffsets(min, value); }
		}
		void SetOffsets(Vector2 min, Vector2 max)
		{
			sizeDelta = max - min;
			anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
		}
	}
}
