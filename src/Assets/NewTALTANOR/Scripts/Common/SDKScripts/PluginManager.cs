/*
 * Routes ads, purchases, permission, image saving and network checks through one singleton that
 * survives scene loads. On Android or iPhone, requests go out to the ad, IAP and Android helper
 * objects. Their replies come back as string messages to the lower-case public methods, which
 * parse the text and raise the C# events or the stored callbacks. A pending ad or network callback
 * is taken out of its field before it is called, so each one fires at most once.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// The one door to the device SDKs. On Android / iOS it calls them through the adapters and AndroidHelper;
/// they answer by messages to this GameObject (the lower-case receivers below).
/// Elsewhere no ad is ever ready, the store answers unpaid and images are written under persistentDataPath.
/// </summary>
public class PluginManager : MonoBehaviour
{
    /// <summary>
    /// Awake sets this as well as the getter, so a PluginManager placed in a scene becomes the
    /// instance once it wakes.
    /// </summary>
    private static PluginManager m_instance;

    public static PluginManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                GameObject go = new GameObject("PluginManager");
                DontDestroyOnLoad(go);
                m_instance = go.AddComponent<PluginManager>();
            }
            return m_instance;
        }
    }

    private static bool IsDevice
    {
        get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
    }

    public static bool netAvailable
    {
        get
        {
            if (IsDevice)
                return AndroidHelper.getInternalAndroidObject().Call<bool>("isNetworkAvailable", new object[0]);
            return true;
        }
    }

    public event Action<AdType> OnAdsShowHandler;
    public event Action<AdType> OnAdsRemoveHandler;
    public event Action<string, int, bool> OnAdsRewardHandler;
    public event Action OnImageSaveFailed;
    public event Action OnImageSaveSuccessed;
    public event Action<string> OnPurchaseSuccessEvent;
    public event Action<string[]> OnRestoreQuerySuccessEvent;
    public event Action OnStartIapEvent;
    public event Action OnEndIapEvent;
    /// <summary>
    /// Unlike the events, this is a plain delegate field, so any holder can assign or invoke it.
    /// onPermissionResult calls it.
    /// </summary>
    public Action<bool, string> OnPermissionAction;

    public SharePlugin sharePlugin { get; private set; }
    public InternalSDK internalSDk { get; private set; }

    private AdsManagerScript m_ads = new AdsManagerScript();
    /// <summary>
    /// These are the callbacks for the ad that is showing now. Each stays stored until the SDK
    /// reports that ad's end.
    /// </summary>
    private Action<bool> m_interstitialCallBack;
    private Action<bool> m_rewardCallBack;
    /// <summary>
    /// Collects every caller that is waiting on the pending network check. onNetworkCheck answers
    /// them all with the same message.
    /// </summary>
    private Action<string> m_networkCallBack;

    void Awake()
    {
        m_instance = this;
        sharePlugin = new SharePlugin(this);
        internalSDk = new InternalSDK();
        if (IsDevice)
        {
            // The SDK objects reply by Unity messages to a GameObject with this name, so the name
            // must be this object's.
            m_ads.SetGameObjectName(name);
            TALTANORIapAdapter.getInstance().setGameObjectName(name);
            AndroidHelper.getInternalAndroidObject().Call("setGameObjName", new object[] { name });
            AndroidHelper.getPermissionManagerAndroidObject().Call("setGameObjName", new object[] { name });
        }
    }

    public bool IsAdRemovedByIAP
    {
        // Stored in PlayerPrefs under the no-ads product id. A value of 1 means ads were removed;
        // a missing key reads as 0.
        get { return PlayerPrefs.GetInt(UnlockManager.no_ads, 0) == 1; }
        set
        {
            PlayerPrefs.SetInt(UnlockManager.no_ads, value ? 1 : 0);
            PlayerPrefs.Save();
            // Only the banner is taken down here. Interstitials are skipped by callers that read
            // this flag, such as ModuleManager.
            if (value)
                m_ads.RemoveAd((int)AdType.AdTypeBannerAds);
        }
    }

    #region ads

    public bool ShowInterstitialAd()
    {
        // No callback is given, so the closing of this interstitial reaches only
        // OnAdsRemoveHandler.
        return ShowInterstitial(null);
    }

    /// <summary>
    /// A rewarded ad, else an interstitial in its place: callBack(true) once rewarded (or the interstitial closed),
    /// callBack(false) when none can show.
    /// </summary>
    public void ShowInterstitialRewardAd(Action<bool> callBack)
    {
        // If a rewarded ad shows, callBack waits for onRewardResult. Otherwise the interstitial
        // takes the same callBack.
        if (ShowRewardAdOrShowCrossIfRewardNotReady(callBack))
            return;
        ShowInterstitial(callBack);
    }

    private bool ShowInterstitial(Action<bool> callBack)
    {
        if (m_ads.ShowAd((int)AdType.AdTypeInterstitialAds))
        {
            // Kept until onAdsRemove reports that the interstitial has closed.
            m_interstitialCallBack = callBack;
            return true;
        }
        // When nothing shows, the caller hears false at once, before the removal event arrives.
        if (callBack != null)
            callBack(false);
        // as the SDK's own message would, the removal arrives on the next frame, after the caller has subscribed
        StartCoroutine(AdNotShown(AdType.AdTypeInterstitialAds));
        return false;
    }

    void OnApplicationPause(bool pause)
    {
        // off a device no ad shows on resume: its removal is reported, as the SDK's would be
        if (!pause && !IsDevice)
            StartCoroutine(AdNotShown(AdType.AdTypeInterstitialAds));
    }

    private IEnumerator AdNotShown(AdType adType)
    {
        yield return null;
        if (OnAdsRemoveHandler != null)
            OnAdsRemoveHandler(adType);
    }

    /// <summary>
    /// false when no rewarded ad is ready; else the answer comes by OnAdsRewardHandler (and callBack(!skipped)).
    /// </summary>
    public bool ShowRewardAdOrShowCrossIfRewardNotReady(Action<bool> callBack)
    {
        if (m_ads.ShowAd((int)AdType.AdTypeRewardedAds))
        {
            m_rewardCallBack = callBack;
            return true;
        }
        return false;
    }

    public void onAdsShow(string adType)
    {
        // The type arrives as the enum's integer in text, e.g. "2" for AdTypeRewardedAds.
        if (OnAdsShowHandler != null)
            OnAdsShowHandler((AdType)int.Parse(adType));
    }

    public void onAdsRemove(string adType)
    {
        AdType type = (AdType)int.Parse(adType);
        if (OnAdsRemoveHandler != null)
            OnAdsRemoveHandler(type);
        // Closing an interstitial counts as success, so it answers true even though no reward
        // exists.
        if (type == AdType.AdTypeInterstitialAds && m_interstitialCallBack != null)
        {
            // The field is cleared before the call, so a callback that starts another ad can store
            // its own callback without it being wiped.
            Action<bool> callBack = m_interstitialCallBack;
            m_interstitialCallBack = null;
            callBack(true);
        }
        else if (type == AdType.AdTypeRewardedAds)
        {
            // If onRewardResult has not already used the rewarded callback, it is dropped here
            // without being called.
            m_rewardCallBack = null;
        }
    }

    /// <param name="result">"key,amount,skipped" (skipped: true / false)</param>
    public void onRewardResult(string result)
    {
        // For example, "coins,10,false" gives key coins, amount 10 and callBack(true). A reply
        // with fewer than three parts throws.
        string[] parts = result.Split(',');
        bool skipped = bool.Parse(parts[2]);
        if (OnAdsRewardHandler != null)
            OnAdsRewardHandler(parts[0], int.Parse(parts[1]), skipped);
        if (m_rewardCallBack != null)
        {
            Action<bool> callBack = m_rewardCallBack;
            m_rewardCallBack = null;
            callBack(!skipped);
        }
    }

    #endregion

    #region iap

    public void PurchaseById(string id, SkuType type)
    {
        // Start is raised on every platform. End follows at once off device, or with the SDK's
        // later success or failure message on device.
        if (OnStartIapEvent != null)
            OnStartIapEvent();
        if (IsDevice)
        {
            TALTANORIapAdapter.getInstance().purchase(id, type.ToString());
            return;
        }
        Debug.Log("PluginManager: no store on this platform, " + id + " not purchased");
        if (OnEndIapEvent != null)
            OnEndIapEvent();
    }

    public void RestoreAllPurchases()
    {
        if (OnStartIapEvent != null)
            OnStartIapEvent();
        if (IsDevice)
        {
            TALTANORIapAdapter.getInstance().restore();
            return;
        }
        Debug.Log("PluginManager: no store on this platform, nothing restored");
        if (OnEndIapEvent != null)
            OnEndIapEvent();
    }

    /// <summary>
    /// End is raised before success, so handlers that close the waiting state run before the
    /// purchase handlers.
    /// </summary>
    public void onPurchaseSuccess(string id)
    {
        if (OnEndIapEvent != null)
            OnEndIapEvent();
        if (OnPurchaseSuccessEvent != null)
            OnPurchaseSuccessEvent(id);
    }

    public void onPurchaseFailed(string id)
    {
        if (OnEndIapEvent != null)
            OnEndIapEvent();
    }

    /// <param name="ids">the restored product ids, comma separated</param>
    public void onRestoreSuccess(string ids)
    {
        if (OnEndIapEvent != null)
            OnEndIapEvent();
        if (OnRestoreQuerySuccessEvent != null)
            OnRestoreQuerySuccessEvent(ids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
    }

    public void onRestoreFailed(string msg)
    {
        if (OnEndIapEvent != null)
            OnEndIapEvent();
    }

    #endregion

    #region permission, images, network

    public void RequestPermission()
    {
        if (IsDevice)
        {
            AndroidHelper.getPermissionManagerAndroidObject().Call("requestPermission", new object[0]);
            return;
        }
        // Off device, permission is granted at once with an empty code.
        onPermissionResult("true,");
    }

    /// <param name="result">"granted,code" (granted: true / false)</param>
    public void onPermissionResult(string result)
    {
        string[] parts = result.Split(',');
        if (OnPermissionAction != null)
            OnPermissionAction(parts[0] == "true", parts.Length > 1 ? parts[1] : "");
    }

    public void onImageSaveSuccess(string msg)
    {
        if (OnImageSaveSuccessed != null)
            OnImageSaveSuccessed();
    }

    public void onImageSaveFailed(string msg)
    {
        if (OnImageSaveFailed != null)
            OnImageSaveFailed();
    }

    public void AddNetworkCheckCallBack(Action<string> callBack)
    {
        if (IsDevice)
        {
            // Checks requested while one is already pending all share that one reply.
            m_networkCallBack += callBack;
            AndroidHelper.getInternalAndroidObject().Call("checkNetwork", new object[0]);
            return;
        }
        // Off device, the answer is the text "true", given before this method returns.
        callBack("true");
    }

    public void onNetworkCheck(string msg)
    {
        // The callbacks are taken and cleared first, so a callback that asks for a new check is
        // kept for the next reply.
        Action<string> callBack = m_networkCallBack;
        m_networkCallBack = null;
        if (callBack != null)
            callBack(msg);
    }

    #endregion

    /// <summary>
    /// Keeps its owner so that off-device saves can report through the owner's receivers.
    /// </summary>
    public class SharePlugin
    {
        private PluginManager m_owner;

        public SharePlugin(PluginManager owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// On device the SDK saves into the album and answers onImageSaveSuccess / onImageSaveFailed.
        /// </summary>
        public bool SaveImage(string album, byte[] bytes, int length)
        {
            if (IsDevice)
                return AndroidHelper.getInternalAndroidObject().Call<bool>("saveImage", new object[] { album, bytes, length });

            string path;
            try
            {
                string dir = Path.Combine(Application.persistentDataPath, album);
                Directory.CreateDirectory(dir);
                // Each album gets its own folder, and each file is named by the local time down to
                // milliseconds.
                path = Path.Combine(dir, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".png");
                using (FileStream fs = File.Create(path))
                    fs.Write(bytes, 0, length);
            }
            catch (Exception e)
            {
                Debug.LogError("PluginManager: image not saved, " + e.Message);
                // Off device, the receivers are called directly, so the save events fire before
                // SaveImage returns.
                m_owner.onImageSaveFailed(e.Message);
                return false;
            }
            m_owner.onImageSaveSuccess(path);
            return true;
        }
    }

    /// <summary>
    /// Passes dialog and rating requests to the device SDK. Off device, they are only logged.
    /// </summary>
    public class InternalSDK
    {
        public void popAlertDialog(string msg)
        {
            if (IsDevice)
                AndroidHelper.getInternalAndroidObject().Call("popAlertDialog", new object[] { msg });
            else
                Debug.Log("popAlertDialog: " + msg);
        }

        public void rateUs()
        {
            if (IsDevice)
                AndroidHelper.getInternalAndroidObject().Call("rateUs", new object[0]);
            else
                Debug.Log("rateUs");
        }
    }
}
