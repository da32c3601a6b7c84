/*
 * Runs the in-app purchase popup: it shows buttons for the full version, all levels, all content
 * and ad removal, greys out items already owned, and starts store purchases or restores through
 * PluginManager. Store results arrive through events subscribed in OnStart and unsubscribed in
 * OnDestroy. Each result maps to an unlock method that saves the unlock, raises Messenger events,
 * refreshes the buttons and notifies the game page. A rewarded-video path runs a caller's callback
 * after the ad rewards and the popup closes. In the editor, the buy and video buttons unlock at
 * once without calling the store or ads.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class IapPopUp : BasePopUp
{
    /// <summary>
    /// Chooses which buttons InitBtns shows: All keeps every button and greys the owned ones,
    /// Full_Level hides the all-content button, and Full_Decora hides the all-level button. Any
    /// mode other than All also closes the popup after a level, content or full-version unlock.
    /// </summary>
    public enum IapShopType
    {
        /// <summary>
        /// 全部
        /// </summary>
        All,

        /// <summary>
        /// 解锁全关卡
        /// </summary>
        Full_Level,

        /// <summary>
        /// 解锁全装饰
        /// </summary>
        Full_Decora
    }

    /// <summary>
    /// Set in Awake, so it holds the most recently awakened popup.
    /// </summary>
    public static IapPopUp Instance;

    /// <summary>
    /// Read in InitBtns and by the unlock methods. A creator such as ScenLockedController assigns
    /// it right after instantiating, so it is in place before OnStart runs.
    /// </summary>
    public IapShopType shopType;

    public Button btnFullVersion;
    public Button btnAllLevel;
    public Button btnAllContent;
    public Button btnNoAds;
    public Button btnRestore;
    public Button btnVideo;

    /// <summary>
    /// Video unlock id and callback, both set by SetVideoUnlockCallback. OnClickVideo does nothing
    /// while the id is null or empty, and OnUnlocked runs the callback once and then clears it.
    /// </summary>
    private string m_videoId;
    private Action callBack;

	private string m_Alert = "The rewarding ads is not avaliable,please check your network settings & try again later.";
	private float m_Vol = 1.0f;

    void Awake()
    {
        Instance = this;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Subscribes before any button can start a purchase, so a success event is not missed. The
        // flag set next is cleared again in OnDestroy.
        AddIapListener();
        GameDataManager.Instance.isIapParches = true;
        InitBtns();
    }

    /// <summary>
    /// 初始化按钮
    /// </summary>
    private void InitBtns()
    {
        // Owning the full version counts as owning every other item, so each check below ORs it
        // in.
        bool isFull = UnlockManager.instance.GetUnlockFullVersion();
        if (isFull)
        {
            btnFullVersion.enabled = false;
            btnFullVersion.GetComponent<Image>().color = Color.gray;
            // Stops the endless pulse started in the else branch, so an owned full-version button
            // stays still.
            btnFullVersion.transform.DOKill();
        }
        else
        {
            // Pulses the button between its scale and 1.1 every 0.5 s, looping without end until
            // DOKill.
            btnFullVersion.transform.DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        }

        if (shopType == IapShopType.All)
        {
            if (isFull || UnlockManager.instance.GetUnlockAllLevel())
            {
                btnAllLevel.enabled = false;
                btnAllLevel.GetComponent<Image>().color = Color.gray;
            }
            if (isFull || UnlockManager.instance.GetUnlockAllContent())
            {
                btnAllContent.enabled = false;
                btnAllContent.GetComponent<Image>().color = Color.gray;
            }
            if (isFull || PluginManager.Instance.IsAdRemovedByIAP)
            {
                btnNoAds.enabled = false;
                btnNoAds.GetComponent<Image>().color = Color.gray;
            }
        }
        else if (shopType == IapShopType.Full_Decora)
        {
            btnAllLevel.gameObject.SetActive(false);
        }
        else if (shopType == IapShopType.Full_Level)
        {
            btnAllContent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 全版
    /// </summary>
    public void OnClickGetFullVersion()
    {
        // All four buy handlers follow the same order: ignore clicks while disabled, grant at once
        // in the editor, alert if already owned, then start a managed purchase only when online.
        // The purchase result arrives later through OnPurchaseSuccess, not here.
        if (!enabled) return;
        if (Application.isEditor)
        {
            UnlockedFullVersion();
            return;
        }
        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }
        if (PluginManager.netAvailable)
            PluginManager.Instance.PurchaseById(UnlockManager.full_version, SkuType.Managed);
        else
            PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
    }

    /// <summary>
    /// 解锁所有内容
    /// </summary>
    public void OnClickGetAllContent()
    {
        if (!enabled) return;
        if (Application.isEditor)
        {
            UnlockAllContent();
            return;
        }

        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        if (UnlockManager.instance.GetUnlockAllContent())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
            return;
        }

        if (PluginManager.netAvailable)
            PluginManager.Instance.PurchaseById(UnlockManager.all_content, SkuType.Managed);
        else
            PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
    }

    /// <summary>
    /// 解锁所有地图
    /// </summary>
    public void OnClickGetAllLevel()
    {
        if (!enabled) return;
        if (Application.isEditor)
        {
            UnlockAllLevel();
            return;
        }

        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        if (UnlockManager.instance.GetUnlockAllLevel())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
            return;
        }

        if (PluginManager.netAvailable)
            PluginManager.Instance.PurchaseById(UnlockManager.all_level, SkuType.Managed);
        else
            PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
    }

    /// <summary>
    /// 去除广告
    /// </summary>
    public void OnClickGetNoAds()
    {
        if (!enabled) return;
        if (Application.isEditor)
        {
            UnlockNoAds();
            return;
        }

        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        if (PluginManager.Instance.IsAdRemovedByIAP)
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased this item.");
            return;
        }

        if (PluginManager.netAvailable)
            PluginManager.Instance.PurchaseById(UnlockManager.no_ads, SkuType.Managed);
        else
            PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
    }

    /// <summary>
    /// 恢复购买
    /// </summary>
    public void OnClickRestore()
    {
        // Restore has no editor shortcut. Restored ids come back through OnRestoreQuerySuccess.
        if (!enabled) return;

        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            PluginManager.Instance.internalSDk.popAlertDialog("You've already purchased all items.");
            return;
        }

        if (PluginManager.netAvailable)
            PluginManager.Instance.RestoreAllPurchases();
        else
            PluginManager.Instance.internalSDk.popAlertDialog("Please connect to internet and try again!");
    }

    /// <summary>
    /// 设置视频解锁回调
    /// </summary>
    /// <param name="id"></param>
    /// <param name="callBack"></param>
    public void SetVideoUnlockCallback(string id, Action callBack)
    {
        // Must be called before OnClickVideo, which ignores clicks until an id is set.
        this.callBack = callBack;
        m_videoId = id;
    }

    /// <summary>
    /// 视频
    /// </summary>
    public void OnClickVideo()
    {
        if (!enabled) return;

        if (string.IsNullOrEmpty(m_videoId)) return;

        if (Application.isEditor)
        {
            OnUnlocked();
            return;
        }
		
		// When no ad can be shown, nothing is subscribed and the popup stays open.
		if (!PluginManager.Instance.ShowRewardAdOrShowCrossIfRewardNotReady(null)) {
			return;
		}
		

        // Both handlers unsubscribe themselves. Only the reward handler unlocks, so if the
        // rewarded ad is removed without a reward, the listeners are detached and nothing is
        // granted.
        PluginManager.Instance.OnAdsRewardHandler += OnAdsRewardHandler;

        PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemovedHandler;
    }

    private void OnAdsRewardHandler(string itemName, int amount, bool isSkipped)
    {
        RemoveAllVideoListeners();
        OnUnlocked();
    }

    private void OnAdsRemovedHandler(AdType adType)
    {
        if (adType == AdType.AdTypeRewardedAds)
            RemoveAllVideoListeners();
    }

    private void RemoveAllVideoListeners()
    {
        PluginManager.Instance.OnAdsRewardHandler -= OnAdsRewardHandler;
        PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemovedHandler;
    }

    private void OnUnlocked()
    {
        // Queues the teardown on the close event, so the game object is destroyed and the callback
        // runs only after Close finishes. The callback is then cleared so it cannot run twice.
        onCloseEvent.AddListener(() =>
        {
            Destroy(gameObject);
            if (callBack != null)
                callBack();
            callBack = null;

            GamePageManager.gamePageInstance.onIapCallback();
        });
        Close();
    }

    /// <summary>
    /// 点击商店
    /// </summary>
    public void OnClickStore()
    {
        // Closes this popup and, once closed, opens a fresh IapPopUp in its place.
        if (!enabled) return;
        onCloseEvent.AddListener(() =>
        {
            Destroy(gameObject);
            Show<IapPopUp>();
        });

        Close();
    }

    #region 各种IAB回调

    #region 内购

    /// <summary>
    /// 添加所有监听
    /// </summary>
    private void AddIapListener()
    {
        PluginManager.Instance.OnPurchaseSuccessEvent += OnPurchaseSuccess;
        PluginManager.Instance.OnRestoreQuerySuccessEvent += OnRestoreQuerySuccess;
        PluginManager.Instance.OnStartIapEvent += OnProductRequestBegin;
        PluginManager.Instance.OnEndIapEvent += OnProductRequestEnd;
    }

    /// <summary>
    /// 移除所有监听
    /// </summary>
    private void RemoveIapListener()
    {
        PluginManager.Instance.OnPurchaseSuccessEvent -= OnPurchaseSuccess;
        PluginManager.Instance.OnRestoreQuerySuccessEvent -= OnRestoreQuerySuccess;
        PluginManager.Instance.OnStartIapEvent -= OnProductRequestBegin;
        PluginManager.Instance.OnEndIapEvent -= OnProductRequestEnd;
    }

    /// <summary>
    /// 当购买成功时
    /// </summary>
    /// <param name="iapId"></param>
    private void OnPurchaseSuccess(string iapId)
    {
        // Ids that match none of the four products are ignored.
        if (iapId.Equals(UnlockManager.full_version))
            UnlockedFullVersion();
        else if (iapId.Equals(UnlockManager.all_content))
            UnlockAllContent();
        else if (iapId.Equals(UnlockManager.all_level))
            UnlockAllLevel();
        else if (iapId.Equals(UnlockManager.no_ads))
            UnlockNoAds();
    }

    /// <summary>
    /// 当购买失败时
    /// </summary>
    /// <param name="iapId"></param>
    private void OnPurchaseFailed(string iapId)
    {
    }

    /// <summary>
    /// 当购买取消时
    /// </summary>
    /// <param name="iapId"></param>
    private void OnPurchaseCancelled(string iapId)
    {
    }

    /// <summary>
    /// 当恢复失败时
    /// </summary>
    /// <param name="iapId"></param>
    private void OnRestoreFailed(string iapId)
    {
    }

    /// <summary>
    /// 当恢复成功时
    /// </summary>
    /// <param name="iapIds"></param>
    private void OnRestoreQuerySuccess(string[] iapIds)
    {
        // A null or empty list does nothing. When the full version is among the ids, the loop
        // stops there, because that unlock already covers content, levels and ads.
        if (iapIds != null && iapIds.Length > 0)
        {
            for (int i = 0; i < iapIds.Length; i++)
            {
                string iapId = iapIds[i];
                if (iapId.Equals(UnlockManager.full_version))
                {
                    UnlockedFullVersion();
                    break;
                }
                else if (iapId.Equals(UnlockManager.all_content))
                    UnlockAllContent();
                else if (iapId.Equals(UnlockManager.all_level))
                    UnlockAllLevel();
                else if (iapId.Equals(UnlockManager.no_ads))
                    UnlockNoAds();
            }
        }
    }

    /// <summary>
    /// 当请求Product开始调用
    /// </summary>
    private void OnProductRequestBegin()
    {
        // Shows a blocking layer while a store request is running, and OnProductRequestEnd removes
        // it.
        BlockLayer.Show("BlockLayer3");
    }

    /// <summary>
    /// 当请求Product结束调用
    /// </summary>
    private void OnProductRequestEnd()
    {
        BlockLayer.Remove(0.5f);
    }

    private void OnProductsNotReady()
    {

    }

    /// <summary>
    /// 解锁全版
    /// </summary>
    private void UnlockedFullVersion()
    {
        // The save and the events happen only on the first unlock, so a repeat from restore or a
        // second purchase does not dispatch the events again. The button refresh and the game-page
        // notice below run every time.
        if (!UnlockManager.instance.GetUnlockFullVersion())
        {
            UnlockManager.instance.SaveUnlockFullVersion();
            // The full version also removes ads, which greys the no-ads button in InitBtns.
            PluginManager.Instance.IsAdRemovedByIAP = true;
            Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_CONTENT);
            Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_LEVEL);
        }
        InitBtns();

        GamePageManager.gamePageInstance.onIapCallback();

        // Popups shown for one kind of item close after the unlock, while the full shop stays
        // open.
        if (shopType != IapShopType.All) Close();
    }

    /// <summary>
    /// 解锁所有内容
    /// </summary>
    private void UnlockAllContent()
    {
        if (!UnlockManager.instance.GetUnlockAllContent())
        {
            UnlockManager.instance.SaveUnlockAllContent();
            Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_CONTENT);
        }
        InitBtns();

        GamePageManager.gamePageInstance.onIapCallback();

        if (shopType != IapShopType.All) Close();
    }


    /// <summary>
    /// 解锁地图
    /// </summary>
    private void UnlockAllLevel()
    {
        if (!UnlockManager.instance.GetUnlockAllLevel())
        {
            UnlockManager.instance.SaveUnlockAllLevel();
            Messenger.DispatchEvent(GameManager.EVENT_UNLOCK_LEVEL);
        }
        InitBtns();

        GamePageManager.gamePageInstance.onIapCallback();

        if (shopType != IapShopType.All) Close();
    }

    /// <summary>
    /// 去除广告
    /// </summary>
    private void UnlockNoAds()
    {
        // Unlike the other unlocks, this sets the flag every time and never closes the popup.
        PluginManager.Instance.IsAdRemovedByIAP = true;

        GamePageManager.gamePageInstance.onIapCallback();

        InitBtns();
    }

    #endregion

    #endregion

    protected override void OnDestroy()
    {
        // Removes both the IAP and the video handlers. Removing a handler that was never added
        // leaves a C# event unchanged, so this is harmless when no video was shown.
        GameDataManager.Instance.isIapParches = false;
        base.OnDestroy();
        RemoveIapListener();
        RemoveAllVideoListeners();
    }
}
