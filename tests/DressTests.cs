/*
 * Drives the dress-up page, the photo shoot page and the shared menu bar through scenes built by
 * hand and registered by name in the constructor. Each builder makes an inactive root, fills the
 * managers' fields, then activates it so Awake sees them. Tests open a page through Loading and
 * run frames, then read which art the skater's attachments show by texture or sprite name, what
 * GameDataManager and PlayerPrefs saved, and which scene is active. A face object kept across
 * loads must sit on the model's makeup slot on both pages and come off it on the way back to the
 * map.
 */
using System.IO;
using Bones2D;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Dress-up page, photo shoot page and the menu bar (issue 8).
public class DressTests : GameTest
{
	/// <summary>
	/// Path prefix of the dress-up art, as the shown texture and sprite names carry it.
	/// </summary>
	const string D = "Assets/Game/Scenes/Dressup/Sprites/";

	DressPageManager dress;
	ShootPageManager shoot;
	MenuController menu;
	GameObject face;

	/// <summary>
	/// xUnit builds a new instance per test, so each test gets fresh registrations and a fresh
	/// face; MapPage is empty because leaving for the map only needs the scene to change.
	/// </summary>
	public DressTests()
	{
		RegisterPrefabs();
		MakePopup<ReturnMapPopup>("ReturnMapPopup");
		var shot = MakePopup<ScreenShootPopup>("ScreenShootPopup");
		shot.bg = Make("bg", shot.container, true).AddComponent<RawImage>();
		UnityHost.RegisterScene("MapPage", () => { });
		UnityHost.RegisterScene("DressPage", BuildDressPage);
		UnityHost.RegisterScene("ShootPage", BuildShootPage);
		// the face made up on the makeup page, kept across scenes
		face = Make("makeupFace");
		Object.DontDestroyOnLoad(face);
		GameDataManager.Instance.Makeup = face;
	}

	/// <summary>
	/// A 4x4 sprite whose name is the only thing the tests compare.
	/// </summary>
	static Sprite Art(string name)
	{
		var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);
		s.name = name;
		return s;
	}

	/// <summary>
	/// The Light image starts fully transparent.
	/// </summary>
	MenuController MenuBar(Transform canvas)
	{
		menu = MakeMenu(canvas);
		menu.Container = UI("Container", menu.transform);
		menu.CameraBtn = UI("Camera", menu.Container);
		menu.Light = Make("Light", menu.transform, true).AddComponent<Image>();
		menu.Light.color = new Color(1, 1, 1, 0);
		return menu;
	}

	/// <summary>
	/// The sidebar starts at x 65 and the bench bar at y 300, the positions the tests expect the
	/// page to slide from or return to. Five bench tabs each hold a frame with an art image, and
	/// each tab gets an inactive done marker.
	/// </summary>
	void BuildDressPage()
	{
		var root = Inactive("DressPage");
		MakeCamera(root.transform);
		dress = root.AddComponent<DressPageManager>();
		var canvas = MakeCanvas(root.transform);
		dress.menuController = MenuBar(canvas);
		dress.popupParticle = Make("popupParticle", root.transform).AddComponent<Particle2DSystem>();
		var ui = dress.uIController = Make("UI", root.transform).AddComponent<DressUIController>();
		ui.sidebar = UI("sidebar", canvas);
		ui.sidebar.anchoredPosition = new Vector2(65, 0);
		ui.m_sidebarContent = UI("sidebarContent", ui.sidebar);
		ui.m_iconsContent = UI("icons", canvas);
		var benchBar = UI("benchBar", canvas);
		benchBar.anchoredPosition = new Vector2(0, 300);
		ui.m_benchContent = UI("bench", benchBar);
		for (int i = 1; i <= 5; i++)
			Make("art", Make("frame", UI("tab" + i, ui.m_benchContent), true).transform, true).AddComponent<Image>();
		ui.modelContainer = Make("model", root.transform).transform;
		var view = dress.gameViewController = Make("view", ui.modelContainer).AddComponent<DressViewController>();
		view.gameObject.AddComponent<SpriteLayerInputManager>();
		view.player = MakeSkater(view.transform);
		view.dones = new GameObject[5];
		for (int i = 0; i < 5; i++) view.dones[i] = UI("done" + i, ui.m_benchContent.GetChild(i), false).gameObject;
		root.SetActive(true);
	}

	/// <summary>
	/// Three backgrounds named 1 to 3 carry sprites bg1..bg3 and title1..title3; the three photo
	/// cards start at scale 0.4 with their download and close buttons at scale zero.
	/// </summary>
	void BuildShootPage()
	{
		var root = Inactive("ShootPage");
		shoot = root.AddComponent<ShootPageManager>();
		var canvas = MakeCanvas(root.transform);
		shoot.menuController = MenuBar(canvas);
		shoot.quanpingsmallParticle = Make("quanping", root.transform).AddComponent<Particle2DSystem>();
		shoot.m_chooseBg = Make("chooseBg", canvas, true);
		for (int i = 1; i <= 3; i++)
		{
			var bg = UI(i.ToString(), shoot.m_chooseBg.transform);
			bg.gameObject.AddComponent<Image>().sprite = Art("bg" + i);
			Make("title", bg, true).AddComponent<Image>().sprite = Art("title" + i);
		}
		shoot.gameViewContainer = Make("gameView", root.transform).transform;
		shoot.m_sptShootBg = Make("shootBg", shoot.gameViewContainer).AddComponent<SpriteRenderer>();
		shoot.m_sptShootFont = Make("shootFont", shoot.gameViewContainer).AddComponent<SpriteRenderer>();
		shoot.player = MakeSkater(shoot.gameViewContainer);
		shoot.player.gameObject.AddComponent<ShootPlayerController>().player = shoot.player;
		shoot.missionBg = UI("missionBg", canvas);
		for (int i = 0; i < 3; i++) UI("slot" + i, shoot.missionBg, false).anchoredPosition = new Vector2(-200 + 200 * i, -400);
		shoot.photoContainer = UI("photoContainer", canvas, false);
		shoot.photo = Make("photo", shoot.photoContainer, true).AddComponent<RawImage>();
		shoot.sucPhotoMask = Make("mask", canvas, true).AddComponent<Image>();
		shoot.sucPhotoMask.color = Color.clear;
		shoot.sucPhotoMask.gameObject.SetActive(false);
		shoot.sucPhotos = new RawImage[3];
		for (int i = 0; i < 3; i++)
		{
			var card = UI("card" + i, canvas, false);
			card.localScale = Vector3.one * 0.4f;
			card.anchoredPosition = new Vector2(-250 + 250 * i, 200);
			shoot.sucPhotos[i] = Make("photo", UI("frame", card), true).AddComponent<RawImage>();
			UI("shine", card);
			UI("download", card).localScale = Vector3.zero;
			UI("close", card).localScale = Vector3.zero;
		}
		shoot.retryContainer = UI("retry", canvas);
		shoot.retryContainer.localScale = Vector3.zero;
		shoot.retryShadow = UI("retryShadow", canvas, false).gameObject;
		root.SetActive(true);
	}

	/// <summary>
	/// 1.5 seconds of frames are enough for the load to finish and the page to start.
	/// </summary>
	static void Open(string scene)
	{
		Loading.Create(scene);
		UnityHost.Run(1.5f);
	}

	/// <summary>
	/// Reads the attachment renderer's sharedMaterial; null when there is no material or no
	/// texture.
	/// </summary>
	static string Shown(Armature a, string attachment)
	{
		var m = a.GetAttachmentByName(attachment).GetComponent<Renderer>().sharedMaterial;
		return m == null || m.mainTexture == null ? null : m.mainTexture.name;
	}

	// hair-1's children: 0 headwear, 1 earring
	static string Worn(Armature a, int child)
	{
		var s = a.GetAttachmentByName("hair-1").transform.GetChild(child).GetComponent<SpriteRenderer>().sprite;
		return s == null ? null : s.name;
	}

	/// <summary>
	/// Opens the sidebar, waits for it to slide, then clicks item_N in the first child of the
	/// sidebar content.
	/// </summary>
	void Pick(int sidebar, int item)
	{
		dress.uIController.showSidebarByIndex(sidebar);
		UnityHost.Run(0.8f);
		var icons = dress.uIController.m_sidebarContent.GetChild(0);
		icons.Find("item_" + item).GetComponent<ToolIconButton>().OnPointerClick(new PointerEventData(null));
		UnityHost.Run(0.2f);
	}

	/// <summary>
	/// 2.5 seconds cover the capture and its animations.
	/// </summary>
	void Shoot()
	{
		menu.onCameraClick();
		UnityHost.Run(2.5f);
	}

	static string[] SavedPhotos()
	{
		var dir = Path.Combine(Application.persistentDataPath, "WeddingMakeup");
		return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.png") : new string[0];
	}

	/// <summary>
	/// LoadImage resizes the texture to the PNG's own size.
	/// </summary>
	static Vector2 PngSize(string file)
	{
		var t = new Texture2D(2, 2);
		t.LoadImage(File.ReadAllBytes(file));
		return new Vector2(t.width, t.height);
	}

	// on the map with that level opened (1: none) and the made-up face carried along, off the page's model
	void OnTheMapWithTheFace(int level)
	{
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
		Assert.Equal(level, PlayerPrefs.GetInt("UnlockMapLevel", 1));
		Assert.True(face);
		Assert.Null(face.transform.parent);
	}

	// ---- dress-up page ----

	[Fact]
	public void DressStartSlidesTheBenchInOpensSidebar1AndDressesTheModelWithTheSavedHairAndKeptFace()
	{
		// Hair is saved as HairPage paths; the page keeps the file name and looks it up in its own
		// folders: 14 becomes hair/hair/14.png, 8 becomes hair/hair_f/8.png.
		GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair, "Assets/Game/Scenes/HairPage/Sprites/hair_hou/14.png");
		GameDataManager.Instance.setValueByKey(GameDataManager.SaveKey.hair_f, "Assets/Game/Scenes/HairPage/Sprites/hair_qian/8.png");
		Open("DressPage");

		var ui = dress.uIController;
		Assert.Equal("DressPage", SceneManager.GetActiveScene().name);
		Assert.False(Loading.current);
		// The bench has slid from 300 to 0 and the sidebar from 65 to -77, with the 11 items of
		// category 1 listed.
		Assert.Equal(0f, ((RectTransform)ui.m_benchContent.parent).anchoredPosition.y, 2);
		Assert.Equal(-77f, ui.sidebar.anchoredPosition.x, 2);
		Assert.Equal("1", ui.m_sidebarContent.GetChild(0).name);
		Assert.Equal(11, ui.m_sidebarContent.GetChild(0).childCount);
		// Only the first tab's art is on at the start.
		Assert.True(ui.m_benchContent.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().enabled);
		Assert.False(ui.m_benchContent.GetChild(1).GetChild(0).GetChild(0).GetComponent<Image>().enabled);

		var p = dress.gameViewController.player;
		Assert.Equal(D + "dress/top/top-0.png", Shown(p, "top"));
		Assert.Equal(D + "dress/skirt/skirt-0.png", Shown(p, "skirt"));
		Assert.Equal(D + "shoes/xie-qian/xie-qian-1.png", Shown(p, "xie-qian"));
		Assert.Equal(D + "socks/l-leg1/l-leg1-1.png", Shown(p, "l-leg1"));
		Assert.Equal(D + "dot.png", Worn(p, 0));
		Assert.Equal(D + "hair/hair/14.png", Shown(p, "hair-1"));
		Assert.Equal(D + "hair/hair_f/8.png", Shown(p, "hair-0"));
		var makeupSlot = p.GetAttachmentByName("makeup");
		Assert.Same(makeupSlot.transform, face.transform.parent);
		// The slot's own mesh is hidden under the face, which is scaled to 0.33.
		Assert.False(makeupSlot.GetComponent<MeshRenderer>().enabled);
		Assert.Equal(0.33f, face.transform.localScale.x, 3);
	}

	[Fact]
	public void EachCategoryDressesTheModelSavesTheChoiceMarksItDoneAndAllFiveShowDone()
	{
		Open("DressPage");
		var p = dress.gameViewController.player;

		// Item 3 of category 1 shows the -3 art, yet top and skirt are saved as 4, while shoes,
		// socks, earring and headwear are saved as picked, as the final array checks.
		Pick(1, 3);
		Assert.Equal(D + "dress/top/top-3.png", Shown(p, "top"));
		Assert.Equal(D + "dress/l-arm1/l-arm1-3.png", Shown(p, "l-arm1"));
		Assert.Equal(D + "dress/l-hand/l-hand.png", Shown(p, "l-hand")); // no dress art for the hands: the default one
		Assert.Equal(D + "dress/skirt/skirt-3.png", Shown(p, "skirt"));
		Pick(2, 5);
		Assert.Equal(D + "shoes/xie-hou/xie-hou-5.png", Shown(p, "xie-hou"));
		Pick(3, 7);
		Assert.Equal(D + "socks/r-foot/r-foot-7.png", Shown(p, "r-foot"));
		Pick(4, 1);
		Assert.Equal(D + "earring/1.png", Worn(p, 1));
		// Yes stays hidden until all five categories are done.
		Assert.False(menu.YesBtn.gameObject.activeSelf);
		Pick(5, 9);
		Assert.Equal(D + "headwear/headwear-9.png", Worn(p, 0));

		Assert.All(dress.gameViewController.dones, d => Assert.True(d.activeSelf));
		Assert.True(menu.YesBtn.gameObject.activeSelf);
		Assert.Equal("5", dress.uIController.m_sidebarContent.GetChild(0).name);
		Assert.Equal(Vector3.zero, dress.uIController.modelContainer.localPosition);
		Assert.Equal(Vector3.one, dress.uIController.modelContainer.localScale);
		var g = GameDataManager.Instance;
		Assert.Equal(new[] { "4", "4", "5", "7", "1", "9" }, System.Array.ConvertAll(new[] { GameDataManager.SaveKey.top, GameDataManager.SaveKey.skirt,
			GameDataManager.SaveKey.shoe, GameDataManager.SaveKey.glove, GameDataManager.SaveKey.earring, GameDataManager.SaveKey.headwear },
			k => g.getDatasByKey(k).path));
	}

	[Fact]
	public void DoneOpensMapLevel6AndCarriesTheFaceToTheMap()
	{
		Open("DressPage");
		menu.onYesClick();
		UnityHost.Run(1f);

		OnTheMapWithTheFace(6);
		Assert.Equal(6, BasePageManager.sharedData["UnlockedMap"]);
		Assert.Equal(1, PlayerPrefs.GetInt("lv_complete_count"));
	}

	[Fact]
	public void TappingTheModelsBodyTucksTheSidebarAway()
	{
		Open("DressPage");
		// A one-frame press and release at the screen centre, on the model's body, sends the
		// sidebar back to 65.
		var center = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		UnityHost.SetMouse(center, true);
		Frames(1);
		UnityHost.SetMouse(center, false);
		UnityHost.Run(0.5f);

		Assert.Equal(65f, dress.uIController.sidebar.anchoredPosition.x, 2);
	}

	// ---- photo shoot page ----

	[Fact]
	public void ShootStartDressesTheModelAsSavedSocksIncludedWithTheKeptFace()
	{
		var g = GameDataManager.Instance;
		g.setValueByKey(GameDataManager.SaveKey.top, "4");
		g.setValueByKey(GameDataManager.SaveKey.skirt, "4");
		g.setValueByKey(GameDataManager.SaveKey.shoe, "5");
		g.setValueByKey(GameDataManager.SaveKey.glove, "7"); // the socks, saved under glove at the dress-up
		g.setValueByKey(GameDataManager.SaveKey.earring, "2");
		g.setValueByKey(GameDataManager.SaveKey.headwear, "3");
		g.setValueByKey(GameDataManager.SaveKey.hair, "Assets/Game/Scenes/HairPage/Sprites/hair_hou/20.png");
		// No bangs saved: hair-0 shows dot.png.
		g.setValueByKey(GameDataManager.SaveKey.hair_f, null, false); // a style without bangs
		Open("ShootPage");

		var p = shoot.player;
		// Saved top 4 shows the -3 art, matching the offset saved at the dress-up.
		Assert.Equal(D + "dress/r-arn2/r-arn2-3.png", Shown(p, "r-arn2"));
		Assert.Equal(D + "dress/skirt/skirt-3.png", Shown(p, "skirt"));
		Assert.Equal(D + "shoes/xie-qian/xie-qian-5.png", Shown(p, "xie-qian"));
		Assert.Equal(D + "socks/l-leg2/l-leg2-7.png", Shown(p, "l-leg2"));
		Assert.Equal(D + "headwear/headwear-3.png", Worn(p, 0));
		Assert.Equal(D + "earring/2.png", Worn(p, 1));
		Assert.Equal(D + "hair/hair/20.png", Shown(p, "hair-1"));
		Assert.Equal(D + "dot.png", Shown(p, "hair-0"));
		Assert.Same(p.GetAttachmentByName("makeup").transform, face.transform.parent);
		Assert.True(shoot.m_chooseBg.activeSelf);
	}

	[Fact]
	public void ShootWithNothingSavedWearsTheDefaults()
	{
		// With nothing saved, earring and headwear show dot.png and both hair slots have no
		// texture.
		Open("ShootPage");

		var p = shoot.player;
		Assert.Equal(D + "dress/top/top-0.png", Shown(p, "top"));
		Assert.Equal(D + "dress/skirt/skirt-0.png", Shown(p, "skirt"));
		Assert.Equal(D + "shoes/xie-hou/xie-hou-1.png", Shown(p, "xie-hou"));
		Assert.Equal(D + "socks/r-leg1/r-leg1-1.png", Shown(p, "r-leg1"));
		Assert.Equal(D + "dot.png", Worn(p, 0));
		Assert.Equal(D + "dot.png", Worn(p, 1));
		Assert.Null(Shown(p, "hair-1"));
		Assert.Null(Shown(p, "hair-0"));
	}

	[Fact]
	public void ShootingFillsThreeSlotsThePickedPhotoEnlargesAndRetryStartsARoundAfresh()
	{
		Open("ShootPage");
		// The second background, named 2, selects bg2 and title2.
		var bg = (RectTransform)shoot.m_chooseBg.transform.GetChild(1);
		shoot.onChooseBg(bg);
		Assert.False(shoot.m_chooseBg.activeSelf);
		Assert.Equal("bg2", shoot.m_sptShootBg.sprite.name);
		Assert.Equal("title2", shoot.m_sptShootFont.sprite.name);
		var pose = shoot.player.animator.GetCurrentAnimatorStateInfo(0);
		Assert.Contains(new[] { "dakuabu", "dakuangu-zhan", "zhan-dakabu", "end", "1", "2", "3", "4" }, pose.IsName);
		UnityHost.Run(3f);
		// After choosing, the game view moves down on its own.
		Assert.True(shoot.gameViewContainer.localPosition.y < -0.5f);

		// Each shot fills the next mission slot with a full-screen-height photo.
		for (int i = 0; i < 3; i++)
		{
			Shoot();
			Assert.True(shoot.missionBg.GetChild(i).gameObject.activeSelf);
			Assert.Equal(Screen.height, shoot.sucPhotos[i].texture.height);
		}
		UnityHost.Run(1f);
		var cards = new Transform[3];
		for (int i = 0; i < 3; i++) cards[i] = shoot.sucPhotos[i].transform.parent.parent;
		Assert.All(cards, c => Assert.True(c.gameObject.activeSelf));
		Assert.False(shoot.photoContainer.gameObject.activeSelf);
		Assert.Equal(0.5f, shoot.sucPhotoMask.color.a, 2);
		// After the third shot the view stops moving, checked over one more second.
		var still = shoot.gameViewContainer.localPosition;
		UnityHost.Run(1f);
		Assert.Equal(still, shoot.gameViewContainer.localPosition);

		// The picked card grows to 0.7 at the centre, its download and close buttons to 1.2 and 1,
		// while the other cards and every slot are hidden.
		shoot.onClickSucPhoto(shoot.sucPhotos[1]);
		UnityHost.Run(1.5f);
		Assert.Equal(0.7f, cards[1].localScale.x, 2);
		Assert.Equal(Vector3.zero, cards[1].localPosition);
		Assert.Equal(1.2f, cards[1].GetChild(2).localScale.x, 2);
		Assert.Equal(1f, cards[1].GetChild(3).localScale.x, 2);
		Assert.False(cards[0].gameObject.activeSelf);
		Assert.False(cards[2].gameObject.activeSelf);
		Assert.All(new[] { 0, 1, 2 }, i => Assert.False(shoot.missionBg.GetChild(i).gameObject.activeSelf));

		shoot.onCloseSucPhoto((RectTransform)cards[1]);
		UnityHost.Run(1.5f);
		Assert.False(cards[1].gameObject.activeSelf);
		Assert.False(shoot.sucPhotoMask.gameObject.activeSelf);
		Assert.Equal(1f, shoot.retryContainer.localScale.x, 2);
		Assert.True(shoot.retryShadow.activeSelf);

		// Retry hides the retry panel, shows the background choice again and restarts the view's
		// motion; the next shot fills only slot 0.
		shoot.onRetry();
		UnityHost.Run(1f);
		Assert.Equal(0f, shoot.retryContainer.localScale.x, 2);
		Assert.False(shoot.retryShadow.activeSelf);
		Assert.True(shoot.m_chooseBg.activeSelf);
		Assert.False(menu.YesBtn.gameObject.activeSelf);
		Assert.NotEqual(still, shoot.gameViewContainer.localPosition);
		shoot.onChooseBg(bg);
		Shoot();
		Assert.True(shoot.missionBg.GetChild(0).gameObject.activeSelf);
		Assert.False(shoot.missionBg.GetChild(1).gameObject.activeSelf);
	}

	/// <summary>
	/// After three photos a fourth press keeps the same third texture, shows no photo, brings the
	/// menu back and leaves no BlockLayer behind.
	/// </summary>
	[Fact]
	public void AFourthPressAddsNoPhoto()
	{
		Open("ShootPage");
		shoot.onChooseBg((RectTransform)shoot.m_chooseBg.transform.GetChild(0));
		for (int i = 0; i < 3; i++) Shoot();
		var third = shoot.sucPhotos[2].texture;

		Shoot();
		Assert.Same(third, shoot.sucPhotos[2].texture);
		Assert.Same(third, shoot.photo.texture);
		Assert.False(shoot.photoContainer.gameObject.activeSelf);
		Assert.True(menu.Container.gameObject.activeSelf);
		Assert.Empty(Object.FindObjectsOfType<BlockLayer>());
	}

	[Fact]
	public void CloseAfterTheShootOpensMapLevel7AndCarriesTheFace()
	{
		Open("ShootPage");
		shoot.onRetryClose();
		UnityHost.Run(0.5f);

		OnTheMapWithTheFace(7);
		Assert.Equal(7, BasePageManager.sharedData["UnlockedMap"]);
	}

	[Fact]
	public void DownloadCropsThePhotoToThePageAndSavesItAsPng()
	{
		// On a 768x1366 screen the saved PNG is the full width and 1024 high, cropped to the page.
		UnityHost.SetScreen(768, 1366);
		Open("ShootPage");
		shoot.onChooseBg((RectTransform)shoot.m_chooseBg.transform.GetChild(0));
		Shoot();

		shoot.DownLoadImage(shoot.sucPhotos[0]);
		var saved = SavedPhotos();
		Assert.Single(saved);
		Assert.Equal(new Vector2(768, 1024), PngSize(saved[0]));
		Assert.Contains("popAlertDialog: Photo saved in album", UnityHost.log);
	}

	// ---- menu bar ----

	[Fact]
	public void NextStepsTheBenchAndItsLastPageShowsDone()
	{
		// A menu bar alone with three bench pages: each Next shows the next page, and the last
		// hides Next and shows Yes.
		var root = Inactive("Page");
		menu = MakeMenu(root.transform, 3);
		menu.NextBtn.gameObject.SetActive(true);
		root.SetActive(true);
		Frames(1);

		menu.onNextClick();
		Assert.True(menu.bench.transform.GetChild(1).gameObject.activeSelf);
		Assert.False(menu.bench.transform.GetChild(0).gameObject.activeSelf);
		Assert.True(menu.NextBtn.gameObject.activeSelf);
		menu.onNextClick();
		Assert.True(menu.bench.transform.GetChild(2).gameObject.activeSelf);
		Assert.False(menu.NextBtn.gameObject.activeSelf);
		Assert.True(menu.YesBtn.gameObject.activeSelf);
	}

	[Fact]
	public void BackHomeAsksAndYesReturnsToTheMapWithTheFace()
	{
		// The popup sits under the Canvas and has grown to full scale; Yes goes to the map with
		// nothing new opened, so the level reads its default of 1.
		Open("DressPage");
		menu.onClickBackHome();
		UnityHost.Run(2f);
		var popup = Find<ReturnMapPopup>();
		Assert.Equal("Canvas", popup.transform.parent.name);
		Assert.Equal(1f, popup.container.localScale.x, 2);

		popup.onClickYes();
		UnityHost.Run(1f);
		OnTheMapWithTheFace(1);
	}

	[Fact]
	public void CameraOnAPageWithoutItsOwnPhotoHandlerShowsTheCaptureAndDownloadSavesIt()
	{
		Open("DressPage");
		// The screen size changes after the page opens; the capture still matches it, is shown at
		// 768/1080 scale and is saved uncropped, unlike the shoot page's download.
		UnityHost.SetScreen(1080, 1920);
		menu.onCameraClick();
		UnityHost.Run(1f);

		var popup = Find<ScreenShootPopup>();
		Assert.Equal(new Vector2(1080, 1920), new Vector2(popup.bg.texture.width, popup.bg.texture.height));
		Assert.Equal(768f / 1080f, popup.bg.transform.localScale.x, 3);
		Assert.True(menu.Container.gameObject.activeSelf);

		popup.DownLoadImage();
		var saved = SavedPhotos();
		Assert.Single(saved);
		Assert.Equal(new Vector2(1080, 1920), PngSize(saved[0]));
		Assert.Contains("popAlertDialog: Photo saved in album", UnityHost.log);
	}
}
