/*
 * StoreWorld builds what the store, lock and icon tests share: prefabs for the two purchase
 * popups, the rate popup and the scene lock, a map scene built in code, and a Java hook that
 * Android() installs. The hook answers showAd and isNetworkAvailable from static flags. A test
 * sets those flags when it wants an ad ready or the network down, and it sends the SDK's replies
 * itself through Sdk. Every call the game makes to Java is collected in java, which the tests
 * search for purchase, query, alert and ad calls. StoreTests opens the full or the mini store from
 * the map and checks what purchases, restores, rewards, pauses and banner events unlock or move,
 * mostly through PlayerPrefs, UnlockManager and PluginManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// What the store, map and lock tests share: the map scene, the popups' prefabs, and the device SDKs' Java side
// (no ad, unpaid; the test itself says when an ad is ready and sends the SDK's answers).
public abstract class StoreWorld : GameTest
{
	/// <summary>
	/// Holds the game's calls to Java as strings such as Iap +
	/// ".onPurchase_Native(full_version,Managed)"; Android() replaces it with the new hook's list.
	/// </summary>
	protected static List<string> java = new List<string>();
	/// <summary>
	/// The hook reads these at each call, so changing one mid-test changes the next answer. Static
	/// fields outlive a test, which is why Android() resets them.
	/// </summary>
	protected static bool rewardReady, interstitialReady, online;

	protected static void Android()
	{
		rewardReady = interstitialReady = false; online = true;
		java = JavaSdk((member, args) =>
		{
			// args[0] is the ad type: a rewarded request answers rewardReady, an interstitial one
			// interstitialReady, and any other type false.
			if (member == "showAd") return (int)args[0] == (int)AdType.AdTypeRewardedAds ? rewardReady : (int)args[0] == (int)AdType.AdTypeInterstitialAds && interstitialReady;
			if (member == "isNetworkAvailable") return online;
			// Every other Java member gets null back.
			return null;
		});
	}

	/// <summary>
	/// The Image sits next to the Button because Greyed reads that Image's colour.
	/// </summary>
	static Button Btn(string name, Transform parent)
	{
		var go = Make(name, parent, true);
		go.AddComponent<Image>();
		return go.AddComponent<Button>();
	}

	/// <summary>
	/// Two separate sprites, so a test can tell by reference which lock an icon shows.
	/// </summary>
	public static readonly Sprite videoLock = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);
	public static readonly Sprite iapLock = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);

	// the map page with the store's and the lock's prefabs; the sidebar's icons locked by iconLock
	protected static MapPageManager OpenMap(ToolIconButton.LockType iconLock = ToolIconButton.LockType.Video)
	{
		// Both store prefabs get the same six buttons; the tests tell the full store from the mini
		// one by instance name.
		foreach (var name in new[] { "IapPopUp", "MiniIapPopup" })
		{
			var iap = MakePopup<IapPopUp>(name);
			iap.btnFullVersion = Btn("full", iap.container); iap.btnAllLevel = Btn("level", iap.container);
			iap.btnAllContent = Btn("content", iap.container); iap.btnNoAds = Btn("noads", iap.container);
			iap.btnRestore = Btn("restore", iap.container); iap.btnVideo = Btn("video", iap.container);
		}
		var rate = MakePopup<RateUsPopUp>("RateUsPopUp");
		rate.whyType = Make("why", rate.container); rate.notNowType = Inactive("notNow", rate.container);
		UnityHost.RegisterResource("IconParticle", new GameObject("IconParticle"));
		// RegisterPrefabs returns the icon prefab's ToolIconButton. The Toggle is added because
		// the icon tests read Toggle.interactable, and the lock type and both lock sprites set on
		// the prefab carry over to every icon made from it.
		var icon = RegisterPrefabs();
		icon.gameObject.AddComponent<Toggle>();
		icon.lockType = iconLock; icon.adUnlockSprite = videoLock; icon.iapUnlockSprite = iapLock;
		var locked = Make("SceneLocked", null, true);
		UnityHost.RegisterResource("SceneLocked", locked);
		var lk = locked.AddComponent<ScenLockedController>();
		lk.mask = Make("mask", locked.transform, true).AddComponent<Image>();
		lk.lockBtn = Btn("lock", locked.transform).transform;

		// the map scene: levels "1".."8" with colliders (locks on 2..7, the shop on 8), teach lights, the page's UI
		UnityHost.RegisterScene("MapPage", () =>
		{
			var root = Inactive("MapPage");
			MakeCamera(root.transform);
			var canvas = MakeCanvas(root.transform);
			var map = Make("map", root.transform);
			var view = map.AddComponent<MapPageViewController>();
			map.AddComponent<SpriteLayerInputManager>();
			// Levels 1 to 8 sit one unit apart from x -3.5 to 3.5 with 0.8 wide colliders, so a
			// click at a level's centre hits only that level. Locks exist for levels 2 to 7 at
			// index level minus 2, so level 5's lock is level_locks[3].
			view.level_locks = new GameObject[6];
			for (int i = 1; i <= 8; i++)
			{
				var lv = Make(i.ToString(), map.transform);
				lv.transform.position = new Vector3(i - 4.5f, 0, 0);
				lv.AddComponent<BoxCollider2D>().size = Vector2.one * 0.8f;
				if (i >= 2 && i <= 7) view.level_locks[i - 2] = Make("lock", lv.transform);
			}
			view.shopCollider = map.transform.Find("8").GetComponent<BoxCollider2D>();
			view.handTips = Inactive("hand", map.transform).transform;
			var ui = Make("ui", canvas).AddComponent<MapUIController>();
			ui.teachMask = Inactive("teachMask", canvas);
			ui.teachLights = new Transform[7];
			// Seven teach lights, each with an inactive "star" child.
			for (int i = 0; i < 7; i++)
			{
				ui.teachLights[i] = Inactive("light" + i, canvas).transform;
				Inactive("star", ui.teachLights[i]);
			}
			ui.btnHome = UI("home", canvas, false);
			ui.btnStore = UI("store", canvas, false);
			var page = root.AddComponent<MapPageManager>();
			page.viewController = view; page.uiController = ui;
			page.StoreBtn = UI("StoreBtn", ui.btnStore);
			page.moreBtn = UI("more", canvas);
			page.mapMat1 = new Material((Shader)null);
			page.adShadow = Inactive("adShadow", canvas);
			page.bottomAnchor = UI("bottom", canvas);
			page.quanpingsmallParticle = Make("spark", root.transform).AddComponent<Particle2DSystem>();
			page.togetherParticle = Make("together", root.transform).AddComponent<ParticleSystem>();
			root.SetActive(true);
		});
		return LoadMap();
	}

	/// <summary>
	/// Loading.Create, then 0.2 s of run time, after which MapPageManager.Instance is expected to
	/// be the new page.
	/// </summary>
	protected static MapPageManager LoadMap()
	{
		Loading.Create("MapPage");
		UnityHost.Run(0.2f);
		return MapPageManager.Instance;
	}

	/// <summary>
	/// Clicks the world position of the named level, e.g. x 0.5 for "5".
	/// </summary>
	protected static void ClickLevel(string level) { Click(MapPageManager.Instance.viewController.transform.Find(level).position); }

	// a locked level of the map, all levels reached, tapped on Android: the mini store it opens
	protected static IapPopUp MiniStore(string level)
	{
		Android();
		// Level 8 is saved as reached before the map loads. A tapped locked level then opens a
		// popup within 2 s, and its clone name tells it from the full store's "IapPopUp(Clone)".
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		OpenMap();
		ClickLevel(level);
		UnityHost.Run(2f);
		var mini = Find<IapPopUp>();
		Assert.Equal("MiniIapPopup(Clone)", mini.name);
		return mini;
	}

	/// <summary>
	/// The unlock time as DateTime ticks in a string, the form the icon test saves under an item's
	/// key. 23 hours ago leaves HairStyle_4 open and 25 hours ago leaves HairStyle_6 locked.
	/// </summary>
	protected static string HoursAgo(double hours) { return DateTime.Now.AddHours(-hours).Ticks.ToString(); }
}

public class StoreTests : StoreWorld
{
	/// <summary>
	/// An owned button is both disabled and tinted gray; either one alone does not count.
	/// </summary>
	static bool Greyed(Button b) { return !b.enabled && b.GetComponent<Image>().color == Color.gray; }

	/// <summary>
	/// The store opens through CommUIButtonController.OnClickStore on an object under the tagged
	/// canvas, and 2 s lets the popup appear.
	/// </summary>
	static IapPopUp OpenStore()
	{
		OpenMap();
		Make("buttons", GameObject.FindWithTag("Canvas").transform).AddComponent<CommUIButtonController>().OnClickStore();
		UnityHost.Run(2f);
		return Find<IapPopUp>();
	}

	[Fact]
	public void StoreGreysWhatIsOwnedAndOnlyTheSdksPurchaseUnlocks()
	{
		Android();
		// Levels and no-ads are owned before the store opens, so they are greyed while content and
		// the full version stay buyable, with the full version button enlarged.
		PlayerPrefs.SetInt("all_level", 1); PlayerPrefs.SetInt("no_ads", 1);
		var store = OpenStore();

		Assert.True(Greyed(store.btnAllLevel) && Greyed(store.btnNoAds));
		Assert.False(Greyed(store.btnAllContent) || Greyed(store.btnFullVersion));
		Assert.True(store.btnFullVersion.transform.localScale.x > 1f);

		// Buying content at first only calls the Java purchase; nothing is saved until
		// onPurchaseSuccess comes back.
		store.OnClickGetAllContent();
		UnityHost.Run(1f);
		Assert.Contains(Iap + ".onPurchase_Native(all_content,Managed)", java);
		Assert.Equal(0, PlayerPrefs.GetInt("all_content"));
		Assert.True(MapPageManager.Instance.StoreBtn.gameObject.activeInHierarchy);

		// With levels, no-ads and content all owned, the full version greys too and the store
		// button hides, while the popup itself stays open.
		Sdk("onPurchaseSuccess", "all_content");
		UnityHost.Run(3f);
		Assert.Equal(1, PlayerPrefs.GetInt("all_content"));
		Assert.True(Greyed(store.btnAllContent) && Greyed(store.btnFullVersion));
		Assert.False(MapPageManager.Instance.StoreBtn.gameObject.activeInHierarchy);
		Assert.True(store);
	}

	[Fact]
	public void WithoutADeviceStorePurchasesAndRestoresAnswerUnpaid()
	{
		// Android() is not called here. The first purchase puts up a single BlockLayer. Within a
		// second the purchase and the restore are answered as unpaid in the log, the blocker is
		// gone and nothing is unlocked.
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
		Android();
		// The three alerts follow from the order of steps: content is already owned, the network
		// goes down before no-ads is tried, and full_version is saved before the restore.
		// Split('(', ')')[1] takes the text inside the alert call's brackets, and no Iap + ".on"
		// call is made.
		PlayerPrefs.SetInt("all_content", 1);
		var store = OpenStore();
		store.OnClickGetAllContent();
		online = false;
		store.OnClickGetNoAds();
		PlayerPrefs.SetInt("full_version", 1);
		store.OnClickRestore();

		Assert.Equal(new[] { "You've already purchased this item.", "Please connect to internet and try again!", "You've already purchased all items." },
			java.FindAll(c => c.StartsWith(Internal + ".popAlertDialog(")).ConvertAll(c => c.Split('(', ')')[1]));
		Assert.DoesNotContain(java, c => c.StartsWith(Iap + ".on"));
	}

	[Fact]
	public void RestoreUnlocksWhatTheStoreReports()
	{
		// Restore sends a query call to Java. What unlocks comes from the items named in
		// onRestoreSuccess, here levels and no-ads, so content stays buyable.
		Android();
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		var store = OpenStore();
		store.OnClickRestore();
		Assert.Contains(Iap + ".onQuery_Native(False)", java);

		Sdk("onRestoreSuccess", "all_level,no_ads");
		UnityHost.Run(1f);
		Assert.True(Greyed(store.btnAllLevel) && Greyed(store.btnNoAds));
		Assert.False(Greyed(store.btnAllContent));
		// Every lock on the map hides, and PluginManager records ads as removed.
		Assert.All(MapPageManager.Instance.viewController.level_locks, l => Assert.False(l.activeSelf));
		Assert.True(PluginManager.Instance.IsAdRemovedByIAP);
	}

	[Fact]
	public void FullVersionFromTheMiniStoreUnlocksEverythingAndClosesIt()
	{
		// The mini store has no content button. Buying the full version calls Java but leaves
		// level 5's lock, level_locks[3], in place until the success comes back.
		var mini = MiniStore("5");
		var page = MapPageManager.Instance;
		Assert.False(mini.btnAllContent.gameObject.activeSelf);

		mini.OnClickGetFullVersion();
		Assert.Contains(Iap + ".onPurchase_Native(full_version,Managed)", java);
		Assert.True(page.viewController.level_locks[3].activeSelf);

		Sdk("onPurchaseSuccess", "full_version");
		UnityHost.Run(3f);
		// Success unlocks content as well, removes ads through Java's removeAd, hides every lock
		// and the store button, and destroys the mini store, which Unity's bool conversion then
		// reports as false.
		Assert.True(UnlockManager.instance.GetUnlockFullVersion() && UnlockManager.instance.GetUnlockAllContent());
		Assert.True(PluginManager.Instance.IsAdRemovedByIAP);
		Assert.Contains(Ads + ".removeAd(1)", java);
		Assert.All(page.viewController.level_locks, l => Assert.False(l.activeSelf));
		Assert.False(page.StoreBtn.gameObject.activeInHierarchy);
		Assert.False(mini);
	}

	/// <summary>
	/// Names of the icons whose click went through; cleared at the start of each Icons call.
	/// </summary>
	static List<string> clicked = new List<string>();

	static RectTransform Icons()
	{
		clicked.Clear();
		var content = (RectTransform)Make("icons", GameObject.FindWithTag("Canvas").transform, true).transform;
		// Builds hair icons through the page's CreateIcons under a new object on the canvas. The
		// tests find them as item_1 to item_6, with saved unlocks under "HairStyle_" plus the
		// number, and the callback records each icon whose click passes its lock.
		var icons = GamePageManager.gamePageInstance.CreateIcons(content, "hairIcons", true, 1, 6, "Icons/hairStyle/", "HairStyle_",
			rt => clicked.Add(rt.name), false, 0);
		UnityHost.Run(0.2f);
		return icons;
	}

	static void Tap(RectTransform icons, string item)
	{
		// Calls the click handler directly, without an event system.
		icons.Find(item).GetComponent<ToolIconButton>().OnPointerClick(new PointerEventData(null));
	}

	static Image LockOf(RectTransform icons, string item)
	{
		// A locked icon carries a "lockImg" child; null means the icon is open.
		var l = icons.Find(item + "/lockImg");
		return l ? l.GetComponent<Image>() : null;
	}

	[Fact]
	public void LockedVideoIconUnlocksOnlyByTheRewardAndForADay()
	{
		Android();
		// Video unlocks last a day: HairStyle_4, saved 23 hours ago, is still open, HairStyle_6,
		// saved 25 hours ago, is locked again, and item_1 has no lock at all.
		PlayerPrefs.SetString("HairStyle_4", HoursAgo(23));
		PlayerPrefs.SetString("HairStyle_6", HoursAgo(25));
		OpenMap();
		var icons = Icons();
		Assert.Equal(videoLock, LockOf(icons, "item_2").sprite);
		Assert.False(icons.Find("item_2").GetComponent<Toggle>().interactable);
		Assert.Null(LockOf(icons, "item_1"));
		Assert.Null(LockOf(icons, "item_4"));
		Assert.NotNull(LockOf(icons, "item_6"));

		// With no ad ready the tap on item_2 does nothing, so only item_1's click is recorded.
		Tap(icons, "item_1");
		Tap(icons, "item_2");
		UnityHost.Run(1f);
		Assert.Equal(new[] { "item_1" }, clicked.ToArray());
		Assert.NotNull(LockOf(icons, "item_2"));

		// With an ad ready the tap asks Java to show one. The reward result lifts the lock, makes
		// the toggle interactable, saves HairStyle_2 and lets the next tap through.
		rewardReady = true;
		Tap(icons, "item_2");
		Assert.Contains(Ads + ".showAd(2)", java);
		Sdk("onRewardResult", "HairStyle_2,1,false");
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
		// Icons from a prefab locked by purchase show iapLock, and tapping one opens the full
		// store instead of an ad.
		OpenMap(ToolIconButton.LockType.Iap);
		var icons = Icons();
		Assert.Equal(iapLock, LockOf(icons, "item_2").sprite);

		Tap(icons, "item_2");
		UnityHost.Run(2f);
		Assert.Equal("IapPopUp(Clone)", Find<IapPopUp>().name);
		Assert.Empty(clicked);

		// After the content purchase, Unlock(false) lifts the lock without saving a key for the
		// item, unlike the video unlock; icons built afterwards start open.
		Sdk("onPurchaseSuccess", "all_content");
		icons.Find("item_2").GetComponent<ToolIconButton>().Unlock(false);
		UnityHost.Run(0.1f);
		Assert.Null(LockOf(icons, "item_2"));
		Assert.False(PlayerPrefs.HasKey("HairStyle_2"));
		Assert.Null(LockOf(Icons(), "item_4"));
	}

	[Fact]
	public void LockedSceneShowsTheLockAndItsVideoUnlockIsSaved()
	{
		Android();
		var page = OpenMap();
		int removed = 0;
		// A level not yet unlocked shows the lock and a mini store of type Full_Level.
		page.ShowSceneLock(UnlockManager.Level3, () => removed++);
		UnityHost.Run(2f);
		var mini = Find<IapPopUp>();
		Assert.True(Find<ScenLockedController>());
		Assert.Equal(IapPopUp.IapShopType.Full_Level, mini.shopType);

		rewardReady = true;
		// The watched reward runs the callback once, removes the lock and saves Level3 as 1.
		mini.OnClickVideo();
		Sdk("onRewardResult", "Level3,1,false");
		UnityHost.Run(3f);
		Assert.Equal(1, removed);
		Assert.False(Find<ScenLockedController>());
		Assert.Equal(1, PlayerPrefs.GetInt(UnlockManager.Level3));

		// Once Level3 is saved, ShowSceneLock runs the callback at once, before any frame passes,
		// and shows no lock.
		page.ShowSceneLock(UnlockManager.Level3, () => removed++);
		Assert.Equal(2, removed);
		UnityHost.Run(1f);
		Assert.False(Find<ScenLockedController>());
	}

	[Fact]
	public void PauseBlocksThePageUntilTheInterstitialIsRemovedUnlessAdsAreBought()
	{
		Android();
		OpenMap();
		// On Android, pausing puts up an ad BlockLayer. onAdsShow with 0 stops time, onAdsRemove
		// with 0 restores it, and the blocker is gone a second later.
		UnityHost.Pause(true);
		Assert.True(Find<BlockLayer>().isAdBlock);

		Sdk("onAdsShow", "0");
		Assert.Equal(0f, Time.timeScale);
		Sdk("onAdsRemove", "0");
		Assert.Equal(1f, Time.timeScale);
		UnityHost.Run(1f);
		Assert.Null(Find<BlockLayer>());

		UnityHost.SetPlatform(RuntimePlatform.WindowsPlayer); // off a device no ad removes it: resuming does
		UnityHost.Pause(true);
		UnityHost.Pause(false);
		UnityHost.Run(1f);
		Assert.Null(Find<BlockLayer>());

		// With ads bought, pausing puts up no blocker.
		PluginManager.Instance.IsAdRemovedByIAP = true;
		UnityHost.Pause(true);
		Assert.Null(Find<BlockLayer>());
	}

	[Fact]
	public void BannerMovesTheBottomButtons()
	{
		Android();
		var page = OpenMap();
		// The bottom buttons start at y 175, drop to 80 on onAdsRemove with 1 and go back up on
		// onAdsShow with 1.
		Assert.Equal(new Vector2(75f, 175f), page.bottomAnchor.anchoredPosition);
		Sdk("onAdsRemove", "1");
		Assert.Equal(new Vector2(75f, 80f), page.bottomAnchor.anchoredPosition);
		Sdk("onAdsShow", "1");
		Assert.Equal(new Vector2(75f, 175f), page.bottomAnchor.anchoredPosition);
	}

	[Fact]
	public void MapLevelOnlyGrowsAndTheFullVersionIsItsOwnOrTheThreePurchases()
	{
		// SetMapLevel keeps the higher level: 5 then 3 leaves 5.
		UnlockManager.instance.SetMapLevel(5);
		UnlockManager.instance.SetMapLevel(3);
		Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());

		// Content and all levels do not make the full version until no-ads, read from
		// PluginManager.IsAdRemovedByIAP, is also owned.
		UnlockManager.instance.SaveUnlockAllContent();
		UnlockManager.instance.SaveUnlockAllLevel();
		Assert.False(UnlockManager.instance.GetUnlockFullVersion());
		PluginManager.Instance.IsAdRemovedByIAP = true;
		Assert.True(UnlockManager.instance.GetUnlockFullVersion());

		// From empty prefs, saving the full version alone makes content, all levels and the Level7
		// scene report unlocked.
		PlayerPrefs.DeleteAll();
		UnlockManager.instance.SaveUnlockFullVersion();
		Assert.True(UnlockManager.instance.GetUnlockAllContent() && UnlockManager.instance.GetUnlockAllLevel());
		Assert.True(UnlockManager.instance.GetMapSceneUnlockStatus(UnlockManager.Level7));
	}
}
