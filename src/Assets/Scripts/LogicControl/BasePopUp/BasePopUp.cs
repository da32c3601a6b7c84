/*
 * Base behaviour for animated popups that load their textures and sprites before they show. Start
 * hides the container, fades in the mask and waits for checkViewLoaded. StartPreLoad then merges
 * the PreloadKit assets into preLoadTextures and starts one LoadAsset coroutine per asset. The
 * coroutine that finishes last runs PreLoadComplete, which calls OnStart, fills the kits, plays
 * the entry animation, restores raycasts and calls OnShow. Close reverses the animation behind a
 * BlockLayer, and OnDestroy frees the loaded assets and the Messenger listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using WFrame;

public class BasePopUp : MonoBehaviour
{
	public enum AnimType
	{
		TopToCenter,
		Scale
	}

	[Header("预加载处理的对象")]
	public WFrame.PreloadKit[] preLoadObjects;

	[Header("预加载的资源")]
	public BaseView checkViewLoaded;
	public BasePageManager.Asset[] preLoadTextures;
	/// <summary>
	/// m_loadIndex counts LoadAsset coroutines that have finished and m_loadTotal counts those
	/// started. PreLoadComplete runs when the two are equal.
	/// </summary>
	private int m_loadIndex;
	private int m_loadTotal;
	public bool isIpad;
	/// <summary>
	/// Keys are asset paths. A Sprites sheet also adds keys of the form path/spriteName. OnDestroy
	/// destroys and clears the entries.
	/// </summary>
	public Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();
	public Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();
	public Graphic mask;
	public RectTransform container;
	/// <summary>
	/// These graphics have raycasts off from Start until the entry animation ends, so they can't
	/// take input while it plays.
	/// </summary>
	public Graphic[] animDisables;
	public BasePopUp.AnimType animType = BasePopUp.AnimType.Scale;
	public UnityEvent onStartEvent;
	public UnityEvent onShowEvent;
	public UnityEvent onCloseEvent;
	[HideInInspector]
	public Transform scaleCenter;
	/// <summary>
	/// World position taken in Start. It is the target when the container flies in from
	/// scaleCenter.
	/// </summary>
	private Vector3 m_ContainerPos;
	public bool isEyeshadowPopup;

	/// <summary>
	/// Timing for Scale: a 0.4 s fade plus a 0.4 s wait, so loading starts at least 0.8 s after
	/// Start. TopToCenter waits 0.5 s.
	/// </summary>
	protected virtual IEnumerator Start()
	{
		m_ContainerPos = container.position;
		foreach (Graphic item in animDisables)
		{
			if (item != null)
			{
				item.raycastTarget = false;
			}
		}
		mask.color = new Color(0f, 0f, 0f, 0f);
		if (animType == BasePopUp.AnimType.TopToCenter)
		{
			container.anchoredPosition = new Vector2(container.anchoredPosition.x, 1200f);
		}
		else
		{
			container.localScale = Vector3.zero;
		}
		yield return mask.DOFade(0.5f, 0.4f).WaitForCompletion();
		if (animType == BasePopUp.AnimType.TopToCenter)
		{
			yield return new WaitForSeconds(0.1f);
		}
		else
		{
			yield return new WaitForSeconds(0.4f);
		}
		if (checkViewLoaded)
		{
			// Polls once a frame. If isPreloaded never becomes true, loading and showing never
			// start.
			while (!checkViewLoaded.isPreloaded)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		StartPreLoad();
		Messenger.AddListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
		Messenger.AddListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);
	}

	protected virtual void OnUnlockContents()
	{
	}

	protected virtual void OnUnlockLevels()
	{
	}

	protected void UnlockToolIcons(Transform icons)
	{
		if (icons)
		{
			ToolIconButton[] componentsInChildren = icons.GetComponentsInChildren<ToolIconButton>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Unlock(false);
			}
		}
	}

	/// <summary>
	/// Changes the given list in place and puts the existing textures after it. Kits [A, B] with
	/// textures [C] give [A, B, C].
	/// </summary>
	public void AddPreloadAssets(List<BasePageManager.Asset> assets)
	{
		assets.AddRange(preLoadTextures);
		preLoadTextures = assets.ToArray();
	}

	public virtual void StartPreLoad()
	{
		if (preLoadObjects != null && preLoadObjects.Length > 0)
		{
			List<BasePageManager.Asset> assets = new List<BasePageManager.Asset>();
			for (int i = 0; i < preLoadObjects.Length; i++)
			{
				WFrame.PreloadKit preloadKit = preLoadObjects[i];
				if (null != preloadKit)
				{
					assets.Add(preloadKit.assetInfo);
				}
			}
			AddPreloadAssets(assets);
		}
		if (preLoadTextures != null && preLoadTextures.Length > 0)
		{
			// This total must be set before the loop. StartCoroutine runs each coroutine up to its
			// first yield, and a Sprites asset or an already-loaded asset increments m_loadIndex
			// without yielding.
			m_loadTotal = preLoadTextures.Length;
			foreach (BasePageManager.Asset asset in preLoadTextures)
			{
				StartCoroutine(LoadAsset(asset));
			}
		}
		else
		{
			StartCoroutine(PreLoadComplete());
		}
	}

	/// <summary>
	/// Skips paths that are already loaded. m_loadIndex is incremented whether the load succeeds or
	/// fails.
	/// </summary>
	private IEnumerator LoadAsset(BasePageManager.Asset asset)
	{
		if (asset.folder == BasePageManager.AssetPath.Resources)
		{
			switch (asset.type)
			{
			case BasePageManager.AssetType.Sprite:
				if (!loadedSprite.ContainsKey(asset.path))
				{
					ResourceRequest rr = Resources.LoadAsync<Sprite>(asset.path);
					yield return rr;
					// rr.asset is null when nothing exists at the path, and that null is stored.
					if (rr.isDone)
					{
						loadedSprite[asset.path] = (rr.asset as Sprite);
					}
				}
				break;
			case BasePageManager.AssetType.Texture2D:
				if (!loadedTexture2D.ContainsKey(asset.path))
				{
					ResourceRequest rr = Resources.LoadAsync<Texture2D>(asset.path);
					yield return rr;
					if (rr.isDone)
					{
						loadedTexture2D[asset.path] = (rr.asset as Texture2D);
					}
				}
				break;
			case BasePageManager.AssetType.Sprites:
				// Tested against loadedTexture2D, which receives the sheet's texture below. A
				// sheet at Sheets/x with sprites a and b adds Sheets/x/a and Sheets/x/b to
				// loadedSprite and Sheets/x to loadedTexture2D.
				if (!loadedTexture2D.ContainsKey(asset.path))
				{
					Sprite[] sprites = Resources.LoadAll<Sprite>(asset.path);
					for (int i = 0; i < sprites.Length; i++)
					{
						loadedSprite[asset.path + "/" + sprites[i].name] = sprites[i];
					}
					// An empty sheet adds no loadedTexture2D entry, so a later call loads it
					// again.
					if (sprites.Length > 0)
					{
						loadedTexture2D[asset.path] = sprites[0].texture;
					}
				}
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
			else if (asset.type == BasePageManager.AssetType.Sprite && loadedSprite.ContainsKey(asset.path))
			{
				check = false;
			}
			if (check)
			{
				// Every "_Preload" becomes "Preload" for the file lookup only. The dictionary keys
				// keep the unchanged path.
				string path = asset.path.Replace("_Preload", "Preload");
				WWW www = new WWW(FileUtil.streamingAssetPath + path);
				print(FileUtil.streamingAssetPath + path);
				yield return www;
				if (www.error == null || www.error.Length == 0)
				{
					switch (asset.type)
					{
					case BasePageManager.AssetType.Texture2D:
					case BasePageManager.AssetType.Sprite:
					{
						Texture2D texture = null;
						if (asset.readable)
						{
							texture = www.texture;
						}
						else
						{
							texture = www.textureNonReadable;
						}
						// Any wrap setting other than Repeat becomes Clamp.
						texture.wrapMode = ((asset.warpMode != BasePageManager.Wrap.Repeat) ? TextureWrapMode.Clamp : TextureWrapMode.Repeat);
						texture.filterMode = FilterMode.Bilinear;
						loadedTexture2D[asset.path] = texture;
						// A Sprite asset stores both its texture and a full-size sprite at 100
						// pixels per unit under the same path.
						if (asset.type == BasePageManager.AssetType.Sprite)
						{
							Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), asset.pivot, 100f, 0u, asset.meshType);
							loadedSprite[asset.path] = sprite;
						}
						break;
					}
					}
				}
				else
				{
					// Nothing is stored on error, so a kit that asks for this path gets a
					// KeyNotFound warning in updateSource.
					print(www.error);
				}
				www.Dispose();
			}
			m_loadIndex++;
		}
		// Equality is tested, so only the coroutine that brings the count to the total starts
		// completion.
		if (m_loadIndex == m_loadTotal)
		{
			yield return new WaitForSeconds(0.1f);
			StartCoroutine(PreLoadComplete());
		}
		else
		{
			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator PreLoadComplete()
	{
		OnStart();
		if (preLoadObjects != null && preLoadObjects.Length > 0)
		{
			foreach (WFrame.PreloadKit preloadKit in preLoadObjects)
			{
				if (null != preloadKit)
				{
					updateSource(preloadKit);
				}
			}
		}
		yield return new WaitForSeconds(0.05f);
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_open");
		if (animType == BasePopUp.AnimType.TopToCenter)
		{
			yield return container.DOAnchorPosY(0f, 0.6f).SetEase(Ease.OutBack).WaitForCompletion();
		}
		else
		{
			if (scaleCenter)
			{
				container.position = scaleCenter.position;
				container.DOMove(m_ContainerPos, 0.8f).SetEase(Ease.OutQuart);
			}
			float scale = 1f;
			// isIpad is set when width/height is more than 0.74; 1536x2048 gives 0.75. The scale
			// stays 1 in both cases.
			if (Screen.width * 1f / Screen.height > 0.74f)
			{
				isIpad = true;
			}
			yield return container.DOScale(scale, 0.8f).SetEase(Ease.OutQuart).WaitForCompletion();
		}
		foreach (Graphic graphic in animDisables)
		{
			if (graphic != null)
			{
				graphic.raycastTarget = true;
			}
		}
		OnShow();
	}

	/// <summary>
	/// Only Sprite and Texture2D kits are filled. A missing key leaves the kit unchanged and logs a
	/// warning.
	/// </summary>
	private void updateSource(WFrame.PreloadKit item)
	{
		if (item.assetInfo.type == BasePageManager.AssetType.Sprite)
		{
			if (loadedSprite.ContainsKey(item.assetInfo.path))
			{
				item.loadSprite = loadedSprite[item.assetInfo.path];
				return;
			}
			Debug.LogWarning("[KeyNotFound: ]" + item.assetInfo.path);
		}
		else if (item.assetInfo.type == BasePageManager.AssetType.Texture2D)
		{
			if (loadedTexture2D.ContainsKey(item.assetInfo.path))
			{
				item.loadTexture = loadedTexture2D[item.assetInfo.path];
				return;
			}
			Debug.LogWarning("[KeyNotFound: ]" + item.assetInfo.path);
		}
	}

	/// <summary>
	/// Frees the renderer's current sprite, builds a centred full-rect sprite from the downloaded
	/// texture, and passes the texture to callBack, or null on an error.
	/// </summary>
	protected IEnumerator LoadSpriteAndReplace(string url, SpriteRenderer sr, Action<Texture2D> callBack = null)
	{
		WWW www = new WWW(FileUtil.streamingAssetPath + url);
		yield return www;
		if (www.isDone)
		{
			if (sr)
			{
				// A packed sprite uses a shared atlas texture, so it is only detached, not
				// destroyed.
				if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
				{
					UnityEngine.Object.DestroyImmediate(sr.sprite.texture, false);
					UnityEngine.Object.DestroyImmediate(sr.sprite, false);
				}
				else
				{
					sr.sprite = null;
				}
			}
			if (www.error == null || www.error.Length == 0)
			{
				Texture2D texture = www.textureNonReadable;
				texture.wrapMode = TextureWrapMode.Clamp;
				if (sr)
				{
					sr.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.one * 0.5f, 100f, 0u, SpriteMeshType.FullRect);
				}
				texture.name = url;
				if (callBack != null)
				{
					callBack(texture);
				}
			}
			else if (callBack != null)
			{
				callBack(null);
			}
		}
		www.Dispose();
	}

	protected IEnumerator LoadSpriteAndReplace(string url, Image sr, Action<Texture2D> callBack = null)
	{
		WWW www = new WWW(FileUtil.streamingAssetPath + url);
		yield return www;
		if (www.isDone)
		{
			if (sr)
			{
				if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
				{
					UnityEngine.Object.DestroyImmediate(sr.sprite.texture, false);
					UnityEngine.Object.DestroyImmediate(sr.sprite, false);
				}
				else
				{
					sr.sprite = null;
				}
			}
			if (www.error == null || www.error.Length == 0)
			{
				Texture2D texture = www.textureNonReadable;
				texture.wrapMode = TextureWrapMode.Clamp;
				if (sr)
				{
					sr.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.one * 0.5f, 100f, 0u, SpriteMeshType.FullRect);
					// Unlike the SpriteRenderer overload, this resizes the Image to the texture's
					// pixel size.
					sr.SetNativeSize();
				}
				texture.name = url;
				if (callBack != null)
				{
					callBack(texture);
				}
			}
			else if (callBack != null)
			{
				callBack(null);
			}
		}
		www.Dispose();
	}

	protected IEnumerator LoadSpriteAndReplace(string url, RawImage sr, Action<Texture2D> callBack = null)
	{
		WWW www = new WWW(FileUtil.streamingAssetPath + url);
		yield return www;
		if (www.isDone)
		{
			if (sr && sr.texture)
			{
				UnityEngine.Object.DestroyImmediate(sr.texture, false);
			}
			if (www.error == null || www.error.Length == 0)
			{
				Texture2D texture = www.textureNonReadable;
				texture.wrapMode = TextureWrapMode.Clamp;
				// The texture is assigned directly, with no sprite.
				sr.texture = texture;
				texture.name = url;
				if (callBack != null)
				{
					callBack(texture);
				}
			}
			else if (callBack != null)
			{
				callBack(null);
			}
		}
		www.Dispose();
	}

	/// <summary>
	/// The texture is not added to the dictionaries, so OnDestroy doesn't free it.
	/// </summary>
	protected IEnumerator LoadTexture(string url, Action<Texture2D> callBack = null)
	{
		WWW www = new WWW(FileUtil.streamingAssetPath + url);
		yield return www;
		if (www.isDone)
		{
			if (www.error == null || www.error.Length == 0)
			{
				Texture2D texture = www.textureNonReadable;
				texture.wrapMode = TextureWrapMode.Clamp;
				texture.name = url;
				if (callBack != null)
				{
					callBack(texture);
				}
			}
			else if (callBack != null)
			{
				callBack(null);
			}
		}
		www.Dispose();
	}

	protected virtual void OnStart()
	{
		onStartEvent.Invoke();
	}

	protected virtual void OnShow()
	{
		onShowEvent.Invoke();
	}

	public virtual void Close()
	{
		StartCoroutine(_Close());
	}

	/// <summary>
	/// Remove drops the newest BlockLayer. For Scale the close takes a 0.5 s wait, a 0.6 s shrink
	/// and a 0.35 s fade, then OnClose runs and the destroy follows 0.5 s later, about 1.95 s in
	/// all.
	/// </summary>
	private IEnumerator _Close()
	{
		BlockLayer.Show();
		yield return new WaitForSeconds(0.5f);
		AudioManager.Instance.PlaySoundEffect("UI/pop_up_close");
		if (animType == BasePopUp.AnimType.TopToCenter)
		{
			yield return container.DOAnchorPosY(1200f, 0.6f).SetEase(Ease.InBack).WaitForCompletion();
		}
		else
		{
			if (scaleCenter)
			{
				container.DOMove(scaleCenter.position, 0.6f).SetEase(Ease.OutQuart);
			}
			yield return container.DOScale(0f, 0.6f).SetEase(Ease.OutQuart).WaitForCompletion();
		}
		yield return mask.DOFade(0f, 0.35f).WaitForCompletion();
		BlockLayer.Remove();
		OnClose();
		yield return new WaitForSeconds(0.5f);
		UnityEngine.Object.Destroy(gameObject);
	}

	protected virtual void OnClose()
	{
		onCloseEvent.Invoke();
	}

	protected virtual void OnDestroy()
	{
		foreach (Sprite sprite in loadedSprite.Values)
		{
			// Only sprites that cover their whole texture are destroyed, such as those
			// Sprite.Create made in LoadAsset. A sheet's sub-sprites are skipped, and their
			// texture goes through loadedTexture2D.
			if (sprite != null && sprite.textureRect.width == sprite.texture.width && sprite.textureRect.height == sprite.texture.height)
			{
				UnityEngine.Object.DestroyImmediate(sprite);
			}
		}
		foreach (Texture2D texture in loadedTexture2D.Values)
		{
			if (texture != null)
			{
				UnityEngine.Object.DestroyImmediate(texture);
			}
		}
		loadedSprite.Clear();
		loadedTexture2D.Clear();
		Messenger.RemoveListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
		Messenger.RemoveListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);
	}

	/// <summary>
	/// Loads the prefab called name, or T's type name when name is null. It parents the prefab to
	/// the object tagged Canvas and passes scaleCenter to its BasePopUp. Show&lt;IapPopUp&gt;()
	/// loads the prefab IapPopUp.
	/// </summary>
	public static T Show<T>(string name = null, Transform scaleCenter = null)
	{
		Transform popup = UnityEngine.Object.Instantiate(Resources.Load<Transform>(name ?? typeof(T).Name));
		GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
		popup.SetParent(canvas.transform);
		popup.transform.localScale = Vector3.one;
		popup.transform.localPosition = Vector3.zero;
		BasePopUp component = popup.GetComponent<BasePopUp>();
		if (component)
		{
			component.scaleCenter = scaleCenter;
		}
		return popup.GetComponent<T>();
	}
}
