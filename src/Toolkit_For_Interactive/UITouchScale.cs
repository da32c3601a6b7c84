using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// Press feedback: the object grows a little while pressed and goes back to its own scale when let go.
/// </summary>
public class UITouchScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public float pressScale = 1.1f;
    public float duration = 0.1f;

    Vector3 m_scale;
    Tweener m_tween;

    void Awake()
    {
        m_scale = transform.localScale;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enabled)
            return;
        ScaleTo(m_scale * pressScale);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (m_tween != null)
            ScaleTo(m_scale);
    }

    void ScaleTo(Vector3 scale)
    {
        if (m_tween != null)
            m_tween.Kill();
        m_tween = transform.DOScale(scale, duration);
    }
}
