/*
 * Adds hover detection and feedback to a sprite dragged by a SpriteDrag on the same GameObject.
 * Start subscribes to the drag's begin, end and tween-back events and names OnToolHover and
 * OnToolHoverOut as its hover callbacks. During a drag, the colliders in cols are enabled, the
 * sprite is swapped to usedSprite, and tips, particles and sounds run; the end handler undoes
 * these changes. A hover whose first collider belongs to cols records that collider and raises
 * m_onHover. With sendHoverOnce set, this happens once, until a tween back or OnDisable clears the
 * flag.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class SpriteCollisionTriggerTool : MonoBehaviour
{
    /// <summary>
    /// setSprite
    /// </summary>
    public Sprite usedSprite;
    public GameObject shadow;
    /// <summary>
    /// Kept disabled except during a drag. A hover counts only if its first collider's GameObject
    /// matches one of these.
    /// </summary>
    public Collider2D[] cols;

    /// <summary>
    /// When set, only the first matching hover raises m_onHover, and its sound plays as a one-shot
    /// effect rather than music.
    /// </summary>
    public bool sendHoverOnce;


    protected SpriteDrag m_drag;

    /// <summary>
    /// Cleared by OnTweenBackAction and OnDisable, but not by OnEndDragAction.
    /// </summary>
    protected bool m_isSendedHover;
    Collider2D m_hoverCollider2D;

    protected SpriteRenderer m_render;

    protected Sprite m_default;



    public string beginDragSoundPath;
    public string draggingSoundPath;
    public string hoverSoundPath;
    public string startDragSoundTipPath;
    public ParticleSystem dragingParticle;

    public Transform tips;
    public Transform draggingTips;

    [SerializeField]
    protected UnityEvent m_onHover = new UnityEvent();
    [SerializeField]
    protected UnityEvent m_onBeginDrag = new UnityEvent();
    [SerializeField]
    protected UnityEvent m_onEndDrag = new UnityEvent();

    public UnityEvent onHover
    {
        get { return m_onHover; }
    }

    public UnityEvent onBeginDrag
    {
        get { return m_onBeginDrag; }
    }

    public UnityEvent onEndDrag
    {
        get { return m_onEndDrag; }
    }

    public Collider2D hoverCollider2D
    {
        get
        {
            return m_hoverCollider2D;
        }

    }

    public Sprite defaultSprite
    {
        get
        {
            return m_default;
        }

    }

    /// <summary>
    /// There must be a SpriteDrag on this GameObject, because the lines below use it without a
    /// check.
    /// </summary>
    protected virtual void Start()
    {
        foreach (var col in cols)
        {
            if (col)
                col.enabled = false;
        }

        m_drag = GetComponent<SpriteDrag>();
        m_drag.OnBeginDragAction += OnBeginDragAction;
        m_drag.OnEndDragAction += OnEndDragAction;
        m_drag.sendHoverEvent = true;
        // These strings must match the hover method names below.
        m_drag.onHoverMethodName = "OnToolHover";
        m_drag.onHoverOutMethodName = "OnToolHoverOut";
        m_drag.OnTweenBackAction += OnTweenBackAction;

        // Without a drag target, this object is dragged. The SpriteRenderer and default sprite are
        // read from the drag target.
        if (m_drag.dragTarget == null)
        {
            m_drag.dragTarget = m_drag.transform;
        }

        m_render = m_drag.dragTarget.GetComponent<SpriteRenderer>();
        if (m_render)
        {
            m_default = m_render.sprite;
        }

    }

    protected virtual void OnTweenBackAction(SpriteDrag obj)
    {
        if (draggingTips)
        {
            draggingTips.gameObject.SetActive(false);
        }

        if (shadow)
        {
            shadow.SetActive(true);
        }
        // Lets the next drag raise m_onHover again when sendHoverOnce is set.
        m_isSendedHover = false;
    }

    /// <summary>
    /// Empty overload for a GameObject argument, left for subclasses to override.
    /// </summary>
    protected virtual void OnToolHover(GameObject target)
    {
        
    }

    protected virtual void OnToolHover(Collider2D[] hoverObjs)
    {
        if (sendHoverOnce && m_isSendedHover)
            return;

        // Only the first entry is checked, so the array must hold at least one element.
        var targetsComponent = hoverObjs[0];

        foreach (var col in cols)
        {
            if (col && col.gameObject == targetsComponent.gameObject)
            {
                if (!string.IsNullOrEmpty(hoverSoundPath))
                {
                    if (sendHoverOnce)
                    {
                        AudioManager.Instance.PlaySoundEffect(hoverSoundPath);
                    }
                    else
                    {
                        // Played as music so OnToolHoverOut and OnEndDragAction can stop it by
                        // path.
                        AudioManager.Instance.PlayMusic(hoverSoundPath);
                    }
                }
                m_hoverCollider2D = hoverObjs[0];
                m_onHover.Invoke();
                m_isSendedHover = true;
                break;
            }
        }
    }

    protected virtual void OnToolHoverOut()
    {
        if (!string.IsNullOrEmpty(hoverSoundPath))
        {
            AudioManager.Instance.StopMusicByPath(hoverSoundPath);
        }
        m_hoverCollider2D = null;
    }

    protected virtual void OnBeginDragAction(SpriteDrag drag)
    {
        if (dragingParticle)
        {
            dragingParticle.Play();
        }

        if (draggingTips)
        {
            draggingTips.gameObject.SetActive(true);
        }

        if (tips)
        {
            tips.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(beginDragSoundPath))
        {
            AudioManager.Instance.PlaySoundEffect(beginDragSoundPath);
        }
        if (!string.IsNullOrEmpty(draggingSoundPath))
        {
            AudioManager.Instance.PlayMusic(draggingSoundPath);
        }
        if (!string.IsNullOrEmpty(startDragSoundTipPath))
        {
            // Started with autoDestory set to false; the end handler does not stop this sound.
            AudioManager.Instance.PlayMusic(startDragSoundTipPath, autoDestory: false);
        }

        // Hover targets become active only for the length of the drag.
        foreach (var col in cols)
        {
            if (col)
            {
                col.enabled = true;
            }
        }

        if (shadow)
        {
            shadow.SetActive(false);
        }

        // Swaps only when both the renderer and usedSprite exist; the end handler restores
        // m_default.
        if(m_render && usedSprite)
        {
            m_render.sprite = usedSprite;
        }

        m_onBeginDrag.Invoke();
    }

    protected virtual void OnEndDragAction(SpriteDrag drag)
    {
        if (dragingParticle)
        {
            dragingParticle.Stop();
        }

        if (draggingTips)
        {
            draggingTips.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(hoverSoundPath))
        {
            AudioManager.Instance.StopMusicByPath(hoverSoundPath);
        }
        if (!string.IsNullOrEmpty(draggingSoundPath))
        {
            AudioManager.Instance.StopMusicByPath(draggingSoundPath);
        }

        foreach (var col in cols)
        {
            if (col)
            {
                col.enabled = false;
            }
        }

        // Also stops the hover sound.
        OnToolHoverOut();

        if (m_render)
        {
            m_render.sprite = m_default;
        }
        m_hoverCollider2D = null;
        m_onEndDrag.Invoke();
    }

    /// <summary>
    /// Runs the end-drag cleanup with a null drag, so any override of OnEndDragAction must accept
    /// null. It also clears the hover-once flag.
    /// </summary>
    void OnDisable()
    {
        m_isSendedHover = false;
        OnEndDragAction(null);
    }
}
