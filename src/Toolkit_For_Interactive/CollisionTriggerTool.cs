/*
 * While the tool is dragged, finds which of its listed colliders lies under the drag's trigger
 * point, or under the dragged target if there is none. It raises the hover, hover-out and end
 * events. The collider found stays in currentCollider until the point leaves it or the drag ends.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class CollisionTriggerTool : BaseTool
{
    [Serializable]
    public class ToolEvent : UnityEvent<CollisionTriggerTool> { }

    [Space]
    [Header("Collision Trigger Tool")]
    public Collider2D[] colliders;

    public ToolEvent onHoverEvent = new ToolEvent();
    public UnityEvent onHoverOutEvent = new UnityEvent();
    public ToolEvent onEndEvent = new ToolEvent();

    Collider2D m_currentCollider;

    public Collider2D currentCollider
    {
        get { return m_currentCollider; }
    }

    public UGUIDrag drager
    {
        get { return m_drag; }
    }

    public void SetDragEnable(bool enable)
    {
        m_drag.enabled = enable;
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragTool(drag, eventData);

        // triggerPos lets the tested point differ from the object that moves.
        var targetTrans = drag.triggerPos != null ? drag.triggerPos : drag.dragTarget;
        Collider2D hit = null;
        foreach (var col in Physics2D.OverlapPointAll(targetTrans.position))
        {
            // Only listed colliders count, and the first one found in the overlap results wins.
            if (Array.IndexOf(colliders, col) >= 0)
            {
                hit = col;
                break;
            }
        }

        if (hit)
        {
            m_currentCollider = hit;
            // Raised on every drag move while over a collider, not only on entering it.
            onHoverEvent.Invoke(this);
        }
        else if (m_currentCollider)
        {
            HoverOut();
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolEnd(drag, eventData);

        if (m_currentCollider)
        {
            HoverOut();
        }
        onEndEvent.Invoke(this);
        m_OnToolEnd.Invoke();
    }

    void HoverOut()
    {
        m_currentCollider = null;
        onHoverOutEvent.Invoke();
    }
}
