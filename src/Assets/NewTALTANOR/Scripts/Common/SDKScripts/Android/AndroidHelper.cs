/*
 * Finds the Java objects that the C# bridges talk to and caches them. Each static getter (internal
 * interface, ads, analytics, permission, more games, in-app purchase) loads a Java class by its
 * full name on first call. It reads that class's static field named instance and stores the result
 * in a static field, so later calls skip the lookup. The current Unity activity comes either from
 * the singleton's cached getAndroidJavaObject or from getObj, which looks it up again on every
 * call.
 */
using System;
using UnityEngine;

public class AndroidHelper
{
	private static AndroidHelper _instance;
	
	private AndroidJavaObject _androidJavaObj;

	private static AndroidJavaObject _internalJavaObj;

	private static AndroidJavaObject _adsManagerJavaObj;

	private static AndroidJavaObject _analyticsManagerJavaObj;

	private static AndroidJavaObject _permissonManagerJavaObj;

	private static AndroidJavaObject _moregameManagerJavaObj;

	private static AndroidJavaObject _iapManagerJavaObj;



	/// <summary>
	/// Full Java class names, each read by one getter. If a Java class is renamed, the matching
	/// string here must change with it.
	/// </summary>
	private static String _internalPkgName = "com.common.android.InternalInterfaceManager"; 
	
	private static String _adsManagerPkgName = "com.common.android.ads.AdsManager";

	private static String _analyticsManagerPkgName = "com.common.android.analyticscenter.AnalyticsManager";

	private static String _permissionMangerPkgName = "com.common.android.permission.PermissionHelper";

	private static String _moregameMangerPkgName = "com.common.android.moregame.MoreGames";

	private static String _iapMangerPkgName = "com.common.android.iap.SSCIAPHelper";

	private AndroidHelper()
	{
	}

	/// <summary>
	/// Instance access is needed only for getAndroidJavaObject; the manager getters are all static.
	/// </summary>
	public static AndroidHelper getInstance()
	{
		if (_instance == null)
		{
			_instance = new AndroidHelper();
		}
		return _instance;
	}


	public AndroidJavaObject getAndroidJavaObject()
	{
		// Caches the activity on first use, so later calls return that same object even if
		// UnityPlayer.currentActivity changes. getObj reads it anew each time.
		if(this._androidJavaObj == null)
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			
			this._androidJavaObj = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		}
		
		return this._androidJavaObj;
	}

	/// <summary>
	/// return android object
	/// </summary>
	/// <returns>activity obj</returns>
	
	public static AndroidJavaObject getObj()
	{
		AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		return activity;
	}

	public static AndroidJavaObject getInternalAndroidObject()
	{
		if (_internalJavaObj == null)
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass(_internalPkgName);
			
			_internalJavaObj = jcUnityPlayer.GetStatic<AndroidJavaObject>("instance");
		}
		return _internalJavaObj;
	}

	public static AndroidJavaObject getAdsManagerAndroidObject()
	{
		// A null result is not treated as found: the null check runs the lookup again on the next
		// call. The other manager getters follow the same pattern.
		if (_adsManagerJavaObj == null)
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass(_adsManagerPkgName);
			
			_adsManagerJavaObj = jcUnityPlayer.GetStatic<AndroidJavaObject>("instance");
		}
		return _adsManagerJavaObj;
	}


	public static AndroidJavaObject getAnalyticsManagerAndroidObject()
	{
		if (_analyticsManagerJavaObj == null)
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass(_analyticsManagerPkgName);
			
			_analyticsManagerJavaObj = jcUnityPlayer.GetStatic<AndroidJavaObject>("instance");
		}
		return _analyticsManagerJavaObj;
	}
    public static AndroidJavaObject getPermissionManagerAndroidObject()
    {
        if (_permissonManagerJavaObj == null)
        {
            AndroidJavaClass jcUnityPlayer = new AndroidJavaClass(_permissionMangerPkgName);
			
            _permissonManagerJavaObj = jcUnityPlayer.GetStatic<AndroidJavaObject>("instance");
        }
        return _permissonManagerJavaObj;
    }

	public static AndroidJavaObject getMoregamesManagerAndroidObject()
	{
		if (_moregameManagerJavaObj == null)
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass(_moregameMangerPkgName);
			
			_moregameManagerJavaObj = jcUnityPlayer.GetStatic<AndroidJavaObject>("instance");
		}
		return _moregameManagerJavaObj;
	}

	public static AndroidJavaObject getIapManagerAndroidObject()
	{
		if (_iapManagerJavaObj == null)
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass(_iapMangerPkgName);
			
			_iapManagerJavaObj = jcUnityPlayer.GetStatic<AndroidJavaObject>("instance");
		}
		return _iapManagerJavaObj;
	}

		
}
