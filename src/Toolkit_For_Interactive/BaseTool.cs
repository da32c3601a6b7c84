/*
 * The base for tools that a UGUIDrag on the same object can drag. Start wires the drag's begin,
 * move and end events into overridable handlers. It locks the tool when lockType needs unlocking
 * and UnlockManager reports it locked. A click on a locked tool plays a sound and offers a
 * rewarded ad whose success unlocks the tool; a click on an unlocked tool goes to OnClickTool. A
 * drag raises onToolStart, plays the start and end sounds, and holds a looping sound for its
 * length.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;

public abstract class BaseTool : MonoBehaviour, IPointerClickHandler
{
    public enum LockType
    {
        None,
        Video
    }

    public static BaseTool currentTool;

    [Header("Unlock Setting")]
    public string id;
    public LockType lockType;

    [Header("Base Tool")]
    public bool keepStatus;

    public AudioClip startDragSound;
    public AudioClip dragingToolSound;
    public AudioClip endDragSound;
    public string startDragSoundPath;
    public string dragingToolSoundPath;
    public string endDragSoundPath;

    [SerializeField]
    protected UnityEvent m_OnToolStart = new UnityEvent();
    [SerializeField]
    protected UnityEvent m_OnToolEnd = new UnityEvent();

    protected UGUIDrag m_drag;
    protected string m_dragingToolSoundId;

    /// <summary>
    /// While locked, the drag component is disabled, so the tool can be clicked but not dragged.
    /// </summary>
    bool m_isLocked;
    Quaternion m_defaultRotation;

    public UnityEvent onToolStart
    {
        get { return m_OnToolStart; }
    }

    public UnityEvent onToolEnd
    {
        get { return m_OnToolEnd; }
    }

    protected virtual void Start()
    {
        // The rest rotation that PlayRotateAnim and ResetAnim return to.
        m_defaultRotation = transform.localRotation;

        m_drag = GetComponent<UGUIDrag>();
        if (m_drag)
        {
            m_drag.OnBeginDragAction += OnDragToolBegin;
            m_drag.OnDragAction += OnDragTool;
            m_drag.OnEndDragAction += OnDragToolEnd;
        }

        // With lockType None the tool is never locked. Otherwise UnlockManager decides.
        if (lockType != LockType.None && !UnlockManager.instance.GetToolUnlockStatus(this))
        {
            m_isLocked = true;
            if (m_drag)
            {
                m_drag.enabled = false;
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isActiveAndEnabled)
            return;
        if (m_isLocked)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            // A click that ended a drag only plays the sound and offers no ad.
            if (!eventData.dragging)
            {
                ShowVideoAlert();
            }
            return;
        }
        OnClickTool();
    }

    protected virtual void OnClickTool()
    {
    }

    void ShowVideoAlert()
    {
        // Without an id, no ad is offered and the tool stays locked.
        if (string.IsNullOrEmpty(id)) return;

        PluginManager.Instance.ShowInterstitialRewardAd((bool s) =>
        {
            // false means no ad could show or the reward was skipped, so the tool stays locked.
            if (s)
            {
                Unlock();
            }
        });
    }

    void Unlock()
    {
        UnlockManager.instance.SaveToolUnlock(this);
        m_isLocked = false;
        if (m_drag)
        {
            m_drag.enabled = true;
        }
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");
    }

    public void PlayRotateAnim()
    {
        // Killing running tweens first makes each call restart from the rest rotation, then tilt
        // to -15 degrees on z over 0.3 s.
        transform.DOKill();
        transform.localRotation = m_defaultRotation;
        transform.DORotate(new Vector3(0, 0, -15f), 0.3f);
    }

    public void ResetAnim()
    {
        transform.DOKill();
        transform.localRotation = m_defaultRotation;
    }

    public virtual void ResetStatus()
    {
    }

    public virtual void InitStatus()
    {
    }

    protected virtual void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData)
    {
        m_OnToolStart.Invoke();

        // A clip set in the inspector takes priority over its path. The path is loaded through
        // Resources.
        if (startDragSound)
        {
            AudioManager.Instance.PlaySoundEffect(startDragSound);
        }
        else if (!string.IsNullOrEmpty(startDragSoundPath))
        {
            AudioManager.Instance.PlaySoundEffect(startDragSoundPath);
        }

        if (dragingToolSound)
        {
            // The loop is not auto-destroyed, so it plays until OnDragToolEnd stops it by its id.
            m_dragingToolSoundId = AudioManager.Instance.PlayMusic(dragingToolSound, 1f, true, false);
        }
        else if (!string.IsNullOrEmpty(dragingToolSoundPath))
        {
            m_dragingToolSoundId = AudioManager.Instance.PlayMusic(dragingToolSoundPath, 1f, true, false);
        }
    }

    protected virtual void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
    }

    protected virtual void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        if (endDragSound)
        {
            AudioManager.Instance.PlaySoundEffect(endDragSound);
        }
        else if (!string.IsNullOrEmpty(endDragSoundPath))
        {
            AudioManager.Instance.PlaySoundEffect(endDragSoundPath);
        }
        // Stops only the loop this drag started. If none was started, the id is null and nothing
        // is stopped.
        if (!string.IsNullOrEmpty(m_dragingToolSoundId))
        {
            AudioManager.Instance.StopMusicByGUID(m_dragingToolSoundId);
            m_dragingToolSoundId = null;
        }
    }
}
