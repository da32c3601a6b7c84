/*
 * Tests the popup and page frame: BasePopUp opening, animation, event hooks and closing behind a
 * BlockLayer, and preloading from Resources or StreamingAssets into page-wide and per-object
 * dictionaries. It also covers the confirm, tip, present-box, storyboard, rate-us and talk popups.
 * The nested subclasses expose protected loaders and count the overridable callbacks. Stage,
 * Prefab, Ui and A build the scene objects and asset descriptors. Each test advances simulated
 * time with UnityHost.Run, Frames or Step, and asserts at chosen moments, so those times bracket
 * the animation and delay lengths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WFrame;
using Xunit;

public class PopupTests : GameTest
{
	/// <summary>
	/// The loaded and cached dictionaries are keyed by this string exactly as written.
	/// </summary>
	const string Bg = "Assets/_Preload/present_popup/bg.png";   // as an inspector names it: read from Assets/Preload
	/// <summary>
	/// Both files load as 4-by-4 pictures here. That is why the sizeDelta checks expect (4, 4) and
	/// the sprite rect width is 4.
	/// </summary>
	const string SBg = "Assets/Preload/storyboard/bg.png", STxt = "Assets/Preload/storyboard/txt.png";

	// the frame's overridable steps and protected loaders, reached as a subclass does
	class Probe : BasePopUp
	{
		/// <summary>
		/// A content unlock adds 1 and a level unlock adds 10, so one of each gives 11 and shows
		/// which ones fired.
		/// </summary>
		public int unlocks;
		protected override void OnUnlockContents() { unlocks++; }
		protected override void OnUnlockLevels() { unlocks += 10; }
		/// <summary>
		/// Each overload passes through to the protected LoadSpriteAndReplace for one renderer
		/// kind; T passes through to LoadTexture with its callback.
		/// </summary>
		public IEnumerator L(string u, SpriteRenderer r) { return LoadSpriteAndReplace(u, r); }
		public IEnumerator L(string u, Image r) { return LoadSpriteAndReplace(u, r); }
		public IEnumerator L(string u, RawImage r) { return LoadSpriteAndReplace(u, r); }
		public IEnumerator T(string u, Action<Texture2D> cb) { return LoadTexture(u, cb); }
	}
	/// <summary>
	/// BaseView's sprite loader, reached from outside. In the loader test its texture comes back
	/// with Repeat wrap.
	/// </summary>
	class View : BaseView { public IEnumerator L(string u, SpriteRenderer r) { return LoadSpriteAndReplace(u, r); } }
	class Page : GamePageManager
	{
		/// <summary>
		/// Counts Init calls. The page test expects 0 at 0.1 s and 1 by 0.4 s.
		/// </summary>
		public int inits;
		protected override void Init() { inits++; }
		protected override void OnLoadingRemoved() { }
	}

	/// <summary>
	/// Returns the canvas that BasePopUp.Show parents popups under; the first test checks this with
	/// Assert.Same.
	/// </summary>
	static Transform Stage()
	{
		RegisterPrefabs();
		return MakeCanvas();
	}

	/// <summary>
	/// drop picks TopToCenter, which starts the container at y 1200 and ends at 0. Otherwise it
	/// picks Scale, which grows the container from scale 0.
	/// </summary>
	static T Prefab<T>(string name, bool drop = false) where T : BasePopUp
	{
		var p = MakePopup<T>(name);
		p.animType = drop ? BasePopUp.AnimType.TopToCenter : BasePopUp.AnimType.Scale;
		return p;
	}

	static T Ui<T>(string name, Transform parent) where T : Component { return Make(name, parent, true).AddComponent<T>(); }

	/// <summary>
	/// res picks Resources, otherwise StreamingAssets, and cache is copied as given. For example,
	/// A("Icons/star", Sprite, true, true) is a cached Resources sprite.
	/// </summary>
	static BasePageManager.Asset A(string path, BasePageManager.AssetType type, bool res = false, bool cache = false)
	{
		return new BasePageManager.Asset { path = path, type = type, cache = cache, folder = res ? BasePageManager.AssetPath.Resources : BasePageManager.AssetPath.StreamingAssets };
	}

	/// <summary>
	/// Counts the live BlockLayer objects. A popup holds one while it is closing, and it is gone
	/// once the close animation ends.
	/// </summary>
	static int Blockers() { return UnityEngine.Object.FindObjectsOfType<BlockLayer>().Length; }

	[Fact]
	public void PopupOpensUnderTheCanvasPreloadsAnimatesInAndClosesBehindABlocker()
	{
		var canvas = Stage();
		var prefab = Prefab<Probe>("Probe");
		prefab.animDisables = new Graphic[] { Ui<Image>("close", prefab.container) };
		var kit = Ui<RawImage>("bg", prefab.container).gameObject.AddComponent<PreloadKit>();
		kit.assetInfo = A(Bg, BasePageManager.AssetType.Texture2D);
		// The null slot has to be skipped: the popup still reaches show and still loads bg.
		prefab.preLoadObjects = new[] { kit, null };

		var popup = BasePopUp.Show<Probe>("Probe");
		var events = new List<string>();
		popup.onStartEvent.AddListener(() => events.Add("start"));
		popup.onShowEvent.AddListener(() => events.Add("show"));
		popup.onCloseEvent.AddListener(() => events.Add("close"));
		var close = popup.container.Find("close").GetComponent<Image>();
		var bg = popup.container.Find("bg").GetComponent<RawImage>();
		Assert.Same(canvas, popup.transform.parent);

		// At 0.45 s the mask is at half alpha, the container is still at scale 0, the close image
		// ignores raycasts and bg has no texture. By 2.45 s the container has scale 1, raycasts
		// are back and bg holds the texture stored under Bg.
		UnityHost.Run(0.45f);
		Assert.Equal((0.5f, 0f, false), (popup.mask.color.a, popup.container.localScale.x, close.raycastTarget));
		Assert.Null(bg.texture);
		UnityHost.Run(2f);
		Assert.Equal((1f, true), (popup.container.localScale.x, close.raycastTarget));
		Assert.Same(popup.loadedTexture2D[Bg], bg.texture);
		Assert.Equal(new[] { "start", "show" }, events);
		// While the popup is open, the Messenger events reach the overrides. After it is
		// destroyed, a later dispatch leaves unlocks at 11.
		Messenger.DispatchEvent("event_unlock_content");
		Messenger.DispatchEvent("event_unlock_level");
		Assert.Equal(11, popup.unlocks);

		// Close adds a BlockLayer at once. After 1.6 s scale and alpha are 0, the blocker is gone
		// and the close event came last, but the object still exists; 0.6 s more destroys it.
		popup.Close();
		Assert.Equal(1, Blockers());
		UnityHost.Run(1.6f);
		Assert.Equal((0f, 0f), (popup.container.localScale.x, popup.mask.color.a));
		Assert.Equal(0, Blockers());
		Assert.Equal("close", events.Last());
		Assert.True(popup);
		UnityHost.Run(0.6f);
		Assert.False(popup);
		Messenger.DispatchEvent("event_unlock_content");
		Assert.Equal(11, popup.unlocks);
	}

	[Fact]
	public void DropPopupFallsFromAboveAndScalePopupGrowsOutOfItsScaleCenter()
	{
		var canvas = Stage();
		Prefab<Probe>("Drop", true);
		Prefab<Probe>("Grow");
		var button = Make("storeButton", canvas, true).transform;
		button.position = new Vector3(300, 400, 0);
		var drop = BasePopUp.Show<Probe>("Drop");
		// The button at (300, 400) is the scale centre. While Grow scales up, its container sits
		// between that point and the origin, and on close it returns to the button.
		var grow = BasePopUp.Show<Probe>("Grow", button);

		Frames(1);
		Assert.Equal(1200f, drop.container.anchoredPosition.y);
		// Steps until the scale leaves 0, capped at 200 steps, so the position is read mid-growth.
		for (int i = 0; i < 200 && grow.container.localScale.x == 0; i++) UnityHost.Step();
		Assert.InRange(grow.container.position.x, 200f, 300f);
		UnityHost.Run(1f);
		Assert.Equal(0f, drop.container.anchoredPosition.y, 3);
		Assert.Equal(Vector3.zero, grow.container.position);

		drop.Close();
		grow.Close();
		UnityHost.Run(1.2f);
		Assert.Equal(1200f, drop.container.anchoredPosition.y, 3);
		Assert.Equal(new Vector3(300, 400, 0), grow.container.position);
	}

	[Fact]
	public void PagePreloadsResourcesAndStreamingAssetsIntoItsDictionariesAndKitsThenRemovesTheLoading()
	{
		var star = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
		UnityHost.RegisterResource("Icons/star", star);
		var sheet = new Texture2D(16, 8);
		var a = Sprite.Create(sheet, new Rect(0, 0, 8, 8), Vector2.zero);
		a.name = "a";
		UnityHost.RegisterResource("Sheets/stars/a", a);
		Page page = null;
		UnityHost.RegisterScene("GamePage", () =>
		{
			var root = Inactive("Page");
			page = root.AddComponent<Page>();
			var bgCached = A(Bg, BasePageManager.AssetType.Texture2D, cache: true);
			bgCached.warpMode = BasePageManager.Wrap.Repeat;
			// This holds a cached Resources sprite sheet, a cached copy of Bg with Repeat wrap,
			// and a missing file that only logs Not Found.
			page.preLoadTextures = new[] { A("Sheets/stars", BasePageManager.AssetType.Sprites, true, true), bgCached, A("Assets/_Preload/none.png", BasePageManager.AssetType.Texture2D) };
			// Three kits: a SpriteRenderer for the storyboard background, a RawImage for Bg, and
			// an Image for the Resources star sprite.
			var kits = new[] { Make("story", root.transform).AddComponent<SpriteRenderer>().gameObject, Ui<RawImage>("popup", root.transform).gameObject, Ui<Image>("star", root.transform).gameObject }
				.Select(go => go.AddComponent<PreloadKit>()).ToArray();
			kits[0].assetInfo = A(SBg, BasePageManager.AssetType.Sprite);
			kits[1].assetInfo = A(Bg, BasePageManager.AssetType.Texture2D);
			kits[2].assetInfo = A("Icons/star", BasePageManager.AssetType.Sprite, true, true);
			page.preLoadObjects = kits;
			// The page is built inactive and activated last, so its Awake and OnEnable run only
			// after the asset lists are assigned.
			root.SetActive(true);
		});

		// Loading.Create opens GamePage. Init waits for preloading: it has not run at 0.1 s, it
		// has run once by 0.4 s with preLoaded set, and the loading screen is gone.
		Loading.Create("GamePage");
		UnityHost.Run(0.1f);
		Assert.Equal(0, page.inits);
		UnityHost.Run(0.3f);
		Assert.Equal((1, true), (page.inits, page.preLoaded));
		Assert.Null(Loading.current);
		// The sheet's sprites are cached under folder plus sprite name, and its texture under the
		// folder path.
		Assert.Same(a, BasePageManager.cachedSprite["Sheets/stars/a"]);
		Assert.Same(sheet, BasePageManager.cachedTexture2D["Sheets/stars"]);
		// The cached Bg has Repeat wrap, while the RawImage gets the separate loaded copy with
		// Clamp wrap.
		Assert.Equal(TextureWrapMode.Repeat, BasePageManager.cachedTexture2D[Bg].wrapMode);
		var raw = page.GetComponentInChildren<RawImage>();
		Assert.Same(BasePageManager.loadedTexture2D[Bg], raw.texture);
		Assert.Equal(TextureWrapMode.Clamp, raw.texture.wrapMode);
		Assert.Same(BasePageManager.loadedSprite[SBg], page.GetComponentInChildren<SpriteRenderer>().sprite);
		Assert.Same(star, page.GetComponentInChildren<Image>().sprite);
		Assert.Contains(UnityHost.log, l => l.Contains("Not Found") && l.EndsWith("Assets/Preload/none.png"));
		page.missionHeart = Enumerable.Range(0, 10).Select(i => UI("heart" + i, page.transform)).ToArray();
		page.missionParticle = Particles("mission", page.transform);
		page.STEP_8 = true;
		Assert.Equal(1, page.getLevelCount());
	}

	[Fact]
	public void PopupWaitsForItsViewToPreloadBeforeItShows()
	{
		var canvas = Stage();
		var icon = new Texture2D(8, 8);
		UnityHost.RegisterResource("Icons/star", icon);
		var view = Make("DressView").AddComponent<View>();
		view.preLoadTextures = new[] { A(STxt, BasePageManager.AssetType.Sprite), A("Icons/star", BasePageManager.AssetType.Texture2D, true) };
		int ready = 0, shown = 0;
		view.OnPreloaded += () => ready++;
		// The popup's fields are set while its root is inactive, so its Awake and OnEnable see
		// them.
		var root = Inactive("Popup", canvas, true);
		var popup = root.AddComponent<Probe>();
		popup.mask = Ui<Image>("mask", root.transform);
		popup.container = UI("container", root.transform);
		popup.checkViewLoaded = view;
		popup.onShowEvent.AddListener(() => shown++);
		root.SetActive(true);

		// For 3 s the popup does not show, because its view has not preloaded yet.
		UnityHost.Run(3f);
		Assert.Equal(0, shown);
		// After StartPreLoad, OnPreloaded fires once within 0.2 s. The Resources texture is stored
		// under its own path, and the show follows within 1.2 s.
		view.StartPreLoad();
		UnityHost.Run(0.2f);
		Assert.Equal((1, true), (ready, view.isPreloaded));
		Assert.Equal(4f, view.loadedSprite[STxt].rect.width);
		Assert.Same(icon, view.loadedTexture2D["Icons/star"]);
		UnityHost.Run(1.2f);
		Assert.Equal(1, shown);
	}

	[Fact]
	public void LoadSpriteAndReplaceSwapsTheRenderersPictureAndLoadTextureHandsItBack()
	{
		var canvas = Stage();
		Prefab<Probe>("Loader");
		var popup = BasePopUp.Show<Probe>("Loader");
		var view = Make("View").AddComponent<View>();
		var sr = Make("sr").AddComponent<SpriteRenderer>();
		var old = sr.sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
		var img = Ui<Image>("img", canvas);
		var raw = Ui<RawImage>("raw", canvas);
		var oldRaw = raw.texture = new Texture2D(2, 2);
		var viewSr = Make("viewSr").AddComponent<SpriteRenderer>();
		var got = new List<Texture2D>();

		// These loads run together on two owners and are checked after two frames.
		popup.StartCoroutine(popup.L(SBg, sr));
		popup.StartCoroutine(popup.L(SBg, img));
		popup.StartCoroutine(popup.L(STxt, raw));
		popup.StartCoroutine(popup.T(STxt, got.Add));
		popup.StartCoroutine(popup.T("Assets/Preload/none.png", got.Add));
		view.StartCoroutine(view.L(SBg, viewSr));
		Frames(2);

		// The replaced sprite and its texture are destroyed, and so is the old RawImage texture.
		// The Image is sized to the 4-by-4 picture. The missing file calls back with null.
		Assert.False(old || old.texture);
		Assert.Equal(SBg, sr.sprite.texture.name);
		Assert.Equal(SBg, img.sprite.texture.name);
		Assert.Equal(new Vector2(4, 4), img.rectTransform.sizeDelta);
		Assert.False(oldRaw);
		Assert.Equal(STxt, raw.texture.name);
		Assert.Equal(TextureWrapMode.Repeat, viewSr.sprite.texture.wrapMode);
		Assert.Equal(new[] { STxt, null }, got.Select(t => t ? t.name : null));
	}

	[Fact]
	public void MapButtonAsksFirstNoStaysYesGoesToTheMapOnceAndHomeRoleAndStoreGoWhereTheySay()
	{
		CommUIButtonController ui = null;
		foreach (var page in new[] { "DressPage", "MapPage", "HomePage", "RolePage" })
			UnityHost.RegisterScene(page, () => ui = Ui<CommUIButtonController>("Buttons", Stage()));
		Prefab<IapPopUp>("IapPopUp");
		var prefab = Make("ConfirmPopUp", null, true);
		UnityHost.RegisterResource("ConfirmPopUp", prefab);
		var c = prefab.AddComponent<ConfirmPopUpController>();
		c.mask = Ui<Image>("mask", prefab.transform);
		c.container = UI("container", prefab.transform);
		Ui<Button>("yes", c.container);
		Ui<Button>("no", c.container);
		SceneManager.LoadScene("DressPage");

		ui.OnClickMapButton();
		var confirm = ConfirmPopUpController.instance;
		Assert.Same(GameObject.Find("/Canvas").transform, confirm.transform.parent);
		UnityHost.Run(1.3f);
		Assert.Equal((0.5f, 1f), (confirm.mask.color.a, confirm.container.localScale.x));
		// NO disables every button at once. By 1.5 s the dialog is destroyed and the scene is
		// still DressPage.
		confirm.OnClickNO();
		Assert.All(confirm.GetComponentsInChildren<Button>(), b => Assert.False(b.enabled));
		UnityHost.Run(1.5f);
		Assert.False(confirm);
		Assert.Equal("DressPage", SceneManager.GetActiveScene().name);

		ui.OnClickMapButton();
		confirm = ConfirmPopUpController.instance;
		UnityHost.Run(1.3f);
		// Pressing YES twice still creates only one Loading and opens MapPage.
		confirm.OnClickYES();
		confirm.OnClickYES();
		UnityHost.Run(1.5f);
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Loading>());

		// Home leaves the scene unchanged at 0.9 s and has opened HomePage by 1.1 s. Role opens
		// RolePage within 1.1 s.
		ui.OnClickHomeButton();
		UnityHost.Run(0.9f);
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
		UnityHost.Run(0.2f);
		Assert.Equal("HomePage", SceneManager.GetActiveScene().name);
		ui.OnClickRoleButton();
		UnityHost.Run(1.1f);
		Assert.Equal("RolePage", SceneManager.GetActiveScene().name);
		ui.OnClickStore();
		// The store popup is parented under the object tagged Canvas.
		Assert.Same(GameObject.FindGameObjectWithTag("Canvas").transform, IapPopUp.Instance.transform.parent);
	}

	[Fact]
	public void TipPopupShowsItsTextAndCloseRunsTheCallbackOnce()
	{
		Stage();
		var prefab = Make("GameTipAlertPop", null, true);
		UnityHost.RegisterResource("GameTipAlertPop", prefab);
		var t = prefab.AddComponent<GameTipPopUpController>();
		t.mask = Ui<Image>("mask", prefab.transform);
		t.container = UI("container", prefab.transform);
		t.word = Ui<Text>("word", t.container);

		var tip = GameTipPopUpController.CreateAlert();
		int calls = 0;
		tip.Show("Brush her hair!", () => calls++);
		UnityHost.Run(0.6f);
		Assert.Equal("Brush her hair!", tip.word.text);
		Assert.Equal(Vector3.one, tip.container.localScale);
		// Closing twice runs the callback once, and the tip is destroyed within 0.5 s.
		tip.OnClickClose();
		tip.OnClickClose();
		UnityHost.Run(0.5f);
		Assert.Equal(1, calls);
		Assert.False(tip);
	}

	[Fact]
	public void PresentBoxOpensToARandomRewardSavesItsUnlockTimeAndGoesToTheMap()
	{
		Stage();
		UnityHost.RegisterScene("MapPage", () => Make("Map"));
		var p = Prefab<PresentPopupController>("PresentPopup");
		// The Animator starts disabled. The test expects showing to enable it, and the
		// OnAnimComplete message to make the boxes clickable.
		p.gameObject.AddComponent<Animator>().enabled = false;
		p.title1 = Ui<Image>("title1", p.container);
		p.title2 = Ui<Image>("title2", p.container);
		p.title2.gameObject.SetActive(false);
		var boxes = Enumerable.Range(1, 3).Select(i => Ui<Image>("box" + i, p.container)).ToArray();
		foreach (var box in boxes) box.gameObject.AddComponent<Button>().interactable = false;
		p.box1 = boxes[0]; p.box2 = boxes[1]; p.box3 = boxes[2];
		p.reward = Ui<Image>("reward", p.container);
		p.paticle = Make("particle", p.container, true).AddComponent<ParticleSystem>();
		// Both rewards have fromIndex and toIndex of 1, so whichever is picked, its sprite is
		// named id plus "1.png".
		p.newdatas = new[] { "skirt", "shoes" }.Select(id => new PresentPopupController.newData { path = "Assets/Preload/present_popup/reward/" + id, fromIndex = 1, toIndex = 1, id = id }).ToArray();

		var present = BasePopUp.Show<PresentPopupController>("PresentPopup");
		int completed = 0;
		present.OnComplete = () => completed++;
		UnityHost.Run(2.5f);
		Assert.True(present.GetComponent<Animator>().enabled);
		present.SendMessage("OnAnimComplete");
		Assert.True(present.box2.GetComponent<Button>().interactable);

		// Clicking box2 makes it not clickable and swaps title1 for title2. Two frames later box2
		// shows 2_2.png.
		present.OnClickBox(present.box2);
		Assert.Equal((false, false, true), (present.box2.GetComponent<Button>().interactable, present.title1.gameObject.activeSelf, present.title2.gameObject.activeSelf));
		Frames(2);
		Assert.Equal("Assets/Preload/present_popup/2_2.png", present.box2.sprite.name);
		string id = present.reward.sprite.name.Contains("skirt") ? "skirt" : "shoes";
		Assert.Equal("Assets/Preload/present_popup/reward/" + id + "1.png", present.reward.sprite.name);
		// The chosen id's key with suffix 0 holds DateTime ticks from the click, and the other
		// id's key is never written.
		Assert.True((DateTime.Now - new DateTime(long.Parse(PlayerPrefs.GetString(id + "0")))).TotalMinutes < 1);
		Assert.False(PlayerPrefs.HasKey((id == "skirt" ? "shoes" : "skirt") + "0"));

		// At 2.4 s the reward has reached y -80, the particles are playing and OnComplete has not
		// run. By 3.1 s more it has run once and MapPage is loaded.
		UnityHost.Run(2.4f);
		Assert.Equal((-80f, true, 0), (present.reward.rectTransform.anchoredPosition.y, present.paticle.isPlaying, completed));
		UnityHost.Run(3.1f);
		Assert.Equal(1, completed);
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void StoryBoardShowsItsPicturesPlaysTheVoiceAndClosesItselfWhenTheVoiceEnds()
	{
		Stage();
		Clip("Story/1", 20);
		var p = Prefab<StoryBoardPopup>("StoryBoardPopup");
		p.bg = Ui<RawImage>("bg", p.container);
		p.txtInfo = Ui<RawImage>("txt", p.container);

		// By 2.5 s both pictures are loaded from the popup's dictionary, and the text image is
		// sized 4 by 4.
		var story = StoryBoardPopup.ShowStoyBoard(SBg, STxt, "Story/1", 3f);
		UnityHost.Run(2.5f);
		Assert.Same(story.loadedTexture2D[SBg], story.bg.texture);
		Assert.Same(story.loadedTexture2D[STxt], story.txtInfo.texture);
		Assert.Equal(new Vector2(4, 4), story.txtInfo.rectTransform.sizeDelta);
		UnityHost.Run(2f);
		// The voice is playing at 4.5 s with no blocker. By 5.2 s it has stopped and a BlockLayer
		// appears, and 2 s later the storyboard is destroyed.
		Assert.Equal((true, 0), (Playing("Story/1"), Blockers()));
		UnityHost.Run(0.7f);
		Assert.Equal((false, 1), (Playing("Story/1"), Blockers()));
		UnityHost.Run(2f);
		Assert.False(story);
	}

	[Fact]
	public void RateUsSavesTheRatingAsksTheStoreAndWhyShowsTheOtherPage()
	{
		var java = JavaSdk();
		Stage();
		var p = Prefab<RateUsPopUp>("RateUsPopUp");
		p.whyType = Make("why", p.container, true);
		p.notNowType = Make("notNow", p.container, true);
		p.notNowType.SetActive(false);
		var kit = Ui<RawImage>("bg", p.container).gameObject.AddComponent<PreloadKit>();
		kit.assetInfo = A(Bg, BasePageManager.AssetType.Texture2D);
		p.preLoadObjects = new[] { kit };
		// A count of 3 is set so that the reset to 0 by the Why button can be seen.
		PlayerPrefs.SetInt("lv_complete_count", 3);

		var rate = BasePopUp.Show<RateUsPopUp>("RateUsPopUp", null);
		UnityHost.Run(2.5f);
		// Why opens a second RateUsPopUp and closes the first within 2.5 s. The second shows the
		// notNow page and loads its own bg.
		rate.onClickWhyBtn();
		Assert.Equal(0, PlayerPrefs.GetInt("lv_complete_count"));
		var other = UnityEngine.Object.FindObjectsOfType<RateUsPopUp>().Single(r => r != rate);
		UnityHost.Run(2.5f);
		Assert.False(rate);
		Assert.Equal((false, true), (other.whyType.activeSelf, other.notNowType.activeSelf));
		Assert.True(other.container.Find("bg").GetComponent<RawImage>().texture); // its own, not the closed one's

		// Rating stores rate_us as 1 and makes the rateUs native call.
		other.OnClickRateUs();
		Assert.Equal(1, PlayerPrefs.GetInt("rate_us"));
		Assert.Contains(Internal + ".rateUs()", java);
	}

	static TalkUIController Talk()
	{
		// Fields are assigned while the root is inactive, so the component wakes only after they
		// are set.
		var root = Inactive("Talk", null, true);
		var talk = root.AddComponent<TalkUIController>();
		talk.leftBg = UI("leftBg", root.transform);
		talk.rightBg = UI("rightBg", root.transform);
		Ui<Text>("text", talk.leftBg);
		Ui<Text>("text", talk.rightBg);
		talk.rightTxt = UI("girl", root.transform);
		talk.leftTxt = UI("coach", root.transform);
		talk.btnNext = UI("next", root.transform);
		root.SetActive(true);
		return talk;
	}

	[Fact]
	public void TalkBubblesShowOnTheirSideWithVoiceAndNextButtonAndNextHidesThemThenMovesOn()
	{
		Clip("Talk/1", 2);
		Clip("Talk/2", 20);
		var talk = Talk();
		// ShowLeft gives the left bubble scale 1 with its text, moves the girl image to x -130,
		// shows the next button, keeps the right bubble hidden and plays the voice.
		talk.ShowLeft("Let's skate!", "Talk/1");
		UnityHost.Run(0.9f);
		Assert.Equal("Let's skate!", talk.leftBg.GetComponentInChildren<Text>().text);
		Assert.Equal(Vector3.one, talk.leftBg.localScale);
		Assert.Equal((-130f, true, false), (talk.rightTxt.anchoredPosition.x, talk.btnNext.gameObject.activeSelf, talk.rightBg.gameObject.activeSelf));
		Assert.True(Playing("Talk/1"));

		// ShowRight hides the left bubble, mirrors the right one to x scale -1 and moves the coach
		// image to x 160.
		talk.ShowRight("Wait for me!", "Talk/2");
		UnityHost.Run(0.9f);
		Assert.False(talk.leftBg.gameObject.activeSelf);
		Assert.Equal("Wait for me!", talk.rightBg.GetComponentInChildren<Text>().text);
		Assert.Equal((new Vector3(-1, 1, 1), 160f), (talk.rightBg.localScale, talk.leftTxt.anchoredPosition.x));
		Assert.True(Playing("Talk/2"));

		int next = 0;
		talk.onNext = () => next++;
		var tapArea = Make("tapArea", talk.transform, true);
		// The tapped object and the next button hide at once. By 0.6 s the bubble has shrunk to 0
		// and the coach image is hidden, with onNext not yet called. By 1.1 s onNext has run once,
		// the tap area is back and no voice is playing.
		talk.OnClickNext(tapArea);
		Assert.Equal((false, false), (tapArea.activeSelf, talk.btnNext.gameObject.activeSelf));
		UnityHost.Run(0.6f);
		Assert.Equal((false, 0f, 0), (talk.leftTxt.gameObject.activeSelf, talk.rightBg.localScale.x, next));
		UnityHost.Run(0.5f);
		Assert.Equal((1, true, false, false), (next, tapArea.activeSelf, Playing("Talk/2"), Playing("Talk/1"))); // each voice once
	}

	[Fact]
	public void TalkTimedCallbackFiresAfterItsTimeUnlessTheBubbleIsHidden()
	{
		var talk = Talk();
		int fired = 0;
		// With no voice and the false flag, the next button stays hidden. The callback has not run
		// at 1.9 s and has run by 2.3 s.
		talk.ShowLeft("Watch her spin.", null, false, 2f, () => fired++);
		Assert.False(talk.btnNext.gameObject.activeSelf);
		UnityHost.Run(1.9f);
		Assert.Equal(0, fired);
		UnityHost.Run(0.4f);
		Assert.Equal(1, fired);

		talk.ShowLeft("Now you.", null, false, 2f, () => fired++);
		// Hide before the 2 s are up cancels the pending callback, so the count stays at 1.
		talk.Hide();
		UnityHost.Run(3f);
		Assert.Equal(1, fired);
	}
}
