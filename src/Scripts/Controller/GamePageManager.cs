/*
 * Serves as the abstract base for game pages, joining plugin ad and image-save events, a preload
 * step, a loading-screen handoff, sound playback, mission-heart animations and a builder for
 * vertical icon lists. Start subscribes to the plugin events and calls StartPreLoad.
 * PreLoadComplete then registers the unlock listeners, calls the subclass Init, places the bottom
 * anchor for the current ad state and removes the loading screen, after which the subclass
 * OnLoadingRemoved runs. OnDestroy undoes every subscription made in Start and PreLoadComplete.
 * The ten STEP properties share missionParticle and one animation, and getLevelCount counts how
 * many of their flags are true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public abstract class GamePageManager : BasePageManager
{
    [Header("Particles")]
    public ParticleSystem levelfinishParticle;
    public ParticleSystem togetherParticle;
    public ParticleSystem quanpingParticle;
    public Particle2DSystem quanpingsmallParticle;
    public Particle2DSystem popupParticle;
    public Particle2DSystem missionParticle;
    /// <summary>
    /// Indexed by step number minus one: STEP_1 uses element 0 and STEP_10 uses element 9, so
    /// STEP_n needs at least n entries.
    /// </summary>
    public RectTransform[] missionHeart;
    public GameObject storeBtn;
    public MenuController menuController;
    [HideInInspector]
    private bool _step1;
    /// <summary>
    /// Any assignment, true or false, stores the flag and plays the heart animation. The heart's
    /// anchoredPosition is saved first, then the heart is moved onto the particle at scale 5. It
    /// spins to 180 degrees over 0.5 s, then shrinks to scale 1 and slides back to the saved anchor
    /// over another 0.5 s. Reading the property only returns the flag. STEP_2 to STEP_10 repeat
    /// this with the next missionHeart element.
    /// </summary>
    public bool STEP_1
    {
        set
        {
            _step1 = value;
            RectTransform rt = missionHeart[0];
            // Must be read before rt.position is changed below, otherwise the return slide would
            // target the particle's spot instead of the heart's layout slot.
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            // The shrink and return only start in OnComplete, so they play after the spin rather
            // than during it.
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step1;
        }
    }
    private bool _step2;
    public bool STEP_2
    {
        set
        {
            _step2 = value;
            RectTransform rt = missionHeart[1];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step2;
        }
    }
    private bool _step3;
    public bool STEP_3
    {
        set
        {
            _step3 = value;
            RectTransform rt = missionHeart[2];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step3;
        }
    }
    private bool _step4;
    public bool STEP_4
    {
        set
        {
            _step4 = value;
            RectTransform rt = missionHeart[3];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step4;
        }
    }
    private bool _step5;
    public bool STEP_5
    {
        set
        {
            _step5 = value;
            RectTransform rt = missionHeart[4];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step5;
        }
    }
    private bool _step6;
    public bool STEP_6
    {
        set
        {
            _step6 = value;
            RectTransform rt = missionHeart[5];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step6;
        }
    }
    private bool _step7;
    public bool STEP_7
    {
        set
        {
            _step7 = value;
            RectTransform rt = missionHeart[6];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step7;
        }
    }
    private bool _step8;
    public bool STEP_8
    {
        set
        {
            _step8 = value;
            RectTransform rt = missionHeart[7];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step8;
        }
    }
    private bool _step9;
    public bool STEP_9
    {
        set
        {
            _step9 = value;
            RectTransform rt = missionHeart[8];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step9;
        }
    }
    private bool _step10;
    public bool STEP_10
    {
        set
        {
            _step10 = value;
            RectTransform rt = missionHeart[9];
            Vector2 toAnchor = rt.anchoredPosition;
            missionParticle.transform.localPosition = Vector3.zero;
            missionParticle.Play();
            rt.gameObject.SetActive(true);
            rt.position = missionParticle.transform.position;
            rt.localScale = new Vector3(5f, 5f, 5f);

            AudioManager.Instance.PlaySoundEffect("UI/star", 1.0f, 0);
            rt.DORotate(new Vector3(0f, 0f, 180f), 0.5f, RotateMode.Fast).OnComplete(() =>
            {
                rt.DOScale(Vector3.one, 0.5f);
                rt.DOAnchorPos(toAnchor, 0.5f);

                AudioManager.Instance.PlaySoundEffect("UI/star_mark", 1.0f, 0.5f);
            });
        }
        get
        {
            return _step10;
        }
    }
    /// <summary>
    /// Subscriptions made here are removed in OnDestroy; adding another handler means updating both
    /// places.
    /// </summary>
    protected virtual void Start()
    {
        PluginManager.Instance.OnAdsShowHandler += OnAdsShowHandler;
        PluginManager.Instance.OnAdsRemoveHandler += OnAdsRemoveHandler;

        PluginManager.Instance.OnImageSaveFailed += OnSaveImageFailed;
        PluginManager.Instance.OnImageSaveSuccessed += OnSaveImageSuccessed;

        StartPreLoad();

        // storeBtn is optional; when assigned, it is hidden once the full version is unlocked.
        if (null != storeBtn)
        {
            if (UnlockManager.instance.GetUnlockFullVersion())
            {
                storeBtn.SetActive(false);
            }
        }
    }
    public static GamePageManager gamePageInstance;
    /// <summary>
    /// Each Awake overwrites the static reference, so it points to whichever page woke most
    /// recently.
    /// </summary>
    protected virtual void Awake()
    {
        gamePageInstance = this;
    }

    #region admob
    public RectTransform bottomAnchor;
    /// <summary>
    /// An interstitial ad pauses gameplay by setting timeScale to 0, and OnAdsRemoveHandler
    /// restores it to 1. A banner raises bottomAnchor to y 175 to clear the banner, and its removal
    /// lowers it to y 80.
    /// </summary>
    private void OnAdsShowHandler(AdType at)
    {
        if (at == AdType.AdTypeInterstitialAds)
        {
            Time.timeScale = 0f;
        }
        else if (at == AdType.AdTypeBannerAds)
        {
            if (bottomAnchor)
                bottomAnchor.anchoredPosition = new Vector2(75f, 175f);
        }
    }

    private void OnAdsRemoveHandler(AdType at)
    {
        if (at == AdType.AdTypeInterstitialAds)
        {
            Time.timeScale = 1f;
        }
        else if (at == AdType.AdTypeBannerAds)
        {
            if (bottomAnchor)
                bottomAnchor.anchoredPosition = new Vector2(75f, 80f);
        }
    }

    public virtual void onIapCallback()
    {

    }

    #endregion

    #region PreLoad
    /// <summary>
    /// Runs the base step first, then subscribes to the unlock messages that OnDestroy removes. It
    /// calls Init before the loading screen is taken away, so subclasses can build their UI while
    /// hidden.
    /// </summary>
    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();

        Messenger.AddListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
        Messenger.AddListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);

        Init();
        // Uses the same two positions as the ad handlers: y 80 when ads were removed by purchase,
        // otherwise y 175 to leave room for a banner.
        if (bottomAnchor)
        {
            if (PluginManager.Instance.IsAdRemovedByIAP)
            {
                bottomAnchor.anchoredPosition = new Vector2(75f, 80f);
            }
            else {
                bottomAnchor.anchoredPosition = new Vector2(75f, 175f);
            }
        }
        
        RemoveLoading();
    }

    /// <summary>
    /// Either way, OnLoadingRemoved runs exactly once the loading screen is gone. It runs at once
    /// if no loading screen exists, or through the OnRemoved callback otherwise.
    /// </summary>
    protected void RemoveLoading()
    {
        if (Loading.current)
        {
            // The handler is attached before Remove is called so it is already registered when the
            // removal event fires.
            Loading.current.OnRemoved += delegate (Loading loading) {
                OnLoadingRemoved();
            };
            Loading.current.Remove();
        }
        else
        {
            OnLoadingRemoved();
        }
    }
    #endregion

    /// <summary>
    /// Called from PreLoadComplete while the loading screen is still showing.
    /// </summary>
    protected abstract void Init();

    /// <summary>
    /// Called after the loading screen is removed, or at once if there was none.
    /// </summary>
    protected abstract void OnLoadingRemoved();

    #region Content Config

    protected virtual void OnUnlockContents()
    {

    }

    protected virtual void OnUnlockLevels()
    {
    }

    #endregion

    #region Sound
    /// <summary>
    /// Resource paths handed to Resources.Load by the random-sound methods. SetSounds replaces the
    /// whole set, which must stay non-empty for those methods to index into.
    /// </summary>
    protected string[] sounds = new string[9] { "common 1", "common 2", "common 3", "common 4", "common 5", "common 6" , "common 7" , "common 8" , "common 9" };
    private AudioSource m_soundAudio;
    /// <summary>
    /// Adds a non-looping AudioSource to this GameObject on first access and reuses it on every
    /// later call.
    /// </summary>
    private AudioSource soundAudio
    {
        get
        {
            if (!m_soundAudio)
            {
                m_soundAudio = gameObject.AddComponent<AudioSource>();
                m_soundAudio.loop = false;
                m_soundAudio.playOnAwake = false;
            }
            return m_soundAudio;
        }
    }
    public void SetSounds(params string[] snd)
    {
        sounds = snd;
    }

    /// <summary>
    /// Index of the last random sound played, so the next pick can avoid repeating it. -1 means
    /// none has played yet.
    /// </summary>
    private int m_soundIndex = -1;
    /// <summary>
    /// randCount sets how often PlayRandomSound actually plays. m_randCount is the running counter,
    /// starting equal to randCount so the first call plays.
    /// </summary>
    protected int randCount = 3;
    private int m_randCount = 3;

    /// <summary>
    /// Setting the counter to randCount makes the next counted PlayRandomSound call wrap to 0 and
    /// play.
    /// </summary>
    public void ResetSoundRandCount()
    {
        m_randCount = randCount;
    }

    /// <summary>
    /// Plays only when the counter lands on 0, which throttles the sound to one in every randCount
    /// calls. With randCount 3 and the counter at 3, a call raises it to 4, wraps to 0 and plays.
    /// The next two calls leave it at 1 and 2 and stay silent, and the third wraps and plays again.
    /// Passing withoutCnt true forces the counter to 0 and plays immediately.
    /// </summary>
    public void PlayRandomSound(float delay = 0, bool withoutCnt = false)
    {

        if (!withoutCnt)
        {
            m_randCount++;
        }
        else
        {
            m_randCount = 0;
        }
        if (m_randCount >= randCount)
        {
            m_randCount = 0;
        }
        if (m_randCount == 0)
        {
            // Redraws until the index differs from the previous one, so the same clip never plays
            // twice in a row. With fewer than two sounds, the first draw is accepted to keep the
            // loop from running forever.
            while (true)
            {

                int idx = UnityEngine.Random.Range(0, sounds.Length);
                if (m_soundIndex != idx || sounds.Length < 2)
                {
                    m_soundIndex = idx;
                    break;
                }
            }
            string path = sounds[m_soundIndex];
            // The clip is loaded now, but the DOTween sequence plays it only after the delay has
            // passed.
            AudioClip clip = Resources.Load<AudioClip>(path);
            Sequence mySequence = DOTween.Sequence();
            mySequence.AppendInterval(delay).AppendCallback(() =>
            {
                soundAudio.PlayOneShot(clip);
            });
        }
    }

    /// <summary>
    /// Always plays, skipping the throttle, but still advances the counter, so it shifts when
    /// PlayRandomSound next sounds.
    /// </summary>
    public void PlayRandomSoundImmediately()
    {
        m_randCount++;
        while (true)
        {
            
            int idx = UnityEngine.Random.Range(0, sounds.Length);
            if (m_soundIndex != idx || sounds.Length < 2)
            {
                m_soundIndex = idx;
                break;
            }
        }
        AudioClip clip = Resources.Load<AudioClip>(sounds[m_soundIndex]);
        soundAudio.PlayOneShot(clip);
    }

    /// <summary>
    /// By default it also advances the random-sound counter, so a direct sound counts toward the
    /// throttle and delays the next random one.
    /// </summary>
    public void PlayAudio(string path , bool addRandomCount = true)
    {
        if (addRandomCount)
        {
            m_randCount++;
        }
        AudioClip clip = Resources.Load<AudioClip>(path);
        soundAudio.PlayOneShot(clip);
    }

    public void StopSound()
    {
        soundAudio.Stop();
    }
    #endregion

    #region Public
    /// <summary>
    /// If the scene is still locked, places a SceneLocked prefab under the object tagged Canvas and
    /// hands it the scene id and callback to use when the lock is removed. SetAsFirstSibling puts
    /// it before the canvas's other children. If the scene is already unlocked, the callback, when
    /// not null, is invoked at once.
    /// </summary>
    public void ShowSceneLock(string sceneId, Action onLockRemoved)
    {
        if (!UnlockManager.instance.GetMapSceneUnlockStatus(sceneId))
        {
            Transform tm = Resources.Load<Transform>("SceneLocked");
            Transform item = GameObject.Instantiate(tm);

            var lk = item.GetComponent<ScenLockedController>();
            lk.unlockId = sceneId;
            lk.removed = onLockRemoved;

            Transform canvas = GameObject.FindWithTag("Canvas").transform;
            item.SetParent(canvas);
            item.SetAsFirstSibling();
            item.localScale = Vector3.one;
            item.localPosition = Vector3.zero;
        }
        else
        {
            if(null != onLockRemoved)
                onLockRemoved();
        }
    }
    #endregion
    /// <summary>
    /// Mirrors the subscriptions from Start and PreLoadComplete before the base teardown.
    /// </summary>
    protected override void OnDestroy()
    {
		Messenger.RemoveListener(GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
		Messenger.RemoveListener(GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);

        PluginManager.Instance.OnAdsShowHandler -= OnAdsShowHandler;
        PluginManager.Instance.OnAdsRemoveHandler -= OnAdsRemoveHandler;
        PluginManager.Instance.OnImageSaveFailed -= OnSaveImageFailed;
        PluginManager.Instance.OnImageSaveSuccessed -= OnSaveImageSuccessed;
        base.OnDestroy();
    }

    public virtual void showLevelComplete()
    {

    }

    public virtual void returnMap()
    {
    }

    /// <summary>
    /// Reads the flags through the getters, which only return the stored values, so counting never
    /// replays any animation. The result ranges from 0 to 10.
    /// </summary>
    public int getLevelCount()
    {
        int levelCount = 0;
        if (STEP_1)
        {
            levelCount++;
        }
        if (STEP_2)
        {
            levelCount++;
        }
        if (STEP_3)
        {
            levelCount++;
        }
        if (STEP_4)
        {
            levelCount++;
        }
        if (STEP_5)
        {
            levelCount++;
        }
        if (STEP_6)
        {
            levelCount++;
        }
        if (STEP_7)
        {
            levelCount++;
        }
        if (STEP_8)
        {
            levelCount++;
        }
        if (STEP_9)
        {
            levelCount++;
        }
        if (STEP_10)
        {
            levelCount++;
        }
        return levelCount;
    }

    /// <summary>
    /// Both save callbacks only show an alert through the plugin's internal SDK.
    /// </summary>
    public void OnSaveImageSuccessed()
    {
        PluginManager.Instance.internalSDk.popAlertDialog("Photo saved in album");
    }

    public void OnSaveImageFailed()
    {
        PluginManager.Instance.internalSDk.popAlertDialog("saved failed");
    }

    /// <summary>
    /// Builds a vertical list of item buttons under iconContent and returns the container at once,
    /// while the sprites are still loading. Items sidx to eidx, both inclusive, load their sprites
    /// from icon_format followed by the index and ".png". Each item's click passes the item itself
    /// to clickCallback.
    /// </summary>
    public RectTransform CreateIcons(RectTransform iconContent, string iconName,
        bool isVertical, int sidx, int eidx, string icon_format,
        string strKey, UnityEngine.Events.UnityAction<RectTransform> clickCallback,
        bool needReset = false,float offset = 0f)
    {
        RectTransform icon = null;
        if (isVertical)
        {
            icon = Instantiate(Resources.Load<RectTransform>("VIcons"));
            icon.name = iconName;
        }
        else
        {
            // Skip Horizontal
        }
        icon.SetParent(iconContent);

        // The optional reset entry is named item_0, is never locked and uses the reset sprite, and
        // it counts as one extra row in the container height below.
        if (needReset)
        {
            Transform original_item = GameObject.Instantiate(Resources.Load<Transform>("Item"));
            original_item.name = "item_0";
            original_item.SetParent(icon);
            original_item.localPosition = Vector3.zero;
            original_item.localScale = Vector3.one;
            ToolIconButton icBtn = original_item.GetComponent<ToolIconButton>();
            icBtn.lockType = ToolIconButton.LockType.None;
            icBtn.onClickEvent.AddListener(() => {
                clickCallback(original_item as RectTransform);
            });
            StartCoroutine(WFrame.AssetKit.LoadSpriteAsync("Icons/reset.png", (UnityEngine.Sprite spt) =>
            {
                original_item.GetComponent<Image>().sprite = spt;
                original_item.GetComponent<Image>().SetNativeSize();
                original_item.GetChild(0).GetComponent<Image>().sprite = spt;
                original_item.GetChild(0).GetComponent<Image>().SetNativeSize();
                // The child image is scaled to min(1, 100 / width). For a 200-wide sprite that is
                // 0.5, and for an 80-wide sprite 1.25 is clamped to 1, so wide sprites shrink to
                // 100 units and small ones are never enlarged.
                float offset_Scale = 100 / original_item.GetComponent<RectTransform>().sizeDelta.x;
                offset_Scale = offset_Scale > 1 ? 1 : offset_Scale;
                original_item.GetChild(0).localScale = new Vector3(offset_Scale, offset_Scale, offset_Scale);
            }));
        }

        for (int i = sidx; i <= eidx; i++)
        {
            // item is declared inside the loop body, so each click and sprite callback captures
            // its own item rather than the last one.
            Transform item = GameObject.Instantiate(Resources.Load<Transform>("Item"));
            item.name = "item_" + i;
            item.SetParent(icon);
            item.localPosition = Vector3.zero;
            item.localScale = Vector3.one;

            ToolIconButton icBtn = item.GetComponent<ToolIconButton>();
            // Even indices get strKey as their id; odd indices are set to LockType.None. With sidx
            // 1 and eidx 4, items 2 and 4 get strKey, and items 1 and 3 are unlocked.
            if (i % 2 == 0)
            {
                icBtn.id = strKey;
            }
            else
            {
                icBtn.lockType = ToolIconButton.LockType.None;
            }
            icBtn.onClickEvent.AddListener(() =>
            {
                clickCallback(item as RectTransform);
            });
            Vector2 tsd = item.GetComponent<RectTransform>().sizeDelta;
            // Places the lock image 25 units in from the bottom-right corner. A 100x100 item gives
            // (25, -25).
            icBtn.lockImgPos = new Vector2(tsd.x / 2 - 25, -tsd.y / 2 + 25);

            StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(icon_format + i + ".png",
                (UnityEngine.Sprite spt) => {
                    item.GetComponent<Image>().sprite = spt;
                    item.GetComponent<Image>().SetNativeSize();
                    item.GetChild(0).GetComponent<Image>().sprite = spt;
                    item.GetChild(0).GetComponent<Image>().SetNativeSize();
                    float offset_Scale = 100 / item.GetComponent<RectTransform>().sizeDelta.x;
                    offset_Scale = offset_Scale > 1 ? 1 : offset_Scale;
                    item.GetChild(0).localScale = new Vector3(offset_Scale, offset_Scale, offset_Scale);
                    RectTransform rt = item as RectTransform;
                    // Each callback recomputes the height as the row count times the item height
                    // plus 20 plus offset. For sidx 1, eidx 4, needReset true, 100-high items and
                    // offset 0, that is 5 × 120 = 600. Every sprite load repeats the calculation
                    // with the latest item's height.
                    icon.sizeDelta = new Vector2(100,(eidx - sidx + (needReset?2:1) )* (rt.sizeDelta.y + 20 + offset));
                }));
        }
        return icon;
    }
}
