// Stand-in of the Unity engine (not Unity itself): Object, GameObject, Component, Behaviour and the copying that
// Instantiate does, as the game's scripts rely on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Instantiate copies a GameObject tree in three passes. CopyTree builds the new objects and
	/// components and maps each original to its copy. CopyFields then fills the component fields
	/// through CopyValue, which re-points references found in that map. Last, the transforms take
	/// their local values before the copy is placed and handed to World. Destroy and the Find calls
	/// work over World's shared lists, and a destroyed object compares equal to null, as in Unity.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int s_nextId = 1;
		internal bool m_destroyed;
		internal bool m_asset;   // loaded from Resources: not destroyed but on request
		internal int m_id = s_nextId++;
		string m_name = "";
		public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }

		internal virtual bool IsDestroyed() { return m_destroyed; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.IsDestroyed(); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && IsNull(this)); }
		public override int GetHashCode() { return m_id; }
		/// <summary>
		/// The short type name is used, where Unity's ToString shows the full one, as in "Cube
		/// (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>
		/// MemberwiseClone is shallow, so a list or array field ends up shared by the original and
		/// the copy, whereas Unity's Instantiate gives the copy its own serialized data.
		/// </summary>
		protected internal virtual Object CloneAsset() { var o = (Object)MemberwiseClone(); o.m_id = s_nextId++; o.m_asset = false; return o; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, false, position, rotation);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, false, position, rotation);
		}
		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, false, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			World.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			GameObject go = GameObjectOf(obj);
			if (!allowDestroyingAssets && !ReferenceEquals(obj, null) && (go != null ? go.transform.root.gameObject.m_asset : obj.m_asset))
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			else World.DestroyNow(obj);
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = GameObjectOf(target);
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}
		internal static GameObject GameObjectOf(Object o) { return o as GameObject ?? (o is Component ? ((Component)o).gameObject : null); }
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var c in FindObjectsOfType<T>()) return c;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (var go in World.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T) list.Add(go as T);
				foreach (var c in go.m_components) if (c is T && !c.m_destroyed) list.Add(c as T);
			}
			return list.ToArray();
		}
	}

	public class GameObject : Object
	{
		internal Transform m_transform;
		internal List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_activeNotified;
		internal bool m_dontDestroy;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool ui = Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t));
			m_transform = ui ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			World.objects.Add(this);
			m_activeNotified = true;
			foreach (var t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get { return !m_destroyed && m_activeSelf && (m_transform.m_parent == null ? !m_asset : m_transform.m_parent.gameObject.activeInHierarchy); }
		}
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws for a tag not
		/// defined in the project.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		public int layer;

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			World.RefreshActivation(this);
		}

		public Component AddComponent(Type type)
		{
			if (typeof(RectTransform).IsAssignableFrom(type)) { MakeRectTransform(); return m_transform; }
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Serialization.ApplyDefaults(c);
			if (c is UI.Graphic || c is UI.Selectable || c is Canvas) MakeRectTransform();
			World.OnAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal void Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour) World.behaviours.Add((MonoBehaviour)c);
		}

		internal void MakeRectTransform()
		{
			if (m_transform is RectTransform) return;
			var rt = new RectTransform();
			rt.CopyFrom(m_transform);
			m_components[m_components.IndexOf(m_transform)] = rt;
			m_transform.m_destroyed = true;
			m_transform = rt;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in m_components) if (!c.m_destroyed && c is T) list.Add((T)(object)c);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_transform.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_transform.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_transform.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (var c in m_components.ToArray())
				{
					if (!(c is MonoBehaviour) || c.m_destroyed) continue;
					MethodInfo m = World.FindMessage(c.GetType(), methodName, value);
					if (m == null) continue;
					received = true;
					World.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			if (name.StartsWith("/"))
			{
				string[] parts = name.Substring(1).Split('/');
				foreach (var go in World.objects)
				{
					if (go.m_transform.m_parent != null || go.name != parts[0] || !go.activeInHierarchy) continue;
					Transform t = parts.Length > 1 ? go.transform.Find(string.Join("/", parts, 1, parts.Length - 1)) : go.transform;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			if (name.Contains("/"))
			{
				foreach (var go in World.objects)
				{
					if (!go.activeInHierarchy) continue;
					Transform t = go.transform.Find(name);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (var go in World.objects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag)
		{
			// An undefined tag simply finds nothing here, whereas Unity throws for it.
			foreach (var go in World.objects) if (go.m_tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject == null ? null : m_gameObject.m_transform; } }
		public override string name { get { return m_gameObject == null ? base.name : m_gameObject.name; } set { if (m_gameObject != null) m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		internal override bool IsDestroyed() { return m_destroyed || (m_gameObject != null && m_gameObject.m_destroyed); }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool m_awoken;
		internal bool m_started;
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_awoken && m_gameObject != null && m_gameObject.activeInHierarchy)
					World.CallLifecycle(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}

	// Unity's serializer leaves a script's public / [SerializeField] fields non-null; Instantiate copies them.
	static class Serialization
	{
		internal static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || !IsSerializedType(f.FieldType)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		// the types Unity serializes (a Dictionary, a delegate or an interface is not): values, strings, objects,
		// UnityEvents, [Serializable] classes, and arrays and lists of them
		static bool IsSerializedType(Type t)
		{
			if (t.IsArray) t = t.GetElementType();
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
			// A custom struct without [Serializable], a nested List<List<int>> and a
			// multidimensional int[,] all pass here, because List<int> counts as a serializable
			// class and an array check looks only at the element type. Unity serializes none of
			// these.
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| typeof(Events.UnityEventBase).IsAssignableFrom(t) || IsSerializableClass(t);
		}

		internal static IEnumerable<FieldInfo> Fields(Type t, Type stop)
		{
			for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		internal static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t)
				&& !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray
				&& !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && t.Namespace != null && t.Namespace.StartsWith("System"))
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		internal static void ApplyDefaults(object o, int depth = 0)
		{
			if (depth > 7 || !(o is MonoBehaviour || depth > 0)) return;
			foreach (var f in Fields(o.GetType(), typeof(MonoBehaviour)))
			{
				if (!IsSerializedField(f) || f.GetValue(o) != null) continue;
				Type t = f.FieldType;
				object v = null;
				if (t == typeof(string)) v = "";
				else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
				else if (typeof(Events.UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) v = Activator.CreateInstance(t);
				else if (IsSerializableClass(t) && !t.IsGenericType) { v = Activator.CreateInstance(t, true); ApplyDefaults(v, depth + 1); }
				if (v != null) f.SetValue(o, v);
			}
		}
	}

	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = Object.GameObjectOf(original);
			if (srcGo == null) return original.CloneAsset();

			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(srcGo, map);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			foreach (var pair in map)
				if (pair.Key is Transform) ((Transform)pair.Value).CopyLocal((Transform)pair.Key);

			copy.name = srcGo.name + "(Clone)";
			copy.m_dontDestroy = false;
			copy.m_asset = false;
			if (parent != null) copy.transform.SetParent(parent, worldStays);
			if (pos.HasValue) copy.transform.position = pos.Value;
			if (rot.HasValue) copy.transform.rotation = rot.Value;
			World.ActivateNew(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.m_transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			World.objects.Remove(go);
			World.objects.Add(go);
			go.m_activeSelf = src.m_activeSelf;
			go.m_activeNotified = false;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			map[src.m_transform] = go.m_transform;
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(nc);
				if (c is Behaviour) ((Behaviour)nc).m_enabled = ((Behaviour)c).m_enabled;
				map[c] = nc;
			}
			foreach (var child in src.m_transform.m_children.ToArray())
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.m_transform.m_parent = go.m_transform;
				go.m_transform.m_children.Add(cc.m_transform);
			}
			return go;
		}

		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			bool engine = false;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				engine = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsStatic) continue;
					if (!engine && !Serialization.IsSerializedField(f)) continue;
					if (engine && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
			}
		}

		internal static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || depth > 7) return v;
			if (v is Object)
			{
				Object o;
				return map.TryGetValue((Object)v, out o) ? o : v;
			}
			Type t = v.GetType();
			// A struct comes back as the same boxed value, so a list or array held inside a
			// [Serializable] struct stays shared with the original, while Unity's Instantiate
			// gives the copy its own.
			if (t.IsValueType || v is string) return v;
			if (t.IsArray)
			{
				var a = (Array)v;
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (var e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
				return list;
			}
			if (v is Events.UnityEventBase) return ((Events.UnityEventBase)v).CopyWith(map);
			if (Serialization.IsSerializableClass(t))
			{
				object n = Activator.CreateInstance(t, true);
				foreach (var f in Serialization.Fields(t, null))
					if (Serialization.IsSerializedField(f)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}
