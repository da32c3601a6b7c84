/*
 * Covers a locked map scene with a dimming mask and a pulsing lock button, and opens a mini IAP
 * popup that can unlock it by rewarded video. The scene unlocks either through that video callback
 * or through an EVENT_UNLOCK_LEVEL message from a purchase. Both paths end in Remove, which
 * animates the overlay out, runs removed, destroys the object and clears Instance.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class ScenLockedController : MonoBehaviour
{
    public static ScenLockedController Instance;
    private Tween m_yoyoTween;

    public Image mask;
    public Transform lockBtn;

    /// <summary>
    /// Set by the creator before Start reaches ShowVideoAlert, which passes it on as the video
    /// unlock id.
    /// </summary>
    [HideInInspector]
    public string unlockId;

    public Action removed;

    private Vector3 m_LockSc;

    IEnumerator Start()
    {
        (transform as RectTransform).offsetMin = new Vector2(0, 0);
        (transform as RectTransform).offsetMax = new Vector2(0, 0);

        Instance = this;
        // Keeps the lock's designed scale before shrinking it to zero, so the pop-in and the pulse
        // can scale back to it.
        m_LockSc = lockBtn.localScale;
        mask.color = new Color(0, 0, 0, 0);
        lockBtn.localScale = Vector3.zero;
        lockBtn.GetComponent<Button>().enabled = false;

        (transform as RectTransform).SetAsLastSibling();
        yield return mask.DOFade(0.7f, 0.25f).WaitForCompletion();

        yield return lockBtn.DOScale(m_LockSc, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();

        //循环放大锁
        m_yoyoTween = lockBtn.transform.DOScale(m_LockSc * 1.1f, 1).SetLoops(-1, LoopType.Yoyo);

        yield return new WaitForSeconds(0.25f);

        ShowVideoAlert();

        lockBtn.GetComponent<Button>().enabled = true;

        // Subscribes only after the intro ends. Remove unsubscribes it.
        Messenger.AddListener(GameManager.EVENT_UNLOCK_LEVEL, Remove);
    }

    private void ShowVideoAlert()
    {
        var name = "MiniIapPopup";
        var obj = Instantiate(Resources.Load<Transform>(name));
        // Parents the popup beside this overlay rather than under it, so it is not destroyed with
        // the overlay.
        obj.SetParent(this.transform.parent);
        obj.localScale = Vector3.one;
        obj.localPosition = Vector3.zero;
        var miniIapPopup = obj.GetComponent<IapPopUp>();
        // Full_Level hides the all-content button and closes the popup after a level unlock.
        miniIapPopup.shopType = IapPopUp.IapShopType.Full_Level;
        miniIapPopup.SetVideoUnlockCallback(unlockId, OnUnlock);
    }

    /// <summary>
    /// Video-reward callback, run by IapPopUp after it closes: saves this scene as unlocked, then
    /// removes the overlay.
    /// </summary>
    private void OnUnlock()
    {
        UnlockManager.instance.SaveMapSceneUnlocked(unlockId);
        Remove();
    }

    /// <summary>
    /// 点击地图时
    /// </summary>
    public void OnClickMap()
    {
        Loading.Create("MapPage");
    }

    /// <summary>
    /// 点击锁
    /// </summary>
    public void OnClickLock()
    {
        if (!enabled || m_yoyoTween == null) return;
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        ShowVideoAlert();
    }

    public void Remove()
    {
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");
        Messenger.RemoveListener(GameManager.EVENT_UNLOCK_LEVEL, Remove);

        enabled = false;
        // Removed also runs for the purchase event, so stopping the pulse here and nulling it
        // blocks further lock clicks.
        m_yoyoTween.Kill();
        m_yoyoTween = null;

        lockBtn.GetComponent<Button>().interactable = false;
        lockBtn.DOScale(0, 0.4f).SetEase(Ease.InBack);
        // The mask starts fading at 0.3 s, near the end of the 0.4 s lock shrink. Removed and the
        // destroy run after the fade ends.
        mask.DOFade(0, 0.25f).SetDelay(0.3f).OnComplete(() =>
        {
            if (removed != null)
                removed();
            Destroy(gameObject);
            ScenLockedController.Instance = null;
        });
    }
}
