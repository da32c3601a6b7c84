/*
 * Loads a page's textures and sprites, from Resources or over WWW from the streaming assets
 * folder, into static dictionaries shared by every page manager. When loading ends, it marks the
 * page preloaded, starts its background music and fills its PreloadKit objects. StartPreLoad
 * merges kit assets into preLoadTextures and starts one LoadAsset coroutine per entry; the
 * coroutine that brings the shared counter to the total calls PreLoadComplete. Assets flagged
 * cache go into the cached dictionaries, which OnDestroy leaves alone; the rest go into the loaded
 * ones, which DestroyLoaded frees. On pause it also raises a blocking layer until the interstitial
 * ad is removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Experimental.Rendering;
using DG.Tweening;
using WFrame;

public class BasePageManager : MonoBehaviour
{
	/// <summary>
	/// Passed to AudioManager.PlayBgMusic once preloading finishes; when left null, nothing is
	/// played.
	/// </summary>
	public AudioClip bgMusic;

	#region Preload

	/// <summary>
	/// These four dictionaries are static, so all page manager instances read and write the same
	/// entries. They are keyed by the asset's path, or by path plus "/" plus sprite name for slices
	/// of a Sprites sheet. The loaded pair is emptied by DestroyLoaded, the cached pair only by
	/// DestroyCached.
	/// </summary>
	public static Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();
    public static Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();
    public static Dictionary<string, Sprite> cachedSprite = new Dictionary<string, Sprite>();
    public static Dictionary<string, Texture2D> cachedTexture2D = new Dictionary<string, Texture2D>();

    /// <summary>
    /// One entry to preload. path is both the load path and the dictionary key, folder picks
    /// Resources or WWW, and cache picks which dictionary pair holds the result. readable, pivot,
    /// meshType and warpMode only affect WWW loads.
    /// </summary>
    [System.Serializable]
    public class Asset
    {
        public string path;
        public AssetPath folder;
        public AssetType type;
        /// <summary>
        /// Normalized pivot handed to Sprite.Create; (0.5, 0.5) is the centre of the sprite.
        /// </summary>
        public Vector2 pivot = Vector2.one * 0.5f;
        public SpriteMeshType meshType;
        public bool readable;
        public bool cache;
        public Wrap warpMode;
    }

    [HeaderAttribute("预加载的资源")]
    public Asset[] preLoadTextures;    
    [HeaderAttribute("预加载处理的对象")]
    public PreloadKit[] preLoadObjects;

    /// <summary>
    /// Static, so values stored here outlive any single page manager instance.
    /// </summary>
    public static Dictionary<string, object> sharedData = new Dictionary<string, object>();

    /// <summary>
    /// m_loadIndex counts finished LoadAsset coroutines and m_loadTotal is the number started;
    /// their equality is what triggers PreLoadComplete.
    /// </summary>
    int m_loadIndex;
    int m_loadTotal;
    bool m_preLoaded;
    /// <summary>
    /// Becomes true only in PreLoadComplete and is never set back to false in this class.
    /// </summary>
    public bool preLoaded
    {
        get { return m_preLoaded; }
    }

    /// <summary>
    /// Kit entries are merged first so that m_loadTotal, read after the merge, counts them too.
    /// Example: 2 kits and 3 inspector entries give 5 coroutines and a total of 5. With nothing to
    /// load, PreLoadComplete runs synchronously inside this call.
    /// </summary>
    public virtual void StartPreLoad()
    {
        //PreloadKit
        if (preLoadObjects != null && preLoadObjects.Length > 0)
        {
            List<Asset> assets = new List<Asset>();
            for (int i = 0; i < preLoadObjects.Length; i++)
            {
                var kit = preLoadObjects[i];
                // Null kit slots are skipped rather than turned into assets.
                if (null != kit)
                {
                    assets.Add(kit.assetInfo);
                }
            }


            // preLoadTextures becomes the kit assets followed by the old entries, so the loop
            // below also loads the kits' assets.
            AddPreloadAssets(assets);

           
        }
        
        //Default
        if (preLoadTextures != null && preLoadTextures.Length > 0)
        {
            m_loadTotal = preLoadTextures.Length;
            for (int i = 0; i < preLoadTextures.Length; i++)
            {
                // The coroutines run side by side; completion is detected by count, not by the
                // order they finish in.
                StartCoroutine(LoadAsset(preLoadTextures[i]));
            }
        }
        else
        {
            PreLoadComplete();
        }
	}

	public void AddPreloadAssets(List<Asset> assets)
	{
		// Mutates the caller's list, so its entries end up before the existing ones in the new
		// array.
		assets.AddRange(preLoadTextures);
		preLoadTextures = assets.ToArray();
	}

    /// <summary>
    /// Loads a single kit's asset on demand, outside the counted preload. It always goes through
    /// WWW whatever folder says, and skips the request when the chosen dictionary already holds the
    /// path. It never changes m_loadIndex, so it never triggers PreLoadComplete, and at the end it
    /// copies the result into the kit through updateSource.
    /// </summary>
    public IEnumerator LoadAssetByPreloadKit(PreloadKit item)
    {
        Asset asset = item.assetInfo;

        bool check = true;
        if (asset.cache)
        {
            if (asset.type == AssetType.Texture2D)
            {
                if (cachedTexture2D.ContainsKey(asset.path))
                {
                    check = false;
                }
            }else if(asset.type == AssetType.Sprite)
            {
                if(cachedSprite.ContainsKey(asset.path))
                {
                    check = false;
                }
            }
        }
        else
        {
            if (asset.type == AssetType.Texture2D)
            {
                if (loadedTexture2D.ContainsKey(asset.path))
                {
                    check = false;
                }
            }
            else if (asset.type == AssetType.Sprite)
            {
                // Here a Sprite key that is present but holds null still counts as missing, so it
                // is fetched again.
                if (loadedSprite.ContainsKey(asset.path) && loadedSprite[asset.path] !=null)
                {
                    check = false;
                }
            }
        }

        if (check)
        {
            // Only the request URL is rewritten; the dictionary key keeps the original path. For
            // example "ui/_Preload/bg.png" is fetched as "ui/Preload/bg.png" but stored under
            // "ui/_Preload/bg.png".
            var url = asset.path.Replace ("_Preload", "Preload");
            WWW www = new WWW(FileUtil.streamingAssetPath + url);

            // Yielding the WWW suspends the coroutine until the download has finished.
            yield return www;

            // A null or an empty error string both mean success.
            if (www.error == null || www.error.Length == 0)
            {
                switch (asset.type)
                {
                    case AssetType.Texture2D:
                    case AssetType.Sprite:
                        Texture2D texture = null;
                        // readable selects the CPU-readable texture; otherwise the non-readable
                        // one from WWW is used.
                        if (asset.readable)
                        {
                            texture = www.texture;
                        }
                        else 
                        {
                            texture = www.textureNonReadable;
                        }
                        texture.wrapMode = asset.warpMode == Wrap.Clamp ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
                        // Point filtering here, while LoadAsset uses Bilinear for the same kind of
                        // WWW load.
                        texture.filterMode = FilterMode.Point;
                        if (asset.cache)
                        {
                            // A Sprite entry also stores its texture under the same path, so both
                            // the texture lookup and the sprite lookup succeed.
                            cachedTexture2D[asset.path] = texture;
                        }
                        else
                        {
                            loadedTexture2D[asset.path] = texture;
                        }
                        if (asset.type == AssetType.Sprite)
                        {
                            // The sprite covers the whole texture at 100 pixels per unit with no
                            // extrude. That full coverage is what DestroyLoaded and DestroyCached
                            // test before destroying a sprite.
                            Sprite sprite = Sprite.Create(texture, new Rect(0,0,texture.width, texture.height), asset.pivot, 100,0,asset.meshType);
                            if (asset.cache)
                            {
                                cachedSprite[asset.path] = sprite;
                            }
                            else
                            {
                                loadedSprite[asset.path] = sprite;
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            else
            {
                print(www.error);
            }
            // Disposed on success and failure alike.
            www.Dispose();
        }

        // Runs even when the load was skipped or failed; a missing key then only produces a
        // KeyNotFound warning.
        updateSource(item);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Loads one entry into the static dictionaries, skipping it when its key is already present.
    /// It increments m_loadIndex exactly once per call whatever the outcome, so skipped or failed
    /// entries still count toward completion.
    /// </summary>
    IEnumerator LoadAsset(Asset asset)
    {
        if (asset.folder == AssetPath.Resources)
        {
            // Single Texture2D and Sprite entries load asynchronously, while a Sprites sheet uses
            // the synchronous LoadAll.
            switch (asset.type)
            {
                case AssetType.Texture2D:
                    if (asset.cache)
                    {
                        if (!cachedTexture2D.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);

                            yield return rr;

                            // A missing resource leaves rr.asset null, so the "as" cast stores
                            // null under the path instead of skipping it.
                            if (rr.isDone)
                            {
                                cachedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }
                    }
                    else
                    {
                        if (!loadedTexture2D.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);

                            yield return rr;

                            if (rr.isDone)
                            {
                                loadedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }
                    }
                    break;

                case AssetType.Sprite:
                    if (asset.cache)
                    {
                        if (!cachedSprite.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);

                            yield return rr;

                            if (rr.isDone)
                            {
                                cachedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }
                    }
                    else
                    {
                        if (!loadedSprite.ContainsKey(asset.path))
                        {
                            ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);

                            yield return rr;

                            if (rr.isDone)
                            {
                                loadedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }
                    }
                    break;

                // Stores every sprite under the path as path/name, and the first sprite's texture
                // under the bare path. That texture key is what the ContainsKey check tests, so an
                // empty result is retried next time. Example: "ui/icons" with slices "a" and "b"
                // gives "ui/icons/a", "ui/icons/b" and a texture under "ui/icons".
                case AssetType.Sprites:
                    if (asset.cache)
                    {
                        if (!cachedTexture2D.ContainsKey(asset.path))
                        {
                            Sprite[] sprites = Resources.LoadAll<Sprite>(asset.path);
                            for (int i = 0; i < sprites.Length; i++)
                            {
                                cachedSprite[asset.path + "/" + sprites[i].name] = sprites[i];
                            }

                            if (sprites.Length > 0)
                            {
                                cachedTexture2D[asset.path] = sprites[0].texture;
                            }
                        }
                    }
                    else
                    {
                        if (!loadedTexture2D.ContainsKey(asset.path))
                        {
                            Sprite[] sprites = Resources.LoadAll<Sprite>(asset.path);
                            for (int i = 0; i < sprites.Length; i++)
                            {
                                loadedSprite[asset.path + "/" + sprites[i].name] = sprites[i];
                            }
                            if (sprites.Length > 0)
                            {
                                loadedTexture2D[asset.path] = sprites[0].texture;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            m_loadIndex++;
        }
        else
        {
            bool check = true;
            if (asset.cache)
            {
                if (asset.type == AssetType.Texture2D)
                {
                    if (cachedTexture2D.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite)
                {
                    if (cachedSprite.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
            }
            else
            {
                if (asset.type == AssetType.Texture2D)
                {
                    if (loadedTexture2D.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
                else if (asset.type == AssetType.Sprite)
                {
                    if (loadedSprite.ContainsKey(asset.path))
                    {
                        check = false;
                    }
                }
            }

            if (check)
            {
                var url = asset.path.Replace ("_Preload", "Preload");
                // Logs the rewritten URL, the original key and the full request URL.
                print(url);
                print(asset.path);
                WWW www = new WWW(FileUtil.streamingAssetPath + url);

                print(FileUtil.streamingAssetPath + url);

                yield return www;

                if (www.error == null || www.error.Length == 0)
                {
                    switch (asset.type)
                    {
                        case AssetType.Texture2D:
                        case AssetType.Sprite:
                            Texture2D texture = null;
                            if (asset.readable)
                            {
                                texture = www.texture;
                            }
                            else 
                            {
                                texture = www.textureNonReadable;
                            }
                            texture.wrapMode = asset.warpMode == Wrap.Clamp ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
                            // Bilinear filtering, unlike the Point filtering used in
                            // LoadAssetByPreloadKit.
                            texture.filterMode = FilterMode.Bilinear;
                            if (asset.cache)
                            {
                                cachedTexture2D[asset.path] = texture;
                            }
                            else
                            {
                                loadedTexture2D[asset.path] = texture;
                            }
                            if (asset.type == AssetType.Sprite)
                            {
                                Sprite sprite = Sprite.Create(texture, new Rect(0,0,texture.width, texture.height), asset.pivot, 100,0,asset.meshType);
                                if (asset.cache)
                                {
                                    cachedSprite[asset.path] = sprite;
                                }
                                else
                                {
                                    loadedSprite[asset.path] = sprite;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    print(www.error);
                }
                www.Dispose();
            }
           
            m_loadIndex++;
        }

        // Only the coroutine whose increment brings m_loadIndex to m_loadTotal runs
        // PreLoadComplete, after a 0.1 second wait. Example: with 3 entries, the third to finish
        // calls it; the other two wait to the end of the frame and exit.
        if (m_loadIndex == m_loadTotal)
        {
            yield return new WaitForSeconds(0.1f);
            PreLoadComplete();
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Overrides should call the base version to keep the flag, the music and the kit updates.
    /// </summary>
    protected virtual void PreLoadComplete()
    {
		m_preLoaded = true;
		if(bgMusic)
		{
			AudioManager.Instance.PlayBgMusic(bgMusic, true);
		}
		
		if (preLoadObjects != null && preLoadObjects.Length > 0)
		{
            foreach (var item in preLoadObjects)
            {
                updateSource(item);
            }
        }
    }

    /// <summary>
    /// Chooses the cached or loaded dictionaries by the kit's cache flag and copies the sprite or
    /// texture stored under its path into the kit. A missing key only logs a warning, and Sprites
    /// entries are left untouched.
    /// </summary>
    void updateSource(PreloadKit item)
    {
        var sprites = item.assetInfo.cache ? cachedSprite : loadedSprite;
        var textures = item.assetInfo.cache ? cachedTexture2D : loadedTexture2D;
        if (item.assetInfo.type == AssetType.Sprite)
        {
            if (sprites.ContainsKey(item.assetInfo.path))
            {
                item.loadSprite = sprites[item.assetInfo.path];
            }
            else
            {
                Debug.LogWarning("[KeyNotFound: ]" + item.assetInfo.path);
            }
        }
        else if (item.assetInfo.type == AssetType.Texture2D)
        {
            if (textures.ContainsKey(item.assetInfo.path))
            {
                item.loadTexture = textures[item.assetInfo.path];
            }
            else
            {
                Debug.LogWarning("[KeyNotFound: ]" + item.assetInfo.path);
            }
        }
    }

    /// <summary>
    /// Detaches the ad handler so the PluginManager event stops reaching this page, then frees only
    /// the loaded assets. Because the dictionaries are static, this empties them for every other
    /// page manager as well.
    /// </summary>
    protected virtual void OnDestroy()
    {
        PluginManager.Instance.OnAdsRemoveHandler -= adsRemoveHandler;
        DestroyLoaded();
    }

    /// <summary>
    /// A sprite is destroyed only when its rect spans its whole texture, as sprites built by
    /// Sprite.Create here do. Smaller sheet slices are only dropped from the dictionary. Example: a
    /// 64x64 slice of a 256x256 sheet is not destroyed, but the sheet texture stored under the bare
    /// path is.
    /// </summary>
    public void DestroyLoaded()
    {
        foreach(Sprite sprite in loadedSprite.Values)
        {
            if (sprite != null && sprite.textureRect.width == sprite.texture.width && sprite.textureRect.height == sprite.texture.height)
            {
                DestroyImmediate(sprite, false);
            }
        }

        foreach (Texture2D texture in loadedTexture2D.Values)
        {
            if (texture != null)
            {
                DestroyImmediate(texture, false);
            }
        }

        loadedSprite.Clear();
        loadedTexture2D.Clear();
    }

    /// <summary>
    /// Same rule as DestroyLoaded for the cache dictionaries; OnDestroy does not call it, so cached
    /// assets outlive the page that loaded them.
    /// </summary>
    public void DestroyCached()
    {
        foreach (Sprite sprite in cachedSprite.Values)
        {
            if (sprite != null && sprite.textureRect.width == sprite.texture.width && sprite.textureRect.height == sprite.texture.height)
            {
                DestroyImmediate(sprite, false);
            }
        }

        foreach (Texture2D texture in cachedTexture2D.Values)
        {
            if (texture != null)
            {
                DestroyImmediate(texture, false);
            }
        }

        cachedSprite.Clear();
        cachedTexture2D.Clear();
    }

    /// <summary>
    /// LoadAsset uses Resources only for the Resources value; any other value goes through WWW
    /// under FileUtil.streamingAssetPath.
    /// </summary>
    public enum AssetPath
    {
        StreamingAssets,
        Resources
    }

    /// <summary>
    /// Sprites means a whole sheet loaded with Resources.LoadAll, and only the Resources branch
    /// stores it.
    /// </summary>
    public enum AssetType
    {
        Sprite,
        Texture2D,
        Sprites
    }

    public enum Wrap
    {
        Clamp,
        Repeat
    }

    /// <summary>
    /// On pause this shows the BlockLayer and listens for the interstitial ad being removed. It
    /// does nothing if isIapParches is set, if ads were removed by IAP, or if isMoreGameBtnClick
    /// was set; that last flag is reset here.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (GameDataManager.Instance.isIapParches)
                return;

            if (GameDataManager.Instance.isMoreGameBtnClick)
            {
                GameDataManager.Instance.isMoreGameBtnClick = false;
                return;
            }

            if (!PluginManager.Instance.IsAdRemovedByIAP)
            {
                BlockLayer.Show("BlockLayer");
                // Removing before adding keeps one subscription even after several pauses.
                PluginManager.Instance.OnAdsRemoveHandler -= adsRemoveHandler;
                PluginManager.Instance.OnAdsRemoveHandler += adsRemoveHandler;
            }
        }
    }

    /// <summary>
    /// Acts only on interstitial removals: calls BlockLayer.Remove with 0.7 and unsubscribes, so
    /// the next pause has to subscribe again.
    /// </summary>
    void adsRemoveHandler(AdType t)
    {
        if(t == AdType.AdTypeInterstitialAds)
        {
            BlockLayer.Remove(0.7f);
            PluginManager.Instance.OnAdsRemoveHandler -= adsRemoveHandler;
        }       
    }

    /// <summary>
    /// Takes the same steps as adsRemoveHandler for interstitial ads, detaching adsRemoveHandler
    /// rather than itself.
    /// </summary>
    void adsFailedHandler(AdType t)
    {
        if(t == AdType.AdTypeInterstitialAds)
        {
            BlockLayer.Remove(0.7f);
            PluginManager.Instance.OnAdsRemoveHandler -= adsRemoveHandler;
        }
    }

    #endregion
}
