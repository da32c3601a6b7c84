/*
 * Sets up the app at launch: Awake loads the launch texture asynchronously into launchMat with
 * point filtering, and Start registers a network-check callback that begins loading the home page.
 * Start then fixes the frame rate at 60 and turns off multi-touch, shares launchContainer with
 * GameDataManager, and hands the trimmed iOS product ids to UnlockManager before calling its Init.
 * On Android, platform code 32 replaces those ids with the Google Play ones. Audio settings come
 * last, followed by a 0.12 s wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WFrame;

public class LaunchPageManager : MonoBehaviour {

	public RectTransform launchContainer;
	public Material launchMat;
	
    /// <summary>
    /// Product ids are typed in the Inspector; Start trims surrounding whitespace before copying
    /// them into UnlockManager's static fields.
    /// </summary>
    [Header("ios iap id")]

    public string ios_full_version = string.Empty;
    public string ios_all_content = string.Empty;
    public string ios_all_level = string.Empty;
    public string ios_no_ads = string.Empty;

    [Header("google play iap id")]
    public string gp_full_version = string.Empty;
    public string gp_all_content = string.Empty;
    public string gp_all_level = string.Empty;
    public string gp_no_ads = string.Empty;

    [Header("Other")]
	[Range(0.1f , 1)]
	public float bgVolume=1;

    // Use this for initialization
    void Awake () {
	
		//  load the launch texture
		StartCoroutine(AssetKit.LoadTextureAsync( "Assets/Game/Scenes/LaunchPage/launch.png", delegate(Texture2D t){
			t.filterMode = FilterMode.Point;
			launchMat.mainTexture = t;
		}));
		
	}
	
	IEnumerator Start()
    {

        print("hello world");

        //   网络检测
        PluginManager.Instance.AddNetworkCheckCallBack((string msg) =>
        {
            print("!!!!!!!!!!123123123123123123123");
            // Each time this callback runs, a Loading for "HomePage" is created, flagged as the
            // launch load, with nextDelay set to 2.
            Loading mLoad = Loading.Create("HomePage");
            mLoad.isLaunchLoading = true;
            mLoad.nextDelay = 2;
        });

        //  const configs

        Application.targetFrameRate = 60;
		Input.multiTouchEnabled = false;
		//  global data config
		GameDataManager.Instance.launchContainer = launchContainer;
		
		
		
        // 设置ios内购信息
        UnlockManager.full_version = ios_full_version.Trim();
        UnlockManager.all_content = ios_all_content.Trim();
        UnlockManager.all_level = ios_all_level.Trim();
        UnlockManager.no_ads = ios_no_ads.Trim();
		
		UnlockManager.instance.Init();

        if (Application.platform == RuntimePlatform.Android)
        {
            #region   内购选型
            // The int read from the Java IAP manager decides whether the Google Play ids overwrite
            // the iOS ids assigned above.
            int code = AndroidHelper.getIapManagerAndroidObject().GetStatic<int>("platformCode");

            //  google play
            if(code == 32)
            {
                UnlockManager.full_version = gp_full_version.Trim();
                UnlockManager.all_content = gp_all_content.Trim();
                UnlockManager.all_level = gp_all_level.Trim();
                UnlockManager.no_ads = gp_no_ads.Trim();
            }
            #endregion
        }
		//  audio config
		
		AudioListener.volume = PlayerPrefs.GetInt("audio" , 1);

		AudioManager.Instance.bgMusicVolume = bgVolume;
		
		
        if (UnlockManager.instance.GetUnlockAllContent())
        {
            
        }
		
		yield return new WaitForSeconds(0.12f);
	}
}
