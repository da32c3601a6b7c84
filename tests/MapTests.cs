/*
 * Tests the map (level select) page by driving it through the test host. Each test seeds saved
 * prefs or host flags, then opens or reloads the map, advances simulated time with UnityHost.Run,
 * and checks the scene name, popups, lock objects and recorded native calls. Prefs persist across
 * a reload inside one test, so the order of steps within a test matters.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The map page (level select); its builders are StoreWorld's, in StoreTests.cs.
public class MapTests : StoreWorld
{
	/// <summary>
	/// Reads the scene name afresh on each use, so it shows scene loads that happen during
	/// UnityHost.Run.
	/// </summary>
	static string Scene { get { return SceneManager.GetActiveScene().name; } }

	[Fact]
	public void MapTeachesTheLevelsReachedAndPlaysItsVoiceOnlyOnTheFirstVisit()
	{
		// With UnlockMapLevel at 3, the test expects three of the seven teach lights to be lit.
		// The third light (index 2) is scaled to 2 with its child on, and level "3"'s collider is
		// off while the teach mask is up.
		PlayerPrefs.SetInt("UnlockMapLevel", 3);
		var page = OpenMap();
		UnityHost.Run(1.5f);

		Assert.Equal("MapPage", Scene);
		Assert.Null(Loading.current);
		Assert.True(page.uiController.teachMask.activeSelf);
		Assert.Equal(new[] { true, true, true, false, false, false, false },
			Array.ConvertAll(page.uiController.teachLights, l => l.gameObject.activeSelf));
		Assert.Equal(2f, page.uiController.teachLights[2].localScale.x, 3);
		Assert.True(page.uiController.teachLights[2].GetChild(0).gameObject.activeSelf);
		Assert.False(page.uiController.teachLights[1].GetChild(0).gameObject.activeSelf);
		Assert.False(page.viewController.transform.Find("3").GetComponent<BoxCollider2D>().enabled);
		Assert.True(page.StoreBtn.gameObject.activeInHierarchy);
		Assert.False(page.adShadow.activeSelf);
		Assert.NotNull(page.mapMat1.mainTexture);

		// Across both visits exactly one log line ends in Map/vo/0, so the voice plays on the
		// first visit only.
		page = LoadMap();
		UnityHost.Run(1.5f);
		Assert.Single(UnityHost.log.FindAll(l => l.EndsWith("Map/vo/0")));
		Assert.False(page.adShadow.activeSelf);
	}

	[Fact]
	public void AdShadowStaysWhileTheMapsInterstitialShowsAndTheFullVersionHidesTheStoreButtonAndShowsNoAd()
	{
		// On Android, with an interstitial ready and the first-visit flag cleared, the map sends
		// its screen event and showAd(0), and raises the ad shadow. The onAdsRemove callback with
		// "0" lowers the shadow again.
		Android();
		interstitialReady = true;
		GameDataManager.Instance.isFirstInMap = false;
		var page = OpenMap();
		UnityHost.Run(1f);

		Assert.Contains(Analytics + ".sendScreenEvent(libiistyle_map)", java);
		Assert.Contains(Ads + ".showAd(0)", java);
		Assert.True(page.adShadow.activeSelf);
		Sdk("onAdsRemove", "0");
		Assert.False(page.adShadow.activeSelf);

		// Clearing the recorded calls means the DoesNotContain check at the end sees only the
		// second visit.
		java.Clear();
		// With full_version and no_ads both set, btnStore stays active but StoreBtn is not active
		// in the hierarchy, and no ad is requested.
		PlayerPrefs.SetInt("full_version", 1); PlayerPrefs.SetInt("no_ads", 1);
		page = LoadMap();
		UnityHost.Run(1.5f);

		Assert.True(page.uiController.btnStore.gameObject.activeSelf);
		Assert.False(page.StoreBtn.gameObject.activeInHierarchy);
		Assert.False(page.adShadow.activeSelf);
		Assert.DoesNotContain(Ads + ".showAd(0)", java);
	}

	[Fact]
	public void LevelOneGoesToPracticeAndAnUnlockedLevelToItsSceneAfterASecond()
	{
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		// A MapLevel_2 stamp one hour old leaves level_locks[1] open, while level_locks[2] stays
		// locked.
		PlayerPrefs.SetString("MapLevel_2", HoursAgo(1));
		UnityHost.RegisterScene("HairPage", () => { });
		UnityHost.RegisterScene("PracticePage", () => { });
		var page = OpenMap();
		Assert.False(page.viewController.level_locks[1].activeSelf);
		Assert.True(page.viewController.level_locks[2].activeSelf);

		// The click does not switch scenes at once: at 0.9 s the scene is still MapPage, and by
		// 1.9 s HairPage has loaded.
		ClickLevel("3");
		UnityHost.Run(0.9f);
		Assert.Equal("MapPage", Scene);
		UnityHost.Run(1f);
		Assert.Equal("HairPage", Scene);

		LoadMap();
		// isPractice is cleared first, so only the level 1 click can set it true on the way to
		// PracticePage.
		GameDataManager.Instance.isPractice = false;
		ClickLevel("1");
		UnityHost.Run(2f);
		Assert.Equal("PracticePage", Scene);
		Assert.True(GameDataManager.Instance.isPractice);
	}

	[Fact]
	public void LockedLevelOpensTheMiniStoreWhoseVideoUnlockLastsADay()
	{
		var mini = MiniStore("4");
		var page = MapPageManager.Instance;
		Assert.Equal(IapPopUp.IapShopType.Full_Level, mini.shopType);

		// With no reward ready, the result callback neither closes the mini store nor opens lock
		// 2. Once rewardReady is set, the same sequence does both without leaving MapPage.
		mini.OnClickVideo();
		Sdk("onRewardResult", "MapLevel_4,1,false");
		UnityHost.Run(3f);
		Assert.True(mini);
		Assert.True(page.viewController.level_locks[2].activeSelf);

		rewardReady = true;
		mini.OnClickVideo();
		Sdk("onRewardResult", "MapLevel_4,1,false");
		UnityHost.Run(3f);
		Assert.False(mini);
		Assert.False(page.viewController.level_locks[2].activeSelf);
		Assert.Equal("MapPage", Scene);

		// The unlock survives a reload. A MapLevel_3 stamp 25 hours old locks level_locks[2]
		// again.
		Assert.False(LoadMap().viewController.level_locks[2].activeSelf);
		PlayerPrefs.SetString("MapLevel_3", HoursAgo(25));
		Assert.True(LoadMap().viewController.level_locks[2].activeSelf);
	}

	[Fact]
	public void LevelEightOpensTheWholeStore()
	{
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		OpenMap();
		ClickLevel("8");
		UnityHost.Run(2f);
		// Level 8 opens the full IapPopUp clone, with both the all-level and the all-content
		// buttons shown.
		var store = Find<IapPopUp>();
		Assert.Equal("IapPopUp(Clone)", store.name);
		Assert.True(store.btnAllLevel.gameObject.activeSelf && store.btnAllContent.gameObject.activeSelf);
	}

	[Fact]
	public void EveryFourthCompletedLevelAsksForARatingUntilRated()
	{
		// Four saved completions make the map show the rating popup. Rating logs rateUs and resets
		// the count to 0. Four more completions then bring no popup.
		for (int i = 0; i < 4; i++) UnlockManager.instance.SaveLvCompleteCount();
		OpenMap();
		UnityHost.Run(2f);
		var rate = Find<RateUsPopUp>();
		Assert.NotNull(rate);

		rate.OnClickRateUs();
		UnityHost.Run(3f);
		Assert.Contains("rateUs", UnityHost.log);
		Assert.Equal(0, UnlockManager.instance.GetLvCompleteCount());
		Assert.Null(Find<RateUsPopUp>());

		for (int i = 0; i < 4; i++) UnlockManager.instance.SaveLvCompleteCount();
		LoadMap();
		UnityHost.Run(2f);
		Assert.Null(Find<RateUsPopUp>());
	}
}
