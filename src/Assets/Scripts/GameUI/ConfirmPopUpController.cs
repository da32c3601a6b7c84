/*
 * Runs a yes/no confirmation popup. CreateAlert puts the ConfirmPopUp prefab under /Canvas. Show
 * registers the caller's callback, fades the mask in and scales the container up after a 0.5 s
 * delay. A YES or NO click stores the answer in m_result and calls Close. Close disables the
 * component and every child Button, plays the closing tweens, and when the mask fade ends it
 * passes the answer to the callbacks, clears the event and destroys the popup.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPopUpController : MonoBehaviour
{
    public static ConfirmPopUpController instance;
    public Image mask;
    public RectTransform container;
    public event Action<Boolean> OnCallBack;

    private Boolean m_result;

    private void Awake()
    {
        instance = this;
		Color col = mask.color;
		col.a = 0f;
		mask.color = col;
        container.localScale = Vector3.zero;
    }

    public void Show(String info, Action<Boolean> callBack)
    {
        Messenger.DispatchEvent(GameManager.EVENT_POPUP);
        container.localScale = Vector3.zero;
        OnCallBack += callBack;
        mask.DOFade(0.5f, 0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_open", 1f, 0.5f);
        container.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutQuart).SetDelay(0.5f);
    }

    public void OnClickYES()
    {
        // Close sets enabled to false, so a click made during the closing animation does nothing
        // here.
        if (enabled)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            m_result = true;
            Close();
        }
    }

    public void OnClickNO()
    {
        if (enabled)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            m_result = false;
            Close();
        }
    }

    private void Close()
    {
        enabled = false;
        Button[] buttons = GetComponentsInChildren<Button>();
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].enabled = false;
        }
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close", 1f, 0.5f);
        container.DOScale(0f, 0.7f).SetDelay(0.5f).SetEase(Ease.InQuart);
        // The callback waits for this fade, which starts at 1 s and ends at 1.3 s. That is after
        // the container's 0.5 s delay plus its 0.7 s shrink, which ends at 1.2 s.
        mask.DOFade(0f, 0.3f).SetDelay(1f).OnComplete(() =>
        {
            if (OnCallBack != null)
            {
                OnCallBack(m_result);
            }
            OnCallBack = null;
            Destroy(gameObject);
        });
    }

    public static ConfirmPopUpController CreateAlert()
    {
        var prefab = Resources.Load<RectTransform>("ConfirmPopUp");
        if (prefab)
        {
            var popup = Instantiate(prefab);
            popup.SetParent(GameObject.Find("/Canvas").transform);
            popup.localScale = Vector3.one;
            popup.localPosition = Vector3.zero;
            return popup.GetComponent<ConfirmPopUpController>();
        }
        return null;
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
