using UnityEngine;

public static class FileUtil
{
    public static string streamingAssetPath
    {
        // on Android streamingAssetsPath already is a URL (jar:file://...!/assets)
        get { return (Application.platform == RuntimePlatform.Android ? "" : "file://") + Application.streamingAssetsPath + "/"; }
    }
}
