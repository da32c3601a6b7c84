/*
 * Shows a one-button tip popup. CreateAlert puts the GameTipAlertPop prefab under the object
 * tagged Canvas. Show writes the tip into word, fades the mask to half alpha, scales the container
 * up with an overshoot and stores the callback. OnClickClose runs Close once, because Close
 * disables the component and the enabled check then ignores later clicks.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameTipPopUpController : MonoBehaviour
{
    public static GameTipPopUpController instance;
    public Image mask;
    public RectTransform container;
    public event Action OnCallBack;

    public Text word;

    private void Awake()
    {
        instance = this;
		Color col = mask.color;
		col.a = 0f;
		mask.color = col;
        container.localScale = Vector3.zero;
    }

    public void Show(String tip, Action callBack)
    {
        Messenger.DispatchEvent(GameManager.EVENT_POPUP);
        word.text = tip;
        mask.DOFade(0.5f, 0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_open", 1f, 0f);
        container.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetDelay(0.2f);
        OnCallBack += callBack;
    }

    public void OnClickClose()
    {
        if (enabled)
        {
            AudioManager.Instance.PlaySoundEffect("UI/button_common");
            Close();
        }
    }

    private void Close()
    {
        enabled = false;
        mask.DOFade(0f, 0.25f);
        AudioManager.Instance.PlaySoundEffect("UI/pop_up_close", 1f, 0f);
        // The callback and the destroy wait for this 0.3 s shrink, not for the 0.25 s mask fade,
        // so they run 0.3 s after the click.
        container.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            if (OnCallBack != null)
            {
                OnCallBack();
            }
            Destroy(gameObject);
        });
    }

    public static GameTipPopUpController CreateAlert()
    {
        var prefab = Resources.Load<RectTransform>("GameTipAlertPop");
        if (prefab)
        {
            var popup = Instantiate(prefab);
            popup.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform);
            popup.localScale = Vector3.one;
            popup.localPosition = Vector3.zero;
            return popup.GetComponent<GameTipPopUpController>();
        }
        return null;
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
