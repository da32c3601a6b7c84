/*
 * Drags a sprite with the mouse by polling input in Update. A press starts a drag only for the
 * topmost enabled SpriteDrag under the pointer; holding moves the target each frame, and release
 * ends the drag. It can send hover messages with the colliders under the target. On release it
 * either tweens the target back home or restores its home z, and each stage is reported through
 * the C# events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class SpriteDrag : MonoBehaviour
{
    public Transform dragTarget;
    /// <summary>
    /// A press over UI does not start the drag
    /// </summary>
    public bool dragCheckUGUI = true;
    /// <summary>
    /// The target's origin follows the pointer (plus dragOffset) instead of keeping where it was grabbed
    /// </summary>
    public bool isDragOriginPoint;
    public Vector2 dragOffset;
    /// <summary>
    /// Added to the target's z while dragged
    /// </summary>
    public float dragOffsetZ;
    /// <summary>
    /// Tween back home when dropped
    /// </summary>
    public bool backOnEnd;

    [Header("Hover")]
    public bool sendHoverEvent;
    public string onHoverMethodName;
    public string onHoverOutMethodName;

    public event Action<SpriteDrag> OnBeginDragAction;
    public event Action<SpriteDrag> OnDragAction;
    public event Action<SpriteDrag> OnEndDragAction;
    public event Action<SpriteDrag> OnTweenBackAction;

    bool m_isDragging;
    bool m_isHovering;
    /// <summary>
    /// The target's position minus the pointer's at the press. It is added back while moving unless
    /// isDragOriginPoint is set.
    /// </summary>
    Vector3 m_grabOffset;
    /// <summary>
    /// The local position and world z the target had before the drag.
    /// </summary>
    Vector3 m_homePos;
    float m_homeZ;
    Tweener m_backTween;

    void Awake()
    {
        if (dragTarget == null)
        {
            dragTarget = transform;
        }
    }

    void Update()
    {
        if (!m_isDragging && Input.GetMouseButtonDown(0))
        {
            if (dragCheckUGUI && EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return;

            // the press reaches the topmost SpriteDrag only: the nearest, and of equal z the one made last
            SpriteDrag top = null;
            foreach (var col in Physics2D.OverlapPointAll(MouseWorld()))
            {
                var drag = col.GetComponent<SpriteDrag>();
                if (drag != null && drag.enabled && (top == null || col.transform.position.z <= top.transform.position.z))
                {
                    top = drag;
                }
            }
            // Every SpriteDrag runs this check itself, so only the winner starts a drag and the
            // others fall through.
            if (top == this)
            {
                BeginDrag();
            }
        }

        if (!m_isDragging)
            return;

        if (Input.GetMouseButton(0))
        {
            MoveToMouse();
            if (OnDragAction != null)
                OnDragAction(this);

            if (sendHoverEvent)
            {
                SendHover();
            }
        }
        else
        {
            // Release is noticed on the first frame the button is up.
            EndDrag();
        }
    }

    Vector3 MouseWorld()
    {
        return Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    void BeginDrag()
    {
        // Grabbing during the tween back stops the tween and keeps the original home, so the next
        // drop still returns there.
        if (m_backTween != null)
        {
            m_backTween.Kill();
            m_backTween = null;
        }
        else
        {
            m_homePos = dragTarget.localPosition;
            m_homeZ = dragTarget.position.z;
        }

        m_isDragging = true;
        m_isHovering = false;
        m_grabOffset = dragTarget.position - MouseWorld();
        // Moves at once rather than waiting a frame. With isDragOriginPoint set, the target jumps
        // to the pointer.
        MoveToMouse();

        if (OnBeginDragAction != null)
            OnBeginDragAction(this);
    }

    void MoveToMouse()
    {
        Vector3 pos = MouseWorld() + (Vector3)dragOffset;
        if (!isDragOriginPoint)
        {
            pos += m_grabOffset;
        }
        // z comes from the home z, not the current z, so repeated moves do not add dragOffsetZ
        // again.
        pos.z = m_homeZ + dragOffsetZ;
        dragTarget.position = pos;
    }

    void SendHover()
    {
        var hovers = new List<Collider2D>();
        foreach (var col in Physics2D.OverlapPointAll(dragTarget.position))
        {
            // Leaves out this object's and the target's own colliders, so the sprite never hovers
            // over itself.
            if (col.transform != transform && col.transform != dragTarget)
            {
                hovers.Add(col);
            }
        }

        if (hovers.Count > 0)
        {
            m_isHovering = true;
            if (!string.IsNullOrEmpty(onHoverMethodName))
                SendMessage(onHoverMethodName, hovers.ToArray(), SendMessageOptions.DontRequireReceiver);
        }
        else if (m_isHovering)
        {
            // Hover-out is sent once, on the first frame that finds nothing.
            m_isHovering = false;
            if (!string.IsNullOrEmpty(onHoverOutMethodName))
                SendMessage(onHoverOutMethodName, SendMessageOptions.DontRequireReceiver);
        }
    }

    void EndDrag()
    {
        m_isDragging = false;
        m_isHovering = false;

        if (OnEndDragAction != null)
            OnEndDragAction(this);

        if (backOnEnd)
        {
            // Tweens localPosition over 0.3 s, which also brings back the home z.
            m_backTween = dragTarget.DOLocalMove(m_homePos, 0.3f);
            m_backTween.OnComplete(() =>
            {
                // Cleared on completion so that the next drag records a fresh home.
                m_backTween = null;
                if (OnTweenBackAction != null)
                    OnTweenBackAction(this);
            });
        }
        else
        {
            Vector3 pos = dragTarget.position;
            pos.z = m_homeZ;
            dragTarget.position = pos;
        }
    }
}
