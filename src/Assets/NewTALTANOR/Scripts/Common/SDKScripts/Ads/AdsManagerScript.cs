/*
 * Gives game code an Android-only front to the ads bridge. Each method checks the runtime platform
 * and, on Android, forwards to the TALTANORAdsUnityAdapter singleton, which calls the Java ads
 * manager. On other platforms the calls do nothing, ShowAd returns false and GetBannerSize returns
 * a zero size.
 */
using UnityEngine;
using System;

public class AdsManagerScript
{

    public void SetGameObjectName(String gameObjectName)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAdsUnityAdapter.getInstance().setGameObjName(gameObjectName);
        }

    }

    public bool ShowAd(int adType)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return TALTANORAdsUnityAdapter.getInstance().showAd(adType);
        }

        return false;
    }

    public void RemoveAd(int adType)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAdsUnityAdapter.getInstance().removeAd(adType);
        }
    }

    public void SetPosition(int adType, int positionType)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            TALTANORAdsUnityAdapter.getInstance().setPosition(adType, positionType);
        }
    }

    public Vector2 GetBannerSize()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // The banner size is always asked for ad type 2720, whatever the caller wants; the
            // width and height come from the Java side.
            return TALTANORAdsUnityAdapter.getInstance().getBannerSize(2720);
        }
        return new Vector2(0, 0);
    }

    public void UnityIsReady()
    {
        if ((Application.platform == RuntimePlatform.Android))
        {
        }
    }

}
