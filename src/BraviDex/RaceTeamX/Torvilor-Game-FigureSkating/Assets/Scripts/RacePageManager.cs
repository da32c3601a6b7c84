/*
 * Runs the figure-skating scene in one of two modes, chosen in OnLoadingRemoved from
 * GameDataManager. Practice mode dresses the skater in a fixed outfit and runs a timed loop in
 * which the player taps buttons until the tap target or the time limit is reached. Race mode first
 * restores the saved outfit and hair and lets the player decorate the rink from four sidebar icon
 * sets. It then runs a timed loop that spawns play and press buttons on a 3x3 grid and adds up a
 * maximum score. StartCount turns the score ratio into a rank, which showPodium uses to place the
 * skater, and a chain of medal drags ends in the camera and photo flow.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RacePageManager : GamePageManager
{
    /// <summary>
    /// Hides the base class's Instance with `new`; it is assigned in Awake, so it is unset until
    /// this component's Awake has run.
    /// </summary>
    static public new RacePageManager Instance;

    /// <summary>
    /// Gates Update; StartGame sets it and StopGame clears it.
    /// </summary>
    public bool isStartGame;
    /// <summary>
    /// Picks the practice or race branch in Update; OnLoadingRemoved overwrites the initial value
    /// from GameDataManager.Instance.isPractice.
    /// </summary>
    public bool isPractice = true;


    public PlayerController player;
    public BackgroundController bgController;
    /// <summary>
    /// bg is the practice backdrop and rbg the race backdrop; the unused one is deactivated
    /// together with its posControllers, and bgController is pointed at the one in use.
    /// </summary>
    public BackgroundController bg;
    public BackgroundController rbg;
    /// <summary>
    /// Four icon sets built in Init, at index 0 to 3 for deng, diban, weilan and music;
    /// showSidebarByIndex takes a 1-based index into this array.
    /// </summary>
    public RectTransform[] m_sidebarIcons = new RectTransform[4];

    public Image progress;
    public Text progressTxt;

    /// <summary>
    /// Spawn gate shared by both loops: every spawn closes it through setCanAddPBtn(false), and
    /// while it is closed checkPracticeGame returns false and checkRaceGame waits up to 10 seconds.
    /// </summary>
    private bool isCanAddPBtn = true;

    private float _maxPracticeTime = 120;
    /// <summary>
    /// Practice tap target: setCanAddPBtn ends practice with success once practiceCnt reaches it.
    /// </summary>
    private int _maxPraCnt = 15;
    /// <summary>
    /// Maximum race score, raised by 5 for each play button and 25 for each press button spawned;
    /// StartCount divides m_score by it.
    /// </summary>
    private int m_totalScore;
    public int m_score;

    /// <summary>
    /// Set to 1, 2 or 3 by StartCount; showPodium uses it to pick the podium slot the skater's
    /// stand is swapped into.
    /// </summary>
    public int m_rankIndex;

    // podium
    public Transform podiumBg;
    public Transform podium;

    public Transform[] medals;

    public RectTransform[] medalPlates;

    public RectTransform finger;


    public AudioClip[] bgsounds;


    public RectTransform diban;
    public RectTransform deng;
    public RectTransform weilan;
    public RectTransform sidebar;
    public RectTransform m_sidebarContent;
    public RectTransform m_iconsContent;
    public RectTransform m_benchContent;
    public AudioClip[] bgs;

    /// <summary>
    /// One marker per icon set, in the same order as m_sidebarIcons; onClickIcons activates
    /// dones[level-1].
    /// </summary>
    public GameObject[] dones;

    public RectTransform btnCamera;

    public RectTransform sucPhotoContainer;




	/// <summary>
	/// Per-cell flags for the 3x3 race grid; getPosForGrid never returns a cell whose flag is set.
	/// </summary>
	private bool[] isGridAdded = {false, false, false, false, false, false, false, false, false};
	private Vector2[] gridPos = {Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero};

    private float _totalPracticeTime = 0;
    private float _totalRaceTime = 0;

    private float _maxRaceTime = 120;
    /// <summary>
    /// Counts play buttons since the last press button: values 0 and 1 spawn a play button and
    /// increment, value 2 spawns a press button and resets to 0, giving the repeating pattern play,
    /// play, press.
    /// </summary>
    private float _raceBtnCnt = 0;
    /// <summary>
    /// Accumulates up to 0.2 s between practice spawns and is reset after each spawn.
    /// </summary>
    private float _practiceTime = 0;
    /// <summary>
    /// Reset only in resetGame, so the 2-second race wait in Update applies once per StartGame;
    /// after that, spawns are paced only by the spawn gate.
    /// </summary>
    private float _raceTime = 0;

    private int practiceCnt = 0;

    /// <summary>
    /// Seconds spent in a race with the spawn gate closed; setCanAddPBtn zeroes it, and once it
    /// passes 10 checkRaceGame allows a spawn anyway.
    /// </summary>
    private float fixTime = 0;

    public bool isRaceFinish = false;

    protected override void Init()
    {
        // Practice hides the race backdrop and the sidebar; in race mode OnLoadingRemoved does the
        // reverse for bg.
        if (GameDataManager.Instance.isPractice)
        {
            bgController = bg;
            rbg.gameObject.SetActive(false);
            if (rbg.posControllers != null)
                foreach (var posCtrl in rbg.posControllers)
                    posCtrl.gameObject.SetActive(false);

            hideSidebar();
        }

        initRaceButtonGrid();
        printGrid();

        // Each set is created under m_iconsContent with the name "1" to "4". onClickIcons parses
        // the item's parent name as the level, so these names must match its branches.
        m_sidebarIcons[0] = (RectTransform)GamePageManager.gamePageInstance.CreateIcons(
            m_iconsContent, "1", true, 1, 8, "Icons/deng/", "Deng_", (rt) =>
            {
                onClickIcons(rt);
            }).transform;
        // Sets start hidden and become visible only when showSidebar moves one into
        // m_sidebarContent.
        m_sidebarIcons[0].gameObject.SetActive(false);


        m_sidebarIcons[1] = (RectTransform)GamePageManager.gamePageInstance.CreateIcons(
            m_iconsContent, "2", true, 1, 5, "Icons/diban/", "Diban_", (rt) =>
            {
                onClickIcons(rt);
            }).transform;
        m_sidebarIcons[1].gameObject.SetActive(false);

        m_sidebarIcons[2] = (RectTransform)GamePageManager.gamePageInstance.CreateIcons(
            m_iconsContent, "3", true, 1, 5, "Icons/weilan/", "Weilan_", (rt) =>
            {
                onClickIcons(rt);

            }).transform;
        m_sidebarIcons[2].gameObject.SetActive(false);

        m_sidebarIcons[3] = (RectTransform)GamePageManager.gamePageInstance.CreateIcons(
            m_iconsContent, "4", true, 1, 4, "Icons/music/", "Music_", (rt) =>
            {
                onClickIcons(rt);
            }).transform;
        m_sidebarIcons[3].gameObject.SetActive(false);

        // Removing before adding keeps showSuccessCamera subscribed once even if Init runs more
        // than once.
        menuController.onCameraClickAction -= showSuccessCamera;
        menuController.onCameraClickAction += showSuccessCamera;
    }

    /// <summary>
    /// Detaches the saved makeup object from the skater's "makeup" attachment, where
    /// OnLoadingRemoved parents it, and passes it to DontDestroyOnLoad.
    /// </summary>
    public void onExitDress()
    {
        if (GameDataManager.Instance.Makeup != null)
        {
            GameDataManager.Instance.Makeup.transform.parent = transform.parent;
            DontDestroyOnLoad(GameDataManager.Instance.Makeup);
        }
    }

    void onClickIcons(RectTransform item)
    {
        // level comes from the parent's name, and idx from the text after the last underscore,
        // e.g. "Weilan_3" gives 3 and loads weilan/3.png. A name without an underscore has its
        // whole text parsed.
        int level = int.Parse(item.parent.name);
        int idx = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        if(level == 1)
        {
            // The sprite arrives later through the coroutine, but the done marker is set right
            // away.
            StartCoroutine(WFrame.AssetKit.LoadSpriteAsync("Assets/Game/Scenes/RacePage/Sprites/deng/" + idx + ".png",(spt) =>
            {
                deng.GetComponent<Image>().sprite = spt;

            }));

            dones[0].SetActive(true);
        }
        else if (level == 2)
        {
            StartCoroutine(WFrame.AssetKit.LoadSpriteAsync("Assets/Game/Scenes/RacePage/Sprites/diban/" + idx + ".png", (spt) =>
            {
                // Both children of diban, and of weilan below, receive the same sprite.
                diban.GetChild(0).GetComponent<Image>().sprite = spt;
                diban.GetChild(1).GetComponent<Image>().sprite = spt;
            }));

            dones[1].SetActive(true);
        }
        else if (level == 3)
        {
            StartCoroutine(WFrame.AssetKit.LoadSpriteAsync("Assets/Game/Scenes/RacePage/Sprites/weilan/" + idx + ".png", (spt) =>
            {
                weilan.GetChild(0).GetComponent<Image>().sprite = spt;
                weilan.GetChild(1).GetComponent<Image>().sprite = spt;
            }));

            dones[2].SetActive(true);
        }
        else if (level == 4)
        {
            // Music icons are 1-based, so icon 1 plays bgs[0].
            AudioManager.Instance.PlayBgMusic(bgs[idx-1],true);

            dones[3].SetActive(true);

        }

        if(level != 4)
        {
            // Non-music picks register 17 sound paths and play one at random.
            GamePageManager.gamePageInstance.SetSounds(new[] {"Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6",
           "Hair/random/7", "Hair/random/8", "Hair/random/9" , "Hair/random/10" , "Hair/random/11" , "Hair/random/12","Hair/random/13","Hair/random/14","Hair/random/15",
           "Hair/random/16","Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0f);
        }


        // Returns at the first inactive marker, so the Next button appears only after every set
        // has had a pick.
        foreach (var item1 in dones)
        {
            if (!item1.activeSelf)
                return;
        }

        menuController.showNextBtn();
    }

    /// <summary>
    /// idx is 1-based: idx 1 enables the highlight image under bench child 0, disables the other
    /// three and opens m_sidebarIcons[0].
    /// </summary>
    public void showSidebarByIndex(int idx)
    {
        for (int i = 0; i < 4; ++i)
        {
            Image img = m_benchContent.GetChild(i).GetChild(0).GetChild(0).GetComponent<Image>();
            if (i == idx-1)
                img.enabled = true;
            else
                img.enabled = false;
        }

        showSidebar(m_sidebarIcons[idx - 1]);
    }

    public void ClearSidebarContent()
    {
        // Only the first child is moved back, which relies on showSidebar keeping a single set in
        // m_sidebarContent.
        if(m_sidebarContent.childCount > 0)
        {
            RectTransform tf = m_sidebarContent.GetChild(0) as RectTransform;
            tf.SetParent(m_iconsContent);
            // The returned set is parked far off screen and hidden until it is shown again.
            tf.anchoredPosition = new Vector2(2000, 2000);
            tf.gameObject.SetActive(false);

        }
    }


    /// <summary>
    /// Swaps the given icon set into the sidebar, replacing any set already shown.
    /// </summary>
    public void showSidebar(RectTransform bar)
    {
        ClearSidebarContent();

        sidebar.gameObject.SetActive(true);

        bar.gameObject.SetActive(true);
        bar.SetParent(m_sidebarContent);
        bar.localScale = Vector3.one;
        // Starts half its height above rest and tweens to y 0 over 0.75 s, so the set drops into
        // place.
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y * 0.5f);
        // Content height is matched to the set so its layout fits it.
        m_sidebarContent.sizeDelta = new Vector2(m_sidebarContent.sizeDelta.x, bar.sizeDelta.y);
        m_sidebarContent.DOAnchorPosY(0, 0.75f);

        // Kills any running sidebar tween, such as the slide started by hideSidebar.
        sidebar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        bar.DOKill();
        bar.DOAnchorPosY(0, 0.75f).SetEase(Ease.InOutSine);


    }

    public void hideSidebar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        sidebar.DOKill();
        // Slides the sidebar to x 180 over 0.4 s; OutBack overshoots slightly before settling.
        sidebar.DOAnchorPosX(180, 0.4f).SetEase(Ease.OutBack);
    }

	protected override void Awake()
	{
        base.Awake();
		Instance = this;
	}

    public override void onIapCallback()
    {

    }
    /// <summary>
    /// Runs when the loading screen goes away and sets up either practice or race mode.
    /// </summary>
    protected override void OnLoadingRemoved()
    {
        if (GameDataManager.Instance.isPractice)
        {
            isPractice = true;
            BasePopUp.Show<PracticePopup>("PracticePopup", null).showTips();

            // The practice skater always gets top 1, skirt 1 and shoe 3, without reading saved
            // data.
            GameDataManager.Instance.changeTop(player.player, 1,false);
            GameDataManager.Instance.changeSkirt(player.player, 1, false);
            GameDataManager.Instance.changeShoe(player.player, 3, false);

          

            AudioManager.Instance.PlayBgMusic(bgsounds[0], true);
            GameDataManager.Instance.isInPractice = true;
        }
        else
        {
            // The saved makeup object takes the place of the skeleton's own "makeup" mesh, which
            // is hidden. Sorting is refreshed so the new child layers correctly with the armature.
            if (null != GameDataManager.Instance.Makeup)
            {
                GameDataManager.Instance.Makeup.SetActive(true);
                Transform makeup = this.player.player.GetAttachmentByName("makeup").transform;
                makeup.GetComponent<MeshRenderer>().enabled = false;
                GameDataManager.Instance.Makeup.transform.SetParent(makeup);
                GameDataManager.Instance.Makeup.transform.localPosition = new Vector3(0.044f, -0.853f, 0f);
                GameDataManager.Instance.Makeup.transform.localScale = Vector3.one * 0.33f;
                GameDataManager.Instance.Makeup.transform.localRotation = Quaternion.identity;

                GameDataManager.Instance.updateAllSortingForArmature(this.player.player);

            }
            ModuleManager.Instance.EnterModule("libiistyle_minigame_figureskating", false);
            isPractice = false;

            AudioManager.Instance.PlayBgMusic(bgsounds[1], true);

            // Race mode uses rbg and hides bg along with its posControllers.
            bgController = rbg;

            bg.gameObject.SetActive(false);
            if (bg.posControllers != null)
                foreach (var posCtrl in bg.posControllers)
                    posCtrl.gameObject.SetActive(false);

            GameDataManager.Instance.printSaveDatas();
            AudioManager.Instance.PlaySoundEffect("Race/2");
            GameDataManager.Instance.isInRaceDress = true;

            string topIdx = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.top).path;
            string skirtIdx = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.skirt).path;
            string shoeIdx = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.shoe).path;
            string gloveIdx = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.glove).path;
            string headwearIdx = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.headwear).path;
            string earringIdx = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.earring).path;

            print(" !!!!!!!!!!!!!!!!!! +++++ top idx :" + topIdx + " key :" + GameDataManager.Instance.m_dresssKey[0]);
            print(" !!!!!!!!!!!!!!!!!! +++++ skirt idx :" + skirtIdx + " key : " + GameDataManager.Instance.m_dresssKey[1]);


            // Unsaved slots fall back to "1" for top, skirt, shoe and glove, and to "0" for
            // headwear and earring. int.Parse below throws if a saved path is not a plain integer.
            topIdx  =  topIdx == null?"1": topIdx;
            skirtIdx = skirtIdx == null?"1" : skirtIdx;
            shoeIdx = shoeIdx == null ? "1" : shoeIdx;
            gloveIdx = gloveIdx == null ? "1" : gloveIdx;
            headwearIdx = headwearIdx == null ? "0" : headwearIdx;
            earringIdx = earringIdx == null ? "0" : earringIdx;

            print(" !!!!!!!!!!!!!!!!!! +++++ top idx :" + topIdx);
            print(" !!!!!!!!!!!!!!!!!! +++++ skirt idx :" + skirtIdx);

            Bones2D.Armature player = this.player.player;


            GameDataManager.Instance.changeTop(player, int.Parse(topIdx),false);
            GameDataManager.Instance.changeSkirt(player, int.Parse(skirtIdx), false);
            GameDataManager.Instance.changeShoe(player, int.Parse(shoeIdx), false);
            // The glove slot's value is applied through changeSock.
            GameDataManager.Instance.changeSock(player, int.Parse(gloveIdx), false);
            GameDataManager.Instance.changeHeadwear(player, int.Parse(headwearIdx), false);
            GameDataManager.Instance.changeEarring(player, int.Parse(earringIdx), false);

            string v = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.hair).path;

            int hairIdx = 0;
            if (v != null)
            {
                // Takes the number between the last '/' and the last '.', e.g. ".../hair/12.png"
                // gives 12. hairIdx records that a back hair was saved.
                int last = v.LastIndexOf("/");
                int lph = v.LastIndexOf(".");
                int t = int.Parse(v.Substring(last + 1, lph - last - 1));
                hairIdx = t;
                string url = "Assets/Game/Scenes/Dressup/Sprites/hair/hair/" + t + ".png";
                print("123123123123123123!!!!!!!!!!");
                print(url);
                StartCoroutine(WFrame.AssetKit.LoadTextureAsync(url, (texture) =>
                {
                    print(texture.width);
                    print(texture.height);
                    player.ChangeSpriteFrame("hair-1", texture);

                }));

            }
            v = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.hair_f).path;
            // With a saved front hair, that texture goes into the "hair-0" mesh.
            if (v != null)
            {
                int last = v.LastIndexOf("/");
                int lph = v.LastIndexOf(".");
                int t = int.Parse(v.Substring(last + 1, lph - last - 1));
                string url = "Assets/Game/Scenes/Dressup/Sprites/hair/hair_f/" + t + ".png";
                print("123123123123123123!!!!!!!!!!");
                print(url);
                StartCoroutine(WFrame.AssetKit.LoadTextureAsync(url, (texture) =>
                {
                    print(texture.width);
                    print(texture.height);
                    player.ChangeSpriteMesh("hair-0", texture);

                }));
            }
            else
            {
                // With no saved front hair but a saved back hair, dot.png is loaded into "hair-0"
                // in place of whatever it showed.
                if(hairIdx != 0)
                {
                    string url = "Assets/Game/Scenes/Dressup/Sprites/dot.png";
                  

                    StartCoroutine(WFrame.AssetKit.LoadTextureAsync(url, (texture) =>
                    {
                        this.player.player.ChangeSpriteMesh("hair-0", texture);

                    }));
                }

            }

            // Opens the first sidebar set (deng) half a second after the scene appears.
            DG.Tweening.Sequence mySequence = DOTween.Sequence();
            mySequence.AppendInterval(0.5f).AppendCallback(()=> {
                showSidebarByIndex(1);
            });
           
            progressTxt.gameObject.SetActive(false);


        }


    }

    /// <summary>
    /// Starts the race presentation: shows the race popup, hides the sidebar, moves the skater and
    /// hides the Next button.
    /// </summary>
    public void showRace()
    {
        BasePopUp.Show<PracticePopup>("PracticePopup", null).showRace();

        hideSidebar();
        player.movePlayer();
        AudioManager.Instance.PlaySoundEffect("Race/3");
        GameDataManager.Instance.isInRace = true;
        menuController.NextBtn.gameObject.SetActive(false);
    }


    public void showPodium()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        podiumBg.DOLocalMoveX(0, 0.5f);

        missionParticle.gameObject.SetActive(true);

        // Podium slot 2 holds the skater's stand, and its sprite renderer is hidden while the
        // skater stands there.
        Transform podium1 = podium.GetChild(2);
        podium1.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
        // The local scale and position are set relative to podium1. SetParent's default keeps the
        // world transform when the skater is then moved under the stand, so the skater follows the
        // stand through the swap below.
        player.player.transform.SetParent(podium1.transform);
        player.player.transform.localScale = new Vector3(-0.5f, 0.5f, 0.5f);
        player.player.transform.localPosition = new Vector3(-0.065f, -2.31f, 0f);
        player.player.transform.SetParent(podium1.transform.GetChild(0));

        hideSidebar();

		// The stands of slot 2 and slot m_rankIndex-1 trade places. Rank 1 swaps with slot 0 and
		// rank 2 with slot 1, while rank 3 stays in slot 2, so slot 0 holds first place.
		if (m_rankIndex == 1)
		{
			Transform t1 = podium.GetChild(2).GetChild(0);
			Transform t2 = podium.GetChild(0).GetChild(0);
			t1.SetParent(podium.GetChild(0));
			t1.localScale = Vector3.one;
			t1.localPosition = Vector3.zero;
			t2.SetParent(podium.GetChild(2));
			t2.localScale = Vector3.one;
			t2.localPosition = Vector3.zero;

		}
		if (m_rankIndex == 2)
		{
			Transform t1 = podium.GetChild(2).GetChild(0);
			Transform t2 = podium.GetChild(1).GetChild(0);
			t1.SetParent(podium.GetChild(1));
			t1.localScale = Vector3.one;
			t1.localPosition = Vector3.zero;
			t2.SetParent(podium.GetChild(2));
			t2.localScale = Vector3.one;
			t2.localPosition = Vector3.zero;

		}


        // Medals are attached after the swap, so medals[i] always goes to whichever stand now sits
        // in slot i.
        for (int i = 0; i < 3; ++i)
        {
            Transform tmp = podium.GetChild(i);
            medals[i].SetParent(tmp.GetChild(0).GetChild(0));
            medals[i].localPosition = Vector3.zero;
        }
        // Hides the race progress bar.
        progress.transform.parent.gameObject.SetActive(false);


        // Slides plate 0 in, then loops the finger hint from the plate to medals[2] every 3 s
        // until a medal handler stops it.
        medalPlates[0].DOAnchorPosX(-130, 1).OnComplete(() => {

            finger.gameObject.SetActive(true);
			finger.position = medalPlates[0].position;
			finger.DOKill();
            finger.DOMove(medals[2].position, 3).SetLoops(-1, LoopType.Restart);
        });
    }


    public void showCamera()
    {
        // Slides the camera button to y 200 over 2 s.
        btnCamera.DOAnchorPosY(200, 2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
    }


    /// <summary>
    /// Shows a captured photo: the image shrinks to 0.75, then its two children scale to 1/0.75 ≈
    /// 1.33, so a child that started at scale 1 ends at its original apparent size.
    /// </summary>
    private void showSuccessCamera(Texture2D t)
    {
        

        Transform container = sucPhotoContainer.GetChild(0);
        container.gameObject.SetActive(true);
        RawImage img = sucPhotoContainer.GetChild(1).GetComponent<RawImage>();
        img.texture = t;
        float scale = 0.75f;
        img.rectTransform.DOScale(scale, 0.5f).OnComplete(() => {
            img.rectTransform.GetChild(0).DOScale(1f / scale, 1);
            img.rectTransform.GetChild(1).DOScale(1f / scale, 1);
        });
    }

    public void onClickClose()
    {
        // Records the level as complete and then loads the map page.
        GamePageManager.gamePageInstance.showLevelComplete();
        Loading.Create("MapPage", 0.5f);
    }


    public void DownLoadImage(RawImage tex)
    {
        Texture2D curImage = tex.texture as Texture2D;


        // Crops a band of 768:1024 proportions from the vertical middle of the texture. For a
        // 1536x2732 screen, p = 2, height = 2048 and space = (2732 - 2048) / 2 = 342, so rows 342
        // to 2389 are copied at full width. This expects the texture to be screen-sized and the
        // screen taller than the band.
        float p = Screen.width / 768f;

        int height = (int)(1024 * p);



        int space = (Screen.height- height) / 2;

        print(space);
        print(height);
        print(curImage.height);
        print(curImage.width);

        // RGB24 keeps colour only, so the PNG has no alpha channel.
        Texture2D temp = new Texture2D(curImage.width, height, TextureFormat.RGB24 , false);

        temp.SetPixels(0, 0, curImage.width, height, curImage.GetPixels(0, space, curImage.width, height));
       

        
        temp.Apply();

        byte[] bytes = temp.EncodeToPNG();

        // The callback captures the encoded bytes, not temp, so the Destroy call after
        // RequestPermission does not touch the data it saves.
        PluginManager.Instance.OnPermissionAction = (bool value, string code) =>
        {
            if (value)
            {
                Debug.Log(PluginManager.Instance.sharePlugin.SaveImage("WeddingMakeup", bytes, bytes.Length));
            }
            else
            {
                // A denied permission is reported only on Android.
                if (Application.platform == RuntimePlatform.Android)
                { //相册权限没有通过
                    OnSaveImageFailed();
                }
            }
        };
        PluginManager.Instance.RequestPermission();

        Destroy(temp);

    }

    /// <summary>
    /// Last step of the medal chain: it marks the medal as placed, stops the finger, slides plate 2
    /// out and raises the camera button.
    /// </summary>
    public void onHoverMedal1(CollisionTriggerTool tool)
    {
        // Enables the sprite under the hit collider, showing the medal on its stand.
        tool.currentCollider.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
        tool.drager.dragTarget.gameObject.SetActive(false);
        this.finger.gameObject.SetActive(false);
        this.finger.DOKill();
        medalPlates[2].DOAnchorPosX(130, 1);
        AudioManager.Instance.PlaySoundEffect("ingame/audience_cheer");
        showCamera();

    }
    /// <summary>
    /// Slides plate 1 out and plate 2 in, then points the finger from plate 2 to medals[0].
    /// </summary>
    public void onHoverMedal2(CollisionTriggerTool tool)
    {
        tool.currentCollider.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
        tool.drager.dragTarget.gameObject.SetActive(false);
        this.finger.gameObject.SetActive(false);
        this.finger.DOKill();

        AudioManager.Instance.PlaySoundEffect("ingame/audience_cheer");


        medalPlates[1].DOAnchorPosX(130, 1);
        medalPlates[2].DOAnchorPosX(-130, 1).OnComplete(() => {

            finger.gameObject.SetActive(true);
            finger.position = medalPlates[2].position;
            finger.DOKill();
            finger.DOMove(medals[0].position, 3).SetLoops(-1, LoopType.Restart);
        });

    }
    /// <summary>
    /// Slides plate 0 out and plate 1 in, then points the finger from plate 1 to medals[1].
    /// </summary>
    public void onHoverMedal3(CollisionTriggerTool tool)
    {
        tool.currentCollider.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().enabled = true;
        tool.drager.dragTarget.gameObject.SetActive(false);

        this.finger.gameObject.SetActive(false);
        AudioManager.Instance.PlaySoundEffect("ingame/audience_cheer");
        this.finger.DOKill();
        medalPlates[0].DOAnchorPosX(130, 1);
        medalPlates[1].DOAnchorPosX(-130, 1).OnComplete(() => {

            finger.gameObject.SetActive(true);
            finger.position = medalPlates[1].position;
            finger.DOKill();
            finger.DOMove(medals[1].position, 3).SetLoops(-1, LoopType.Restart);
        });

    }

    public void StartCount()
    {
        // Ratio of earned to maximum score: 0.97 or above gives rank 1, 0.6 up to 0.97 gives rank
        // 2, and anything lower gives rank 3. For example 90/100 = 0.9 gives rank 2. With
        // m_totalScore 0, a score of 0 yields NaN and rank 3, while a positive score yields
        // Infinity and rank 1.
        float f = ((float)m_score / ((float)m_totalScore));
        if (f >= 0.6f && f < 0.97f)
        {
            m_rankIndex = 2;
        }
		else if (f >= 0.97f)
		{
			m_rankIndex = 1;
		}
        else
        {
			m_rankIndex = 3;
		}

		BasePopUp.Show<PracticePopup>("PracticePopup", null).showCount();
    }

    public void StartGame()
    {
        resetGame();
        isStartGame = true;
    }

	public void StopGame()
    {
        player.stop();
        isStartGame = false;
    }

    /// <summary>
    /// Resets only the practice timers, the practice counter, the spawn gate and the race delay;
    /// _totalRaceTime, m_totalScore, _raceBtnCnt and fixTime keep their values.
    /// </summary>
    private void resetGame()
    {
        _totalPracticeTime = 0;
        _practiceTime = 0;
        _raceTime = 0;
        isCanAddPBtn = true;
        practiceCnt = 0;
        progressTxt.text = "0 / " + _maxPraCnt;
    }

    /// <summary>
    /// Each frame while started, the active mode's check function advances its timer and progress
    /// bar and says whether a spawn may happen. Practice then waits 0.2 s between spawns, and the
    /// race waits 2 s before its first spawn.
    /// </summary>
    private void Update()
    {
        if (!isStartGame)
            return;

		if (isPractice)
		{
			if (checkPracticeGame(Time.deltaTime))
			{
				if (_practiceTime < 0.2f)
				{
					_practiceTime += Time.deltaTime;
				}
				else
				{
					addPracticeButton();
					_practiceTime = 0;
				}
			}
		}
		else
		{
			if (checkRaceGame(Time.deltaTime))
			{
				if (_raceTime < 2)
				{
					_raceTime += Time.deltaTime;
				}
				else
				{
					if (_raceBtnCnt <= 1f)
					{
						addRaceButton(true);
						_raceBtnCnt++;
					}
					else
					{
						addRaceButton(false);
						_raceBtnCnt = 0;
					}

				}
			}
		}
    }

  
    private void printGrid()
    {
        foreach(var v in gridPos)
        {
            print(v);
        }
    }
    private Vector2 getPosForGrid(bool isNormal)
    {
        // A play button may use any of the nine cells. The search retries until it finds an
        // unflagged cell, so at least one flag must be clear or the loop never ends.
        int currentGridNum = 0;
        if (isNormal)
        {
            currentGridNum = UnityEngine.Random.Range(0, 9);
            while (isGridAdded[currentGridNum])
            {
                currentGridNum = UnityEngine.Random.Range(0, 9);
            }
			
        }
        else
        {
            // Press buttons only use the middle column, cells 1, 4 and 7; a draw of 2 maps to 2 *
            // 3 + 1 = 7.
            currentGridNum = UnityEngine.Random.Range(0, 3);
            while (isGridAdded[currentGridNum*3 + 1])
            {
                currentGridNum = UnityEngine.Random.Range(0, 3);
            }
            currentGridNum = currentGridNum * 3 + 1;
            print("is not normal button index :" + currentGridNum);

        }
        return gridPos[currentGridNum];
    }

    private void initRaceButtonGrid()
    {
        //	|1,2,3|
        //	|4,5,6|
        //	|7,8,9|

        for (int i = 0; i < 9; ++i)
        {
            int row = i/3;
            int colum = i % 3;

            // Cells split a 568x824 area into thirds of about 189.3 by 274.7. Cell 0 lands at
            // (-189.3, -274.7) and cell 4 at (0, 0), so the grid is centred on the origin and row
            // 0 has the lowest y.
            float sh = 824;
            float sw = 568;
            float spw = sw / 3;
            float sph = sh / 3;
            gridPos[i] = new Vector3(spw/2 + spw* colum - 384 +100, sph / 2 + sph * row - (1024/2) + 100);


        }
    }


    private void addRaceButton(bool isNormal)
    {
        if (isNormal)
        {
            // Each button is parented to the object tagged "Canvas" and made the first sibling, so
            // it draws beneath existing UI.
            Transform obj = Instantiate(Resources.Load<Transform>("PlayButton"));
            GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
            obj.SetParent(canvas.transform);
            obj.transform.localScale = Vector3.one ;
            RectTransform rt = obj as RectTransform;
            rt.anchoredPosition = getPosForGrid(true);
            float r = UnityEngine.Random.Range(0f, 360f);
            // A zero-duration DORotate gives the first child a random angle right away.
            rt.GetChild(0).DORotate(new Vector3(0, 0, r),0);


            m_totalScore += 5;
            rt.SetAsFirstSibling();
            setCanAddPBtn(false);

        }
        else
        {
            Transform obj = Instantiate(Resources.Load<Transform>("PressButton"));
            GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
            // Integer Random.Range excludes the upper bound, so currentType is 1 to 4.
            int r = UnityEngine.Random.Range(1, 5);
            obj.GetComponent<PressButtonController>().currentType = r;
            obj.SetParent(canvas.transform);
            obj.transform.localScale = Vector3.one ;
            obj.GetComponent<RectTransform>().anchoredPosition = getPosForGrid(false);


            m_totalScore += 25;
            obj.SetAsFirstSibling();
            setCanAddPBtn(false);
        }
    }

    private void addPracticeButton()
    {
        Transform obj = Instantiate(Resources.Load<Transform>("PracticeButton"));
        GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
        obj.SetParent(canvas.transform);
        obj.transform.localScale = Vector3.one * 1.2f;
        // Integer range 100 to 667, minus 384, puts x between -284 and 283, with y fixed at 100.
        float x = UnityEngine.Random.Range(100, 668) - 384;
        RectTransform rt = obj as RectTransform;
        rt.anchoredPosition = new Vector3(x,100);
        rt.SetAsFirstSibling();
        setCanAddPBtn(false);
    }

    /// <summary>
    /// Called with false after every spawn; the tap-target check runs on every call in either mode,
    /// before the gate is updated and fixTime is zeroed.
    /// </summary>
    public void setCanAddPBtn(bool enable)
    {
        // check practice times
        if (practiceCnt >= _maxPraCnt)
        {
            StopGame();
            BasePopUp.Show<PracticePopup>("PracticePopup", null).showSuc();
        }
        isCanAddPBtn = enable;
        fixTime = 0;
    }

    public void AddCnt()
    {
        // Increments the tap count and shows it against the target, e.g. "4 / 15".
        ++practiceCnt;
        progressTxt.text = practiceCnt + " / " + _maxPraCnt;

    }


	private bool checkPracticeGame(float deltaTime)
	{
		// Once past 120 s, practice stops and ends in success with 9 or more taps and in failure
		// otherwise.
		_totalPracticeTime += deltaTime;
		if (_totalPracticeTime > _maxPracticeTime)
		{
			StopGame();
            if (practiceCnt >= 9)
            {
                BasePopUp.Show<PracticePopup>("PracticePopup", null).showSuc();
            }
            else
            {
                BasePopUp.Show<PracticePopup>("PracticePopup", null).showFailed();
            }
			return false;
		}
		progress.transform.parent.gameObject.SetActive(true);
		// Progress fill is elapsed time over the limit, e.g. 30 s of 120 gives 0.25, tweened over
		// 0.1 s.
		float percent = _totalPracticeTime * 1.0f / _maxPracticeTime;
		progress.DOKill();
		progress.DOFillAmount(percent, 0.1f);
		if (!isCanAddPBtn)
			return false;

		return true;
	}

    private bool checkRaceGame(float deltaTime)
	{
		_totalRaceTime += deltaTime;
		// After 120 s the race stops, isRaceFinish is set and the "end" animation starts from its
		// beginning.
		if (_totalRaceTime > _maxRaceTime)
		{
            StopGame();
            isRaceFinish = true;
            player.player.animator.Play("end", 0, 0);
			return false;
		}
		progress.transform.parent.gameObject.SetActive(true);
		float percent = _totalRaceTime * 1.0f / _maxRaceTime;
		progress.DOKill();
		progress.DOFillAmount(percent, 0.1f);
		// While the gate is closed, a spawn is allowed once more than 10 s have passed; that spawn
		// calls setCanAddPBtn, which zeroes fixTime again.
		if (!isCanAddPBtn)
        {
            fixTime += deltaTime;
            return fixTime > 10;
        }

		return true;
    }

    /// <summary>
    /// Computes the rank and plays the cheer sound.
    /// </summary>
    public void showRank()
    {
        StartCount();
        AudioManager.Instance.PlaySoundEffect("ingame/audience_cheer");
    }


    public override void showLevelComplete()
    {
        // Only raises the unlocked map level to 8 and never lowers a higher one; the completion
        // count is saved in every case.
        if (UnlockManager.instance.GetUnlockMapLevel() < 8)
        {
            BasePageManager.sharedData["UnlockedMap"] = 8;
            UnlockManager.instance.SetMapLevel(8);
        }

        UnlockManager.instance.SaveLvCompleteCount();
        print("level complete");

    }
    public override void returnMap()
    {
        onExitDress();
    }


    /// <summary>
    /// Plays the animation and replaces every m_callback listener, so only the callback given here,
    /// if any, fires afterwards.
    /// </summary>
    public void playAnimationByIndex(int idx, UnityEngine.Events.UnityAction callback = null)
    {
        player.playAnimationByIndex(idx);
        player.m_callback.RemoveAllListeners();
        if(callback != null)
            player.m_callback.AddListener(callback);

    }
}
