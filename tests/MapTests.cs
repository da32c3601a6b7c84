using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The map page (level select); its builders are StoreWorld's, in StoreTests.cs.
public class MapTests : GameTest
{
	static string Scene { get { return SceneManager.GetActiveScene().name; } }

	[Fact]
	public void MapTeachesTheLevelsReachedAndPlaysItsVoiceOnlyOnTheFirstVisit()
	{
		PlayerPrefs.SetInt("UnlockMapLevel", 3);
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		var page = StoreWorld.LoadMap();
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

		page = StoreWorld.LoadMap();
		UnityHost.Run(1.5f);
		Assert.Single(UnityHost.log.FindAll(l => l.EndsWith("Map/vo/0")));
		Assert.False(page.adShadow.activeSelf);
	}

	[Fact]
	public void AdShadowStaysWhileTheMapsInterstitialShows()
	{
		StoreWorld.Android();
		StoreWorld.interstitialReady = true;
		GameDataManager.Instance.isFirstInMap = false;
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		var page = StoreWorld.LoadMap();
		UnityHost.Run(1f);

		Assert.Contains("sendScreenEvent(libiistyle_map)", StoreWorld.java);
		Assert.Contains("showAd(0)", StoreWorld.java);
		Assert.True(page.adShadow.activeSelf);
		StoreWorld.Sdk("onAdsRemove", "0");
		Assert.False(page.adShadow.activeSelf);
	}

	[Fact]
	public void FullVersionHidesTheStoreButtonAndShowsNoAd()
	{
		StoreWorld.Android();
		StoreWorld.interstitialReady = true;
		PlayerPrefs.SetInt("full_version", 1); PlayerPrefs.SetInt("no_ads", 1);
		GameDataManager.Instance.isFirstInMap = false;
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		var page = StoreWorld.LoadMap();
		UnityHost.Run(1.5f);

		Assert.True(page.uiController.btnStore.gameObject.activeSelf);
		Assert.False(page.StoreBtn.gameObject.activeInHierarchy);
		Assert.False(page.adShadow.activeSelf);
		Assert.DoesNotContain("showAd(0)", StoreWorld.java);
	}

	[Fact]
	public void LevelOneGoesToPracticeAndAnUnlockedLevelToItsSceneAfterASecond()
	{
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		PlayerPrefs.SetString("MapLevel_2", StoreWorld.HoursAgo(1));
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		UnityHost.RegisterScene("HairPage", () => { });
		UnityHost.RegisterScene("PracticePage", () => { });
		var page = StoreWorld.LoadMap();
		Assert.False(page.viewController.level_locks[1].activeSelf);
		Assert.True(page.viewController.level_locks[2].activeSelf);

		StoreWorld.ClickLevel("3");
		UnityHost.Run(0.9f);
		Assert.Equal("MapPage", Scene);
		UnityHost.Run(1f);
		Assert.Equal("HairPage", Scene);

		StoreWorld.LoadMap();
		GameDataManager.Instance.isPractice = false;
		StoreWorld.ClickLevel("1");
		UnityHost.Run(2f);
		Assert.Equal("PracticePage", Scene);
		Assert.True(GameDataManager.Instance.isPractice);
	}

	[Fact]
	public void LockedLevelOpensTheMiniStoreWhoseVideoUnlockLastsADay()
	{
		StoreWorld.Android();
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		var page = StoreWorld.LoadMap();
		StoreWorld.ClickLevel("4");
		UnityHost.Run(2f);
		var mini = UnityEngine.Object.FindObjectOfType<IapPopUp>();
		Assert.Equal("MiniIapPopup(Clone)", mini.name);
		Assert.Equal(IapPopUp.IapShopType.Full_Level, mini.shopType);

		mini.OnClickVideo();
		StoreWorld.Sdk("onRewardResult", "MapLevel_4,1,false");
		UnityHost.Run(3f);
		Assert.True(mini);
		Assert.True(page.viewController.level_locks[2].activeSelf);

		StoreWorld.rewardReady = true;
		mini.OnClickVideo();
		StoreWorld.Sdk("onRewardResult", "MapLevel_4,1,false");
		UnityHost.Run(3f);
		Assert.False(mini);
		Assert.False(page.viewController.level_locks[2].activeSelf);
		Assert.Equal("MapPage", Scene);

		Assert.False(StoreWorld.LoadMap().viewController.level_locks[2].activeSelf);
		PlayerPrefs.SetString("MapLevel_3", StoreWorld.HoursAgo(25));
		Assert.True(StoreWorld.LoadMap().viewController.level_locks[2].activeSelf);
	}

	[Fact]
	public void LevelEightOpensTheWholeStore()
	{
		PlayerPrefs.SetInt("UnlockMapLevel", 8);
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		StoreWorld.LoadMap();
		StoreWorld.ClickLevel("8");
		UnityHost.Run(2f);
		var store = UnityEngine.Object.FindObjectOfType<IapPopUp>();
		Assert.Equal("IapPopUp(Clone)", store.name);
		Assert.True(store.btnAllLevel.gameObject.activeSelf && store.btnAllContent.gameObject.activeSelf);
	}

	[Fact]
	public void EveryFourthCompletedLevelAsksForARatingUntilRated()
	{
		for (int i = 0; i < 4; i++) UnlockManager.instance.SaveLvCompleteCount();
		StoreWorld.Prefabs(); StoreWorld.MapScene();
		StoreWorld.LoadMap();
		UnityHost.Run(2f);
		var rate = UnityEngine.Object.FindObjectOfType<RateUsPopUp>();
		Assert.NotNull(rate);

		rate.OnClickRateUs();
		UnityHost.Run(3f);
		Assert.Contains("rateUs", UnityHost.log);
		Assert.Equal(0, UnlockManager.instance.GetLvCompleteCount());
		Assert.Null(UnityEngine.Object.FindObjectOfType<RateUsPopUp>());

		for (int i = 0; i < 4; i++) UnlockManager.instance.SaveLvCompleteCount();
		StoreWorld.LoadMap();
		UnityHost.Run(2f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<RateUsPopUp>());
	}
}
