/*
 * Controls the map page. Awake publishes the static Instance, and Init hides the makeup object
 * carried over from a previous page, hides the store button for unlocked full versions and loads
 * the map texture into mapMat1. After the loading screen is removed, it enters the map module,
 * manages the ad shadow and its ad-removal subscription, shows the UI, and may show a rating
 * popup.
 */
using UnityEngine;
using WFrame;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class MapPageManager : GamePageManager {

    public static MapPageManager Instance;

    [Space]
    public MapPageViewController viewController;
    public MapUIController uiController;
    public MapLayer mapLayerContainer;

    public RectTransform StoreBtn;
    public RectTransform moreBtn;

    public Material mapMat1;
    public GameObject adShadow;
    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    protected override void Init()
    {
        // The makeup object persists across scene loads, so the map hides it rather than
        // destroying it.
        if (GameDataManager.Instance.Makeup != null)
        {
            GameDataManager.Instance.Makeup.SetActive(false);
        }
        uiController.Init();
        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            StoreBtn.gameObject.SetActive(false);
        }
        if (PluginManager.Instance.IsAdRemovedByIAP)
        {
            adShadow.SetActive(false);
            moveDownBtn();
        }

        StartCoroutine(AssetKit.LoadTextureAsync("Assets/Game/Scenes/MapPage/map-DH_tex.png", delegate (Texture2D t)
        {
            // Point filtering draws texels without blending when the map is scaled.
            t.filterMode = FilterMode.Point;
            mapMat1.mainTexture = t;
        }));
    }

    private void moveDownBtn()
    {
    }

    private void moveUpBtn()
    {
    }

    public override void onIapCallback()
    {
        if (UnlockManager.instance.GetUnlockFullVersion())
        {
            StoreBtn.gameObject.SetActive(false);
        }
        if (PluginManager.Instance.IsAdRemovedByIAP)
        {
            moveDownBtn();
        }
    }

    protected override void OnLoadingRemoved()
    {
        if (GameDataManager.Instance.isFirstInMap)
        {
            ModuleManager.Instance.EnterModule("libiistyle_map", false);
            adShadow.SetActive(false);
        }
        else
        {
            ModuleManager.Instance.EnterModule("libiistyle_map", true);
            if (!PluginManager.Instance.IsAdRemovedByIAP)
            {
                adShadow.SetActive(true);
                // Removing the handler before adding it keeps a single subscription if this method
                // runs more than once.
                PluginManager.Instance.OnAdsRemoveHandler -= new Action<AdType>(onAdsRemoveHandler);
                PluginManager.Instance.OnAdsRemoveHandler += new Action<AdType>(onAdsRemoveHandler);
            }

        }
        uiController.StartCoroutine(uiController.showUI());
        int unlockCount = UnlockManager.instance.GetLvCompleteCount();
        // Every fourth completed level (4, 8, 12 …) shows the popup, unless the rating was already
        // used. A count of 0 never triggers it.
        if (unlockCount > 0 && unlockCount % 4 == 0 && !UnlockManager.instance.GetRateused())
        {
            BasePopUp.Show<RateUsPopUp>("RateUsPopUp", null);
        }
    }

    void onAdsRemoveHandler(AdType type)
    {
        // Only interstitial ad removal hides the shadow and drops the subscription; other ad types
        // are ignored.
        if(type == AdType.AdTypeInterstitialAds)
        {
            adShadow.SetActive(false);
            PluginManager.Instance.OnAdsRemoveHandler -= new Action<AdType>(onAdsRemoveHandler);
        }
    }

    void onAdsFailedHandler(AdType type)
    {
        if (type == AdType.AdTypeInterstitialAds)
        {
            adShadow.SetActive(false);
            PluginManager.Instance.OnAdsRemoveHandler -= new Action<AdType>(onAdsRemoveHandler);
        }
    }

    protected override void OnUnlockLevels()
    {
        viewController.unlockAllLevel();
    }

    public void showAllComplete()
    {
        // Plays the voice line once, then clears the first-visit flag so later calls stay silent.
        if (GameDataManager.Instance.isFirstInMap)
        {
            AudioManager.Instance.PlaySoundEffect("Map/vo/0");
            GameDataManager.Instance.isFirstInMap = false;
        }
    }
}
