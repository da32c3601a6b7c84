/*
 * Shows a UI icon button that may be locked behind an in-app purchase or a rewarded video. On
 * Start it adds the part of the GameObject name after its last underscore to id and hooks up any
 * Toggle. If UnlockManager reports the icon locked, Start lays a lock image over it and disables
 * the toggle. A click on a locked icon that is not a drag opens the video ad or the purchase
 * pop-up, while any other click raises onClickEvent. A successful unlock runs OnUnlock, which
 * calls Unlock and then plays a sound, a particle and a scale pulse.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using DG.Tweening;

public class ToolIconButton : MonoBehaviour, IPointerClickHandler
{
    public enum LockType
    {
        None,
        Iap,
        Video
    }

    [Header("Unlock Setting")]
    public string id;
    public LockType lockType;
    public IapPopUp.IapShopType iapShopType = IapPopUp.IapShopType.Full_Decora;
    public Sprite iapUnlockSprite;
    public Sprite adUnlockSprite;
    public Material unlockMat;
    public float lockImgScale = 1f;
    public Vector2 lockImgPos;
    private Toggle m_tg;
    private bool m_tg_default;
    private Image m_lockImg;

    [Header("Call Funtions")]
    [SerializeField]
    UnityEvent m_onClick = new UnityEvent();
    [SerializeField]
    UnityEvent m_onClickDown = new UnityEvent();

    private string m_Alert = "Ads loading has problem, please try again later.";

    public UnityEvent onClickEvent { get { return m_onClick; } }
    public UnityEvent onClickDownEvent { get { return m_onClickDown; } }

    // Use this for initialization
    void Start()
    {
        // Example: id "deco" on an object named "Icon_12" becomes "deco12". A name with no
        // underscore leaves id unchanged.
        int index = name.LastIndexOf("_");
        if (index != -1)
        {
            string tIdAfter = name.Substring(name.LastIndexOf("_") + 1);
            id = id + tIdAfter;
        }

        m_tg = GetComponent<Toggle>();
        if (m_tg)
        {
            m_tg.onValueChanged.AddListener(OnToggleChange);
            // Keeps the starting value so OnToggleChange can compare later changes against it.
            m_tg_default = m_tg.isOn;
        }

        if (lockType != LockType.None)
        {
            Sprite s = lockType == LockType.Iap ? iapUnlockSprite : adUnlockSprite;

            // The unlock status is looked up with this component, so id already carries its name
            // suffix here.
            if (!UnlockManager.instance.GetSideIconUnlockStatus(this))
            {
                GameObject go = new GameObject("lockImg");
                m_lockImg = go.AddComponent<Image>();
                // Clicks pass through the overlay and reach this component instead of being caught
                // by the lock image.
                m_lockImg.raycastTarget = false;
                m_lockImg.sprite = s;
                m_lockImg.material = unlockMat;
                m_lockImg.rectTransform.SetParent(transform);
                // A z of -0.01 puts the lock image just in front of the icon in local space.
                m_lockImg.transform.localPosition = new Vector3(lockImgPos.x, lockImgPos.y, -0.01f);
                m_lockImg.transform.localScale = Vector3.one * lockImgScale;
                m_lockImg.SetNativeSize();

                if (m_tg)
                {
                    // The toggle cannot switch while locked, but OnPointerClick still receives
                    // clicks.
                    m_tg.interactable = false;
                }
            }
        }
    }

    public void OnPointerDrag(PointerEventData eventData)
    {
        if (eventData.pressEventCamera == Camera.main)
        {
            print("123");
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A non-null m_lockImg is what marks the icon as locked, and Unlock clears it.
        if (m_lockImg != null && lockType != LockType.None)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            if (lockType == LockType.Video && m_lockImg.sprite == adUnlockSprite)
            {
                // Ignores a release that ends a drag, such as scrolling a list, so only a real tap
                // opens the ad.
                if (!eventData.dragging)
                {
                    ShowVideoAlert();
                }
            }
            else if (lockType == LockType.Iap && m_lockImg.sprite == iapUnlockSprite)
            {
                if (!eventData.dragging)
                {
                    ShowIapPopUp();
                }
            }
        }
        else
        {
            onClickEvent.Invoke();
        }
    }

    void ShowVideoAlert()
    {
        // With an empty id no ad is shown.
        if (string.IsNullOrEmpty(id)) return;

        // In the editor the icon unlocks at once, without an ad.
        if (Application.isEditor)
        {
            OnUnlock();
        }
        else
        {
            // The callback unlocks only when its flag is true. On false, the icon stays locked.
            PluginManager.Instance.ShowInterstitialRewardAd((bool s) =>
            {
                if (s)
                {
                    OnUnlock();
                }
            });
        }
    }

    private void OnAdsTimeHandler(AdType adType)
    {
        if (adType == AdType.AdTypeInterstitialAds)
        {
            PluginManager.Instance.internalSDk.popAlertDialog(
            "Unlocking requires an internet connection yet it seems like you are not connected to the internet. Please check your settings or try again later.");
        }
    }

    private void OnAdsRewardHandler(string itemName, int amount, bool isSkiped)
    {
        // Detaches both ad handlers before unlocking, so one ad result unlocks only once.
        RemoveAllVideoListeners();
        OnUnlock();
    }

    private void OnAdsRemovedHandler(AdType adType)
    {
        if (adType == AdType.AdTypeInterstitialAds)
        {
            RemoveAllVideoListeners();

            OnUnlock();
        }
    }

    
    private void RemoveAllVideoListeners()
    {
        PluginManager.Instance.OnAdsRewardHandler -= OnAdsRewardHandler;
        PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemovedHandler;
    }

    void ShowIapPopUp()
    {
        Transform t = Instantiate(Resources.Load<Transform>("IapPopUp"));
        t.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
        t.localScale = Vector3.one;
        t.localPosition = Vector3.zero;

        IapPopUp pop_up = t.GetComponent<IapPopUp>();
        // When the pop-up closes, OnUnlockContents is sent to this GameObject, but only if all
        // content is now unlocked.
        pop_up.onCloseEvent.AddListener(() =>
        {
            if (UnlockManager.instance.GetUnlockAllContent())
            {
                gameObject.SendMessage("OnUnlockContents");
            }
        });
    }

    void OnUnlock()
    {
        Unlock();
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");

        Transform t = Instantiate(Resources.Load<Transform>("IconParticle"));
        t.transform.SetParent(transform);
        t.transform.localScale = Vector3.one;
        t.transform.localPosition = Vector3.zero;
        // The particle object is destroyed after 3 seconds.
        Destroy(t.gameObject, 3f);

        Sequence s = DOTween.Sequence();
        // Both targets are read when the sequence is built. At scale 1, the icon grows to 1.2 on
        // all axes and then returns to 1, taking 0.2 seconds each way.
        s.Append(transform.DOScale(transform.localScale.x + 0.2f, 0.2f));
        s.Append(transform.DOScale(transform.localScale.x, 0.2f));
        s.Play();
    }

    /// <summary>
    /// Passing false skips saving, so the lock visuals can be cleared without writing state again.
    /// </summary>
    public void Unlock(bool save = true)
    {
        if (save)
        {
            UnlockManager.instance.SaveSideIconUnlock(this);
        }

        if (m_lockImg)
        {
            Destroy(m_lockImg.gameObject);
        }

        if (m_tg)
        {
            m_tg.interactable = true;
        }

        // With the marker cleared, later clicks raise onClickEvent.
        m_lockImg = null;
    }

    private void OnToggleChange(bool flag)
    {
        if (flag && m_tg_default != flag)
        {


        }

        m_tg_default = flag;
    }
}
