using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// What the store, map and lock tests share: the map scene, the popups' prefabs, and the Java-side stand-ins of the
// device SDKs (no ad, unpaid; the test itself says when an ad is ready and sends the SDK's answers).
static class StoreWorld
{
	public static readonly List<string> java = new List<string>();
	public static bool rewardReady, interstitialReady, online;

	public static void Android()
	{
		java.Clear(); rewardReady = interstitialReady = false; online = true;
		UnityHost.SetPlatform(RuntimePlatform.Android);
		foreach (var cls in new[] { "com.common.android.InternalInterfaceManager", "com.common.android.ads.AdsManager",
			"com.common.android.analyticscenter.AnalyticsManager", "com.common.android.permission.PermissionHelper",
			"com.common.android.moregame.MoreGames", "com.common.android.iap.SSCIAPHelper" })
			UnityHost.RegisterJava(cls, (self, member, args) =>
			{
				if (self == null) return null;
				java.Add(member + "(" + string.Join(",", args) + ")");
				if (member == "showAd") return (int)args[0] == (int)AdType.AdTypeRewardedAds ? rewardReady : (int)args[0] == (int)AdType.AdTypeInterstitialAds && interstitialReady;
				if (member == "isNetworkAvailable") return online;
				return null;
			});
	}

	// the SDK's answer, as the device sends it to PluginManager's GameObject
	public static void Sdk(string message, string arg) { PluginManager.Instance.gameObject.SendMessage(message, arg); }

	public static GameObject Go(string name, Transform parent, bool active = true, bool ui = false)
	{
		var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	static T Popup<T>(string name) where T : BasePopUp
	{
		var go = Go(name, null, true, true);
		UnityHost.RegisterResource(name, go);
		var p = go.AddComponent<T>();
		p.mask = Go("mask", go.transform, true, true).AddComponent<Image>();
		p.container = (RectTransform)Go("container", go.transform, true, true).transform;
		return p;
	}

	static Button Btn(string name, Transform parent)
	{
		var go = Go(name, parent, true, true);
		go.AddComponent<Image>();
		return go.AddComponent<Button>();
	}

	public static readonly Sprite videoLock = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);
	public static readonly Sprite iapLock = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);

	public static void Prefabs(ToolIconButton.LockType iconLock = ToolIconButton.LockType.Video)
	{
		foreach (var name in new[] { "IapPopUp", "MiniIapPopup" })
		{
			var iap = Popup<IapPopUp>(name);
			iap.btnFullVersion = Btn("full", iap.container); iap.btnAllLevel = Btn("level", iap.container);
			iap.btnAllContent = Btn("content", iap.container); iap.btnNoAds = Btn("noads", iap.container);
			iap.btnRestore = Btn("restore", iap.container); iap.btnVideo = Btn("video", iap.container);
		}
		var rate = Popup<RateUsPopUp>("RateUsPopUp");
		rate.whyType = Go("why", rate.container); rate.notNowType = Go("notNow", rate.container, false);
		foreach (var name in new[] { "BlockLayer", "BlockLayer2", "BlockLayer3" })
		{
			var block = new GameObject(name);
			UnityHost.RegisterResource(name, block);
			block.AddComponent<BlockLayer>().isAdBlock = name == "BlockLayer";
		}
		UnityHost.RegisterResource("IconParticle", new GameObject("IconParticle"));
		UnityHost.RegisterResource("VIcons", Go("VIcons", null, true, true));
		var item = Go("Item", null, true, true);
		UnityHost.RegisterResource("Item", item);
		item.AddComponent<Image>();
		item.AddComponent<Toggle>();
		Go("icon", item.transform, true, true).AddComponent<Image>();
		var icon = item.AddComponent<ToolIconButton>();
		icon.lockType = iconLock; icon.adUnlockSprite = videoLock; icon.iapUnlockSprite = iapLock;
		var locked = Go("SceneLocked", null, true, true);
		UnityHost.RegisterResource("SceneLocked", locked);
		var lk = locked.AddComponent<ScenLockedController>();
		lk.mask = Go("mask", locked.transform, true, true).AddComponent<Image>();
		lk.lockBtn = Btn("lock", locked.transform).transform;
	}

	// the map scene: levels "1".."8" with colliders (locks on 2..7, the shop on 8), teach lights, the page's UI
	public static void MapScene()
	{
		UnityHost.RegisterScene("MapPage", () =>
		{
			var root = Go("MapPage", null, false);
			var cam = Go("Main Camera", root.transform);
			cam.tag = "MainCamera"; cam.AddComponent<Camera>(); cam.transform.position = new Vector3(0, 0, -10);
			var canvas = Go("Canvas", root.transform, true, true).transform;
			canvas.tag = "Canvas";
			var map = Go("map", root.transform);
			var view = map.AddComponent<MapPageViewController>();
			map.AddComponent<SpriteLayerInputManager>();
			view.level_locks = new GameObject[6];
			for (int i = 1; i <= 8; i++)
			{
				var lv = Go(i.ToString(), map.transform);
				lv.transform.position = new Vector3(i - 4.5f, 0, 0);
				lv.AddComponent<BoxCollider2D>().size = Vector2.one * 0.8f;
				if (i >= 2 && i <= 7) view.level_locks[i - 2] = Go("lock", lv.transform);
			}
			view.shopCollider = map.transform.Find("8").GetComponent<BoxCollider2D>();
			view.handTips = Go("hand", map.transform, false).transform;
			var ui = Go("ui", canvas).AddComponent<MapUIController>();
			ui.teachMask = Go("teachMask", canvas, false);
			ui.teachLights = new Transform[7];
			for (int i = 0; i < 7; i++)
			{
				ui.teachLights[i] = Go("light" + i, canvas, false).transform;
				Go("star", ui.teachLights[i], false);
			}
			ui.btnHome = (RectTransform)Go("home", canvas, false, true).transform;
			ui.btnStore = (RectTransform)Go("store", canvas, false, true).transform;
			var page = root.AddComponent<MapPageManager>();
			page.viewController = view; page.uiController = ui;
			page.StoreBtn = (RectTransform)Go("StoreBtn", ui.btnStore, true, true).transform;
			page.moreBtn = (RectTransform)Go("more", canvas, true, true).transform;
			page.mapMat1 = new Material((Shader)null);
			page.adShadow = Go("adShadow", canvas, false);
			page.bottomAnchor = (RectTransform)Go("bottom", canvas, true, true).transform;
			page.quanpingsmallParticle = Go("spark", root.transform).AddComponent<Particle2DSystem>();
			page.togetherParticle = Go("together", root.transform).AddComponent<ParticleSystem>();
			root.SetActive(true);
		});
	}

	public static MapPageManager LoadMap()
	{
		Loading.Create("MapPage");
		UnityHost.Run(0.2f);
		return MapPageManager.Instance;
	}

	public static void ClickLevel(string level)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(MapPageManager.Instance.viewController.transform.Find(level).position);
		UnityHost.SetMouse(p, true); UnityHost.Step();
		UnityHost.SetMouse(p, false); UnityHost.Step();
	}

	public static string HoursAgo(double hours) { return DateTime.Now.AddHours(-hours).Ticks.ToString(); }
}

public class StoreTests : GameTest
{
	static bool Greyed(Button b) { return !b.enabled && b.GetComponent<Image>().color == Color.gray; }

	static IapPopUp OpenStore()
	{
		StoreWorld.Prefabs(); StoreWorld.MapScene(); StoreWorld.LoadMap();
		StoreWorld.Go("buttons", GameObject.FindWithTag("Canvas").transform).AddComponent<CommUIButtonController>().OnClickStore();
		UnityHost.Run(2f);
		return UnityEngine.Object.FindObjectOfType<IapPopUp>();
	}

	[Fact]
	public void StoreGreysWhatIsOwnedAndOnlyTheSdksPurchaseUnlocks()
	{
		StoreWorld.Android();
		PlayerPrefs.SetInt("all_level", 1); PlayerPrefs.SetInt("no_ads", 1);
		var store = OpenStore();

		Assert.True(Greyed(store.btnAllLevel) && Greyed(store.btnNoAds));
		Assert.False(Greyed(store.btnAllContent) || Greyed(store.btnFullVersion));
		Assert.True(store.btnFullVersion.transform.localScale.x > 1f);

		store.OnClickGetAllContent();
		UnityHost.Run(1f);
		Assert.Contains("onPurchase_Native(all_content,Managed)", StoreWorld.java);
		Assert.Equal(0, PlayerPrefs.GetInt("all_content"));
		Assert.True(MapPageManager.Instance.StoreBtn.gameObject.activeInHierarchy);

		StoreWorld.Sdk("onPurchaseSuccess", "all_content");
		UnityHost.Run(3f);
		Assert.Equal(1, PlayerPrefs.GetInt("all_content"));
		Assert.True(Greyed(store.btnAllContent) && Greyed(store.btnFullVersion));
		Assert.False(MapPageManager.Instance.StoreBtn.gameObject.activeInHierarchy);
		Assert.True(store);
	}

	[Fact]
	public void WithoutADeviceStorePurchasesAndRestoresAnswerUnpaid()
	{
		var store = OpenStore();
		store.OnClickGetFullVersion();
		Assert.Single(UnityEngine.Object.FindObjectsOfType<BlockLayer>());
		store.OnClickGetNoAds();
		store.OnClickRestore();
		UnityHost.Run(1f);

		Assert.Empty(UnityEngine.Object.FindObjectsOfType<BlockLayer>());
		Assert.Contains(UnityHost.log, l => l.Contains("full_version not purchased"));
		Assert.Contains(UnityHost.log, l => l.Contains("nothing restored"));
		Assert.False(UnlockManager.instance.GetUnlockFullVersion());
		Assert.False(PluginManager.Instance.IsAdRemovedByIAP);
	}

	[Fact]
	public void OwnedItemsAndNoNetworkAnswerWithTheAlert()
	{
		StoreWorld.Android();
		PlayerPrefs.SetInt("all_content", 1);
		var store = OpenStore();
		store.OnClickGetAllContent();
		StoreWorld.online = false;
		store.OnClickGetNoAds();
		PlayerPrefs.SetInt("full_version", 1);
		store.OnClickRestore();

		Assert.Equal(new[] { "popAlertDialog(You've already purchased this item.)", "popAlertDialog(Please connect to internet and try again!)",
			"popAlertDialog(You've already purchased all items.)" }, StoreWorld.java.FindAll(c => c.StartsWith("popAlertDialog")));
		Assert.DoesNotContain(StoreWorld.java, c => c.StartsWith("onPurchase_Native") || c.StartsWith("onQuery_Native"));
	}

	[Fact]
	public void RestoreUnlocksWhatTheStoreReports()
	{
		StoreWorld.Android();
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		var store = OpenStore();
		store.OnClickRestore();
		Assert.Contains("onQuery_Native(False)", StoreWorld.java);

		StoreWorld.Sdk("onRestoreSuccess", "all_level,no_ads");
		UnityHost.Run(1f);
		Assert.True(Greyed(store.btnAllLevel) && Greyed(store.btnNoAds));
		Assert.False(Greyed(store.btnAllContent));
		Assert.All(MapPageManager.Instance.viewController.level_locks, l => Assert.False(l.activeSelf));
		Assert.True(PluginManager.Instance.IsAdRemovedByIAP);
	}

	[Fact]
	public void FullVersionFromTheMiniStoreUnlocksEverythingAndClosesIt()
	{
		StoreWorld.Android();
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		var page = StoreWorld.LoadMap();
		StoreWorld.ClickLevel("5");
		UnityHost.Run(2f);
		var mini = UnityEngine.Object.FindObjectOfType<IapPopUp>();
		Assert.Equal("MiniIapPopup(Clone)", mini.name);
		Assert.False(mini.btnAllContent.gameObject.activeSelf);

		mini.OnClickGetFullVersion();
		Assert.Contains("onPurchase_Native(full_version,Managed)", StoreWorld.java);
		Assert.True(page.viewController.level_locks[3].activeSelf);

		StoreWorld.Sdk("onPurchaseSuccess", "full_version");
		UnityHost.Run(3f);
		Assert.True(UnlockManager.instance.GetUnlockFullVersion() && UnlockManager.instance.GetUnlockAllContent());
		Assert.True(PluginManager.Instance.IsAdRemovedByIAP);
		Assert.Contains("removeAd(1)", StoreWorld.java);
		Assert.All(page.viewController.level_locks, l => Assert.False(l.activeSelf));
		Assert.False(page.StoreBtn.gameObject.activeInHierarchy);
		Assert.False(mini);
	}

	static List<string> clicked = new List<string>();

	static RectTransform Icons()
	{
		clicked.Clear();
		var content = (RectTransform)StoreWorld.Go("icons", GameObject.FindWithTag("Canvas").transform, true, true).transform;
		var icons = GamePageManager.gamePageInstance.CreateIcons(content, "hairIcons", true, 1, 6, "Icons/hairStyle/", "HairStyle_",
			rt => clicked.Add(rt.name), false, 0);
		UnityHost.Run(0.2f);
		return icons;
	}

	static void Tap(RectTransform icons, string item)
	{
		icons.Find(item).GetComponent<ToolIconButton>().OnPointerClick(new PointerEventData(null));
	}

	static Image LockOf(RectTransform icons, string item)
	{
		var l = icons.Find(item + "/lockImg");
		return l ? l.GetComponent<Image>() : null;
	}

	[Fact]
	public void LockedVideoIconUnlocksOnlyByTheRewardAndForADay()
	{
		StoreWorld.Android();
		PlayerPrefs.SetString("HairStyle_4", StoreWorld.HoursAgo(23));
		PlayerPrefs.SetString("HairStyle_6", StoreWorld.HoursAgo(25));
		StoreWorld.Prefabs(); StoreWorld.MapScene(); StoreWorld.LoadMap();
		var icons = Icons();
		Assert.Equal(StoreWorld.videoLock, LockOf(icons, "item_2").sprite);
		Assert.False(icons.Find("item_2").GetComponent<Toggle>().interactable);
		Assert.Null(LockOf(icons, "item_1"));
		Assert.Null(LockOf(icons, "item_4"));
		Assert.NotNull(LockOf(icons, "item_6"));

		Tap(icons, "item_1");
		Tap(icons, "item_2");
		UnityHost.Run(1f);
		Assert.Equal(new[] { "item_1" }, clicked.ToArray());
		Assert.NotNull(LockOf(icons, "item_2"));

		StoreWorld.rewardReady = true;
		Tap(icons, "item_2");
		Assert.Contains("showAd(2)", StoreWorld.java);
		StoreWorld.Sdk("onRewardResult", "HairStyle_2,1,false");
		UnityHost.Run(1f);
		Assert.Null(LockOf(icons, "item_2"));
		Assert.True(icons.Find("item_2").GetComponent<Toggle>().interactable);
		Assert.True(PlayerPrefs.HasKey("HairStyle_2"));
		Tap(icons, "item_2");
		Assert.Equal(new[] { "item_1", "item_2" }, clicked.ToArray());
	}

	[Fact]
	public void LockedIapIconOpensTheStoreAndAContentPurchaseLiftsTheLock()
	{
		StoreWorld.Prefabs(ToolIconButton.LockType.Iap); StoreWorld.MapScene(); StoreWorld.LoadMap();
		var icons = Icons();
		Assert.Equal(StoreWorld.iapLock, LockOf(icons, "item_2").sprite);

		Tap(icons, "item_2");
		UnityHost.Run(2f);
		Assert.Equal("IapPopUp(Clone)", UnityEngine.Object.FindObjectOfType<IapPopUp>().name);
		Assert.Empty(clicked);

		StoreWorld.Sdk("onPurchaseSuccess", "all_content");
		icons.Find("item_2").GetComponent<ToolIconButton>().Unlock(false);
		UnityHost.Run(0.1f);
		Assert.Null(LockOf(icons, "item_2"));
		Assert.False(PlayerPrefs.HasKey("HairStyle_2"));
		Assert.Null(LockOf(Icons(), "item_4"));
	}

	[Fact]
	public void LockedSceneShowsTheLockAndItsVideoUnlockIsSaved()
	{
		StoreWorld.Android();
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		var page = StoreWorld.LoadMap();
		int removed = 0;
		page.ShowSceneLock(UnlockManager.Level3, () => removed++);
		UnityHost.Run(2f);
		var mini = UnityEngine.Object.FindObjectOfType<IapPopUp>();
		Assert.True(UnityEngine.Object.FindObjectOfType<ScenLockedController>());
		Assert.Equal(IapPopUp.IapShopType.Full_Level, mini.shopType);

		StoreWorld.rewardReady = true;
		mini.OnClickVideo();
		StoreWorld.Sdk("onRewardResult", "Level3,1,false");
		UnityHost.Run(3f);
		Assert.Equal(1, removed);
		Assert.False(UnityEngine.Object.FindObjectOfType<ScenLockedController>());
		Assert.Equal(1, PlayerPrefs.GetInt(UnlockManager.Level3));

		page.ShowSceneLock(UnlockManager.Level3, () => removed++);
		Assert.Equal(2, removed);
		UnityHost.Run(1f);
		Assert.False(UnityEngine.Object.FindObjectOfType<ScenLockedController>());
	}

	[Fact]
	public void PauseBlocksThePageUntilTheInterstitialIsRemovedUnlessAdsAreBought()
	{
		StoreWorld.Android();
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		var page = StoreWorld.LoadMap();
		page.gameObject.SendMessage("OnApplicationPause", true);
		Assert.True(UnityEngine.Object.FindObjectOfType<BlockLayer>().isAdBlock);

		StoreWorld.Sdk("onAdsShow", "0");
		Assert.Equal(0f, Time.timeScale);
		StoreWorld.Sdk("onAdsRemove", "0");
		Assert.Equal(1f, Time.timeScale);
		UnityHost.Run(1f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<BlockLayer>());

		PluginManager.Instance.IsAdRemovedByIAP = true;
		page.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Null(UnityEngine.Object.FindObjectOfType<BlockLayer>());
	}

	[Fact]
	public void BannerMovesTheBottomButtons()
	{
		StoreWorld.Android();
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		var page = StoreWorld.LoadMap();
		Assert.Equal(new Vector2(75f, 175f), page.bottomAnchor.anchoredPosition);
		StoreWorld.Sdk("onAdsRemove", "1");
		Assert.Equal(new Vector2(75f, 80f), page.bottomAnchor.anchoredPosition);
		StoreWorld.Sdk("onAdsShow", "1");
		Assert.Equal(new Vector2(75f, 175f), page.bottomAnchor.anchoredPosition);
	}

	[Fact]
	public void MapLevelOnlyGrowsAndTheFullVersionIsItsOwnOrTheThreePurchases()
	{
		UnlockManager.instance.SetMapLevel(5);
		UnlockManager.instance.SetMapLevel(3);
		Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());

		UnlockManager.instance.SaveUnlockAllContent();
		UnlockManager.instance.SaveUnlockAllLevel();
		Assert.False(UnlockManager.instance.GetUnlockFullVersion());
		PluginManager.Instance.IsAdRemovedByIAP = true;
		Assert.True(UnlockManager.instance.GetUnlockFullVersion());

		PlayerPrefs.DeleteAll();
		UnlockManager.instance.SaveUnlockFullVersion();
		Assert.True(UnlockManager.instance.GetUnlockAllContent() && UnlockManager.instance.GetUnlockAllLevel());
		Assert.True(UnlockManager.instance.GetMapSceneUnlockStatus(UnlockManager.Level7));
	}
}
