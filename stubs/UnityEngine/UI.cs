// Stand-in of the Unity engine (not Unity itself): UnityEngine.Events, UnityEngine.EventSystems and
// UnityEngine.UI as the game's scripts call them. Nothing is drawn: a graphic only holds what it would show.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	/// <summary>
	/// Events, pointer handling and UI graphics only hold state and call listeners here.
	/// Instantiate copies an event through CopyWith, and geometry tests go through
	/// RectTransformUtility.
	/// </summary>
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<Delegate> m_calls = new List<Delegate>();
		public void RemoveAllListeners() { m_calls.Clear(); }
		protected void AddCall(Delegate d) { if (d != null) m_calls.Add(d); }
		protected void RemoveCall(Delegate d) { m_calls.Remove(d); }
		protected void InvokeAll(object[] args)
		{
			foreach (var d in m_calls.ToArray()) d.DynamicInvoke(args);
		}
		// Instantiate keeps the listeners that point at objects (as persistent ones would be),
		// re-pointed into the copy; closures are not copied
		internal UnityEventBase CopyWith(Dictionary<Object, Object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var d in m_calls)
			{
				var target = d.Target as Object;
				if (ReferenceEquals(target, null)) continue;
				Object mapped;
				copy.m_calls.Add(map.TryGetValue(target, out mapped) ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d);
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { foreach (var d in m_calls.ToArray()) ((UnityAction)d)(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0) { foreach (var d in m_calls.ToArray()) ((UnityAction<T0>)d)(arg0); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (var d in m_calls.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public Vector2 delta;
		public bool dragging;
		public Camera pressEventCamera;
		/// <summary>
		/// The event system argument is dropped, whereas Unity's BaseEventData keeps it.
		/// </summary>
		public PointerEventData(EventSystem eventSystem) { }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }
		// true when the mouse is over an active UI graphic that takes raycasts
		public bool IsPointerOverGameObject()
		{
			foreach (var g in FindObjectsOfType<UI.Graphic>())
			{
				if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
				var canvas = g.GetComponentInParent<Canvas>();
				if (RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, Input.mousePosition, canvas != null ? canvas.worldCamera : null))
					return true;
			}
			return false;
		}
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// cam null: the canvas is an overlay, world space is screen space
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
			// Success is always reported, while Unity returns false when the screen ray misses the
			// rectangle's plane.
			return true;
		}
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world;
			ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world);
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
		{
			Vector2 local;
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
			return rect.rect.Contains(local);
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public virtual void SetNativeSize() { }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		float m_fillAmount = 1f;
		public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
		public override void SetNativeSize()
		{
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class RawImage : Graphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0, 0, 1, 1);
		public override void SetNativeSize()
		{
			if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
		}
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>
		/// Any click invokes onClick here, whereas Unity's Button reacts only to the left mouse
		/// button.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool m_isOn;
		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value) return;
				m_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
		public void OnPointerClick(PointerEventData eventData)
		{
			if (!interactable || !isActiveAndEnabled) return;
			isOn = !isOn;
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		Vector2 m_normalized;
		public Vector2 normalizedPosition
		{
			// The stored value is returned as last set, while Unity works it out from where the
			// content actually sits, so moving content directly leaves this unchanged.
			get { return m_normalized; }
			set
			{
				m_normalized = value;
				var view = (RectTransform)transform;
				if (content != null)
				{
					Vector2 free = content.sizeDelta - view.sizeDelta;
					content.anchoredPosition = new Vector2(free.x > 0 ? -free.x * (value.x - 0.5f) : 0, free.y > 0 ? -free.y * (value.y - 0.5f) : 0);
				}
			}
		}
		public float horizontalNormalizedPosition { get { return m_normalized.x; } set { normalizedPosition = new Vector2(value, m_normalized.y); } }
		public float verticalNormalizedPosition { get { return m_normalized.y; } set { normalizedPosition = new Vector2(m_normalized.x, value); } }
	}
}
