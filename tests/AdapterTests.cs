/*
 * Checks the ad, analytics and purchase adapters against the Android Java bridge. Off Android they
 * must answer defaults without reaching Java, where any call would throw because no class handler
 * is registered. On Android each call must reach its Java class and member with its arguments, in
 * order, and the answers must come back. It also covers entering a module and the launch page
 * picking product ids from the store platform code.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AdapterTests : GameTest
{
	[Fact]
	public void OffMobileTheScriptsAnswerTheirDefaultsWithoutReachingJava()
	{
		// no Java-side stand-in is registered: any call into Java would throw
		var ads = new AdsManagerScript();
		ads.SetGameObjectName("PluginManager");
		ads.RemoveAd((int)AdType.AdTypeBannerAds);
		Assert.False(ads.ShowAd((int)AdType.AdTypeRewardedAds));
		Assert.Equal(Vector2.zero, ads.GetBannerSize());
		var analytics = new AnalyticsSDKScript();
		analytics.SendEvent("level", new Dictionary<string, string> { { "lv", "1" } });
		Assert.True(analytics.GetDebugMode());
		ModuleManager.Instance.EnterModule("MapPage");
		// The platform changes mid-test, so the iOS path is checked with the same objects and must
		// not reach Java either.
		UnityHost.SetPlatform(RuntimePlatform.IPhonePlayer); // no Java on iOS either
		Assert.False(ads.ShowAd((int)AdType.AdTypeInterstitialAds));
		analytics.SendScreenEvent("MapPage");
	}

	[Fact]
	public void OnAndroidEachAdapterCallReachesItsJavaClassAndMethodAndTheAnswersComeBack()
	{
		// The handler answers by member name; the other members get null, as void calls need. The
		// recorded entries read class.member(arguments joined by commas).
		var calls = JavaSdk((member, args) => member switch
		{
			"showAd" => true, "getAdBannerWidth" => 320, "getAdBannerHeight" => 50, "getDebugMode" => false, _ => null,
		});

		var ads = new AdsManagerScript();
		ads.SetGameObjectName("PluginManager");
		Assert.True(ads.ShowAd((int)AdType.AdTypeRewardedAds));
		ads.RemoveAd((int)AdType.AdTypeBannerAds);
		ads.SetPosition((int)AdType.AdTypeBannerAds, 3);
		Assert.Equal(new Vector2(320, 50), ads.GetBannerSize());

		var analytics = new AnalyticsSDKScript();
		analytics.StartSession(3);
		analytics.StartAllSessions();
		analytics.EndSession();
		analytics.SendEvent("tap", "skate");
		analytics.SendEvent("ui", "tap", "skate", 2);
		analytics.SendScreenEvent("MapPage");
		analytics.SendSubAppName("skating");
		analytics.SetDebugMode(true);
		Assert.False(analytics.GetDebugMode());
		analytics.SetUserProperty("age", "6");
		TALTANORAnalyticsAdapter.getInstance().setGameObjName("PluginManager");

		var iap = TALTANORIapAdapter.getInstance();
		iap.setGameObjectName("PluginManager");
		iap.query();
		iap.restore();
		iap.purchase("no_ads", "Managed");
		iap.subscription("vip", "Subs");

		// The order is part of the check: query records onQuery_Native(True) and restore records
		// onQuery_Native(False).
		Assert.Equal(new[]
		{
			Ads + ".setGameObjName(PluginManager)", Ads + ".showAd(2)", Ads + ".removeAd(1)", Ads + ".setBannerPosition(1,3)",
			Ads + ".getAdBannerWidth(2720)", Ads + ".getAdBannerHeight(2720)",
			Analytics + ".startSession(3)", Analytics + ".startAllSessions()", Analytics + ".endSession()",
			Analytics + ".sendEvent(tap,skate)", Analytics + ".sendEvent(ui,tap,skate,2)", Analytics + ".sendScreenEvent(MapPage)",
			Analytics + ".setSubAppName(skating)", Analytics + ".setDebugMode(True)", Analytics + ".getDebugMode()",
			Analytics + ".setUserProperties(age,6)", Analytics + ".setGameObjName(PluginManager)",
			Iap + ".setGameObjName(PluginManager)", Iap + ".onQuery_Native(True)", Iap + ".onQuery_Native(False)",
			Iap + ".onPurchase_Native(no_ads,Managed)", Iap + ".onSbuscription_Native(vip,Subs)",
		}, calls);
	}

	[Fact]
	public void EnteringAModuleOnAndroidSendsTheScreenAndAsksForAnInterstitialUnlessAdsWereBought()
	{
		var calls = JavaSdk();

		ModuleManager.Instance.EnterModule("HairPage");
		Assert.Contains(Analytics + ".sendScreenEvent(HairPage)", calls);
		Assert.Contains(Ads + ".showAd(0)", calls);

		// Cleared so the second entry is checked alone: with ads bought, the ad side only removes
		// the banner and sends no showAd.
		calls.Clear();
		PluginManager.Instance.IsAdRemovedByIAP = true;
		ModuleManager.Instance.EnterModule("DressPage");
		Assert.Equal(new[] { Ads + ".removeAd(1)", Analytics + ".sendScreenEvent(DressPage)" }, calls);
	}

	[Fact]
	public void LaunchOnAndroidReadsThePlatformCodeAndTakesTheGooglePlayIds()
	{
		// The handler answers 32 for platformCode, and with that the launch page must take the
		// gp.* product ids.
		var calls = JavaSdk((member, args) => member == "platformCode" ? 32 : null);
		LoadLaunchPage();
		UnityHost.Run(0.5f);

		Assert.Contains(Iap + ".platformCode()", calls);
		Assert.Contains(Internal + ".checkNetwork()", calls);
		Assert.Equal(("gp.full", "gp.content", "gp.level", "gp.noads"), (UnlockManager.full_version, UnlockManager.all_content, UnlockManager.all_level, UnlockManager.no_ads));
	}
}
