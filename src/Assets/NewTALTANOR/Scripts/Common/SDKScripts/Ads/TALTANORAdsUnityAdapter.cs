/*
 * Wraps the Java ads manager object for C# through a lazily created singleton that holds the Java
 * method names as strings. Each method passes its arguments over JNI, boxed in an object array, to
 * the object AndroidHelper caches. Results come back typed through Call<T>. getBannerSize makes
 * two separate calls, width then height, and packs them into a Vector2. AdsManagerScript checks
 * the platform before calling in.
 */
using UnityEngine;
using System;

	public class TALTANORAdsUnityAdapter
	{

		private string _methodShowAd = "showAd";

		private string _methodRemoveAd = "removeAd";

		private string _methodPosition = "setBannerPosition";

		private string _methodSetGameObjName = "setGameObjName";

		private string _methodGetBannerWidth = "getAdBannerWidth";

		private string _methodGetBannerHeight = "getAdBannerHeight";	

		/// <summary>
		/// Private, so the only instance is the one getInstance hands out.
		/// </summary>
		private TALTANORAdsUnityAdapter()
		{

		}

		private static TALTANORAdsUnityAdapter _instance;

		private string _gameObjName;

		/// <summary>
		/// Builds the instance on first use and returns that same one afterwards.
		/// </summary>
		public static TALTANORAdsUnityAdapter getInstance()
		{
			if (_instance == null)
			{
				_instance = new TALTANORAdsUnityAdapter();
			}
			return _instance;
		}
	
		public bool showAd(int adType)
		{
			return AndroidHelper.getAdsManagerAndroidObject().Call<bool>(_methodShowAd, new object[]{adType});
		}

		public void removeAd(int adType)
		{
			AndroidHelper.getAdsManagerAndroidObject().Call(_methodRemoveAd, new object[]{adType});
		}

		public void setPosition(int adType, int bannerPosition)
		{
			AndroidHelper.getAdsManagerAndroidObject().Call(_methodPosition, new object[]{adType, bannerPosition});
		}

		public void setGameObjName(String name)
		{
			AndroidHelper.getAdsManagerAndroidObject().Call(_methodSetGameObjName, new object[]{name});
		}

		public Vector2 getBannerSize(int adType)
		{
			// Width and height take two separate JNI round trips, so each is read at its own
			// moment.
			int bannerWidth = AndroidHelper.getAdsManagerAndroidObject().Call<int>(_methodGetBannerWidth, new object[]{adType});
			int bannerHeight = AndroidHelper.getAdsManagerAndroidObject().Call<int>(_methodGetBannerHeight, new object[]{adType});
			return new Vector2(bannerWidth, bannerHeight);
		}
	}
