/*
 * Moves dragTarget with the pointer during an EventSystem drag and can tween it back to its Start
 * position afterwards. OnBeginDrag kills any running return tween and stores the grab offset,
 * OnDrag puts the target at pointer plus offset, and OnEndDrag raises its event before calling
 * BackPosition when backOnEnd is set. Every drag step is skipped while the component is inactive
 * or disabled.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UGUIDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Transform dragTarget;
    /// <summary>
    /// The point that touches things (the tip of the tool); dragTarget when not set
    /// </summary>
    public Transform triggerPos;
    /// <summary>
    /// Tween back home when dropped
    /// </summary>
    public bool backOnEnd;

    public event Action<UGUIDrag, PointerEventData> OnBeginDragAction;
    public event Action<UGUIDrag, PointerEventData> OnDragAction;
    public event Action<UGUIDrag, PointerEventData> OnEndDragAction;
    public event Action<UGUIDrag> OnTweenOverAction;

    Vector3 m_homePos;
    Vector3 m_offset;
    Tweener m_backTween;

    void Awake()
    {
        if (dragTarget == null)
        {
            dragTarget = transform;
        }
    }

    void Start()
    {
        // Home is a local position, read after Awake has filled dragTarget, so it moves with the
        // parent.
        m_homePos = dragTarget.localPosition;
    }

    Vector3 PointerWorld(PointerEventData eventData)
    {
        Vector3 pos = Camera.main.ScreenToWorldPoint(eventData.position);
        // The pointer position has no depth, so the target keeps its own z.
        pos.z = dragTarget.position.z;
        return pos;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!isActiveAndEnabled)
            return;
        if (m_backTween != null)
        {
            m_backTween.Kill();
            m_backTween = null;
        }
        // Example: a target at (2,1) and a pointer at (1.5,1) give an offset of (0.5,0), so the
        // first OnDrag does not snap the target's centre to the pointer.
        m_offset = dragTarget.position - PointerWorld(eventData);

        if (OnBeginDragAction != null)
            OnBeginDragAction(this, eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isActiveAndEnabled)
            return;
        dragTarget.position = PointerWorld(eventData) + m_offset;

        if (OnDragAction != null)
            OnDragAction(this, eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isActiveAndEnabled)
            return;
        if (OnEndDragAction != null)
            OnEndDragAction(this, eventData);

        if (backOnEnd)
        {
            BackPosition();
        }
    }

    public void BackPosition()
    {
        if (m_backTween != null)
        {
            m_backTween.Kill();
        }
        m_backTween = dragTarget.DOLocalMove(m_homePos, 0.3f);
        m_backTween.OnComplete(() =>
        {
            m_backTween = null;
            if (OnTweenOverAction != null)
                OnTweenOverAction(this);
        });
    }
}
