/*
 * Preloads a view's textures and sprites into dictionaries owned by that view, loading each
 * preLoadTextures entry from Resources or over WWW from streaming assets. It raises OnPreloaded
 * once the last entry finishes. There is no cache split and no path rewriting, and OnDestroy frees
 * everything the view holds. Two coroutines fetch a single image from streaming assets and pass
 * the texture to a callback, one of them also swapping it into a SpriteRenderer. Inspector arrays
 * hold start and end story settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using WFrame;

public class BaseView : MonoBehaviour
{
    #region Preload

    /// <summary>
    /// Instance fields, unlike the static ones in BasePageManager, so each view's assets are freed
    /// together with that view; the keys are asset paths.
    /// </summary>
    public Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();
    public Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();

    [HeaderAttribute("预加载的资源")]
    public BasePageManager.Asset[] preLoadTextures;

    /// <summary>
    /// The count of finished LoadAsset calls and the number started; PreLoadComplete runs when they
    /// match.
    /// </summary>
    int m_loadIndex;
    int m_loadTotal;

    bool m_IsPreLoaded;
    public bool isPreloaded
    {
        get { return m_IsPreLoaded; }
    }

    /// <summary>
    /// Raised only from PreLoadComplete; handlers added after it has fired are never called, so
    /// check isPreloaded first.
    /// </summary>
    public event Action OnPreloaded;

    /// <summary>
    /// Starts one coroutine per entry. With no entries, PreLoadComplete, and so OnPreloaded, runs
    /// synchronously inside this call.
    /// </summary>
    public virtual void StartPreLoad()
    {
        if (preLoadTextures != null && preLoadTextures.Length > 0)
        {
            m_loadTotal = preLoadTextures.Length;
            for (int i = 0; i < preLoadTextures.Length; i++)
            {
                StartCoroutine(LoadAsset(preLoadTextures[i]));
            }
        }
        else
        {
            PreLoadComplete();
        }
    }

    /// <summary>
    /// Follows the same flow as BasePageManager.LoadAsset without the cache flag. Keys already
    /// present are skipped, each call counts itself once, and the call that reaches the total waits
    /// 0.1 seconds and then completes.
    /// </summary>
    IEnumerator LoadAsset(BasePageManager.Asset asset)
    {
        if (asset.folder == BasePageManager.AssetPath.Resources)
        {
            switch (asset.type)
            {
                case BasePageManager.AssetType.Texture2D:
                    if (!loadedTexture2D.ContainsKey(asset.path))
                    {
                        ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);

                        yield return rr;

                        // A missing resource stores null under the path instead of being skipped.
                        if (rr.isDone)
                        {
                            loadedTexture2D[asset.path] = rr.asset as Texture2D;
                        }
                    }
                    break;

                case BasePageManager.AssetType.Sprite:
                    if (!loadedSprite.ContainsKey(asset.path))
                    {
                        ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);

                        yield return rr;

                        if (rr.isDone)
                        {
                            loadedSprite[asset.path] = rr.asset as Sprite;
                        }
                    }
                    break;

                // Sheet sprites are stored as path/name, with the first sprite's texture under the
                // bare path; that texture key decides whether the sheet is loaded again.
                case BasePageManager.AssetType.Sprites:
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
                    break;
                default:
                    break;
            }

            m_loadIndex++;
        }
        else
        {
            bool check = true;
            if (asset.type == BasePageManager.AssetType.Texture2D)
            {
                if (loadedTexture2D.ContainsKey(asset.path))
                {
                    check = false;
                }
            }
            else if (asset.type == BasePageManager.AssetType.Sprite)
            {
                if (loadedSprite.ContainsKey(asset.path))
                {
                    check = false;
                }
            }

            if (check)
            {
                // The path is used as given, with no "_Preload" rewrite.
                WWW www = new WWW(FileUtil.streamingAssetPath + asset.path);

                yield return www;

                if (www.error == null || www.error.Length == 0)
                {
                    switch (asset.type)
                    {
                        case BasePageManager.AssetType.Texture2D:
                        case BasePageManager.AssetType.Sprite:
                            Texture2D texture = null;
                            if (asset.readable)
                            {
                                texture = www.texture;
                            }
                            else
                            {
                                texture = www.textureNonReadable;
                            }
                            texture.wrapMode = asset.warpMode == BasePageManager.Wrap.Clamp ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
                            // Bilinear filtering; a Sprite entry also stores its texture under the
                            // same key.
                            texture.filterMode = FilterMode.Bilinear;
                            loadedTexture2D[asset.path] = texture;
                            if (asset.type == BasePageManager.AssetType.Sprite)
                            {
                                // Full-texture sprite at 100 pixels per unit, which is the size
                                // OnDestroy's test matches.
                                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), asset.pivot, 100, 0, asset.meshType);
                                loadedSprite[asset.path] = sprite;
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

        // Only the call that brings the counter to the total completes the preload.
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

    protected virtual void PreLoadComplete()
    {
        // The flag is set before the event is raised, so handlers already see isPreloaded as true.
        m_IsPreLoaded = true;
        if (OnPreloaded != null)
            OnPreloaded();
    }

    /// <summary>
    /// Destroys sprites whose rect covers their whole texture and every stored texture, then
    /// empties both dictionaries; sheet slices are only dropped.
    /// </summary>
    protected virtual void OnDestroy()
    {
        foreach (Sprite sprite in loadedSprite.Values)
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

    #region Start story config
    [HeaderAttribute("start story config")]
    public int startStep = 0;
    public string[] animationNames;
    public string[] waitAnimationNames;
    public string[] texts;
    public string[] vos;
    public float[] times;
    public bool[] isLefts;
    #endregion

    #region End story config
    [HeaderAttribute("end story config")]
    public int endStep = 0;
    public string[] endAnimationNames;
    public string[] endWaitAnimationNames;
    public string[] endTexts;
    public string[] endVos;
    public float[] endTimes;
    public bool[] endIsLefts;
    #endregion

    #endregion

    /// <summary>
    /// 加载返给callBack
    /// </summary>
    protected IEnumerator LoadSpriteAndReplace(string url, SpriteRenderer sr, System.Action<Texture2D> callBack = null)
    {
        // After the download, the renderer's current sprite is released: a non-packed sprite with
        // a texture is destroyed along with that texture, otherwise the reference is just cleared.
        // On success a centred full-rect sprite is built from the non-readable texture and
        // assigned, the texture is named after the url, and the callback receives it. On error the
        // callback gets null and no new sprite is assigned.
        var www = new WWW(FileUtil.streamingAssetPath + url);
        yield return www;
        // After yielding the WWW this is already true, so the branch is the normal path.
        if (www.isDone)
        {
            // destroy curr sprite
            if (sr)
            {
                if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
                {
                    DestroyImmediate(sr.sprite.texture, false);
                    DestroyImmediate(sr.sprite, false);
                }
                else
                {
                    sr.sprite = null;
                }
            }
            // load new texture
            if (www.error == null || www.error.Length == 0)
            {
                Texture2D texture = www.textureNonReadable;
                texture.wrapMode = TextureWrapMode.Repeat;
                if (sr)
                {
                    Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
                    sr.sprite = sp;
                }
                texture.name = url;
                if (callBack != null)
                    callBack(texture);
            }
            else
            {
                if (callBack != null)
                    callBack(null);
            }
        }
        // Disposed in every case, after the callback has run.
        www.Dispose();
    }

    /// <summary>
    /// 加载返给callBack
    /// </summary>
    protected IEnumerator LoadTexture(string url, System.Action<Texture2D> callBack = null)
    {
        // Same download without a renderer: the callback receives a Repeat-wrapped, non-readable
        // texture named after the url, or null on error. Nothing here keeps or destroys that
        // texture.
        var www = new WWW(FileUtil.streamingAssetPath + url);
        yield return www;
        if (www.isDone)
        {
            if (www.error == null || www.error.Length == 0)
            {
                Texture2D texture = www.textureNonReadable;
                texture.wrapMode = TextureWrapMode.Repeat;
                texture.name = url;
                if (callBack != null)
                    callBack(texture);
            }
            else
            {
                if (callBack != null)
                    callBack(null);
            }
        }
        www.Dispose();
    }
}
