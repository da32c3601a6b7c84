using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SpaTests : GameTest
{
	SpapageManager page;
	SpaGameViewController view;
	CollisionTriggerTool squeezer, ointment, eyeMask, darkTool, steamTool, freckleTool, cleanser;
	SpriteRenderer steam, dirt, freckles;
	SpriteRenderer[] circles = new SpriteRenderer[2];
	Transform eyes, nose;

	// the spa scene as it holds the objects the page scripts reference; tools wired to the view as the scene wires them
	void LoadSpa()
	{
		var block = Make("BlockLayer2");
		UnityHost.RegisterResource("BlockLayer2", block);
		block.AddComponent<BlockLayer>();
		foreach (var p in new[] { "Spa/6", "Spa/7", "Spa/9", "Spa/ticking" })
			UnityHost.RegisterResource(p, AudioClip.Create(p, 88200, 1, 44100, false));
		UnityHost.RegisterScene("MapPage", () => Make("MapPage"));
		UnityHost.RegisterScene("SpaPage", () =>
		{
			var root = Make("SpaPage");
			root.SetActive(false);
			var r = root.transform;
			var cam = Make("Main Camera", r);
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 0, -10);
			cam.AddComponent<Camera>();
			var v = Make("View", r);
			v.AddComponent<SpriteLayerInputManager>();
			view = v.AddComponent<SpaGameViewController>();
			page = Make("Page", r).AddComponent<SpapageManager>();
			page.gameViewController = view;
			page.uiController = Make("UI", r).AddComponent<SpaUIController>();
			page.menuController = MakeMenu(r, 6, view.onPageChange);

			view.ances = new Transform[7];
			for (int i = 0; i < 7; i++)
			{
				var a = Sprite((i + 1).ToString(), r, new Vector3(-3 + i, 4), true).transform;
				Sprite("cover", a, Vector3.zero).color = new Color(1, 1, 1, 0);
				Sprite("spot", a, Vector3.zero);
				Sprite("pop", a, Vector3.zero).transform.localScale = Vector3.zero;
				view.ances[i] = a;
			}
			eyes = Sprite("eyes", r, new Vector3(0, 1), true).transform;
			view.leftEyeMask = Sprite("left", r, new Vector3(-1, 2), true).gameObject;
			view.rightEyeMask = Sprite("right", r, new Vector3(1, 2), true).gameObject;
			view.leftEyeMask.SetActive(false);
			view.rightEyeMask.SetActive(false);
			view.redEyeLeft = Sprite("redL", r, new Vector3(-1, 2));
			view.redEyeRight = Sprite("redR", r, new Vector3(1, 2));
			view.progress = Make("progress", r);
			Make("bg", view.progress.transform);
			var digits = Make("digits", view.progress.transform).transform;
			for (int i = 1; i <= 5; i++) Make(i.ToString(), digits).SetActive(false);
			view.progress.SetActive(false);
			view.steamProgress = Make("steamProgress", r, true);
			Make("fill", view.steamProgress.transform, true).AddComponent<Image>().fillAmount = 0;
			view.steamProgress.SetActive(false);
			view.handtips = (RectTransform)Make("handtips", r, true).transform;
			view.handtips.gameObject.SetActive(false);

			nose = Sprite("nose", r, Vector3.zero, true).transform;
			view.heitou = Sprite("heitou", r, Vector3.zero);
			view.bitieTools = new CollisionTriggerTool[3];
			for (int i = 1; i <= 3; i++)
			{
				var strip = Sprite(i.ToString(), nose, Vector3.zero, true).transform;
				Make("on", strip);
				Make("off", strip).SetActive(false);
				strip.gameObject.SetActive(false);
				view.bitieTools[i - 1] = Tool("bitie" + i, r, view.onHoverBitie, nose.GetComponent<Collider2D>());
			}

			var eyeTool = Make("eyeMaskTool", r, true);
			view.eyeMaskToolLeft = eyeTool.AddComponent<Image>();
			view.eyeMaskToolRight = Make("half", eyeTool.transform, true).AddComponent<Image>();
			eyeMask = Tool(eyeTool, view.onHoverEyeMask, eyes.GetComponent<Collider2D>());

			var spots = view.ances.Select(a => a.GetComponent<Collider2D>()).ToArray();
			squeezer = Tool("squeezer", r, view.onHoverAcne, spots);
			ointment = Tool("ointment", r, view.onHoverYaogao, spots);
			circles[0] = Sprite("1", r, new Vector3(-1, -1.5f), true);
			circles[1] = Sprite("2", r, new Vector3(1, -1.5f), true);
			darkTool = Tool("eyeCream", r, view.onHoverBlackEye, circles[0].GetComponent<Collider2D>(), circles[1].GetComponent<Collider2D>());
			steam = Sprite("steam", r, new Vector3(0, -2.5f), true);
			steamTool = Tool("steamer", r, view.onHoverSteam, steam.GetComponent<Collider2D>());
			steamTool.onHoverOutEvent.AddListener(view.onHoverOutSteam);
			freckles = Sprite("freckles", r, new Vector3(-2.5f, -1.5f), true);
			freckleTool = Tool("freckleCream", r, view.onHoverFreckle, freckles.GetComponent<Collider2D>());
			dirt = Sprite("dirt", r, new Vector3(2.5f, -1.5f), true);
			cleanser = Tool("cleanser", r, view.onHoverDirty, dirt.GetComponent<Collider2D>());

			var brow = Make("brow", r);
			brow.transform.position = new Vector3(0, 3);
			brow.layer = LayerMask.NameToLayer("meihei");
			brow.AddComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
			brow.AddComponent<SpriteRenderer>().sprite = UnityEngine.Sprite.Create(new Texture2D(100, 50), new Rect(0, 0, 100, 50), new Vector2(0.5f, 0.5f));
			view.meihei = brow.AddComponent<RenderTexturePainter>();
			view.meihei.sourceTexture = Fill(new Texture2D(100, 50), new Color(0.4f, 0.2f, 0.1f, 1));
			view.meihei.penTex = Fill(new Texture2D(10, 10), Color.white);
			view.meiheiBottle = Make("bottle", r);
			view.meiheiBottle.SetActive(false);
			view.meiheiBtn = Make("meiheiBtn", r);
			view.meiheiBtn.SetActive(false);
			view.meiheiPos = new Transform[4];
			for (int i = 0; i < 4; i++)
			{
				view.meiheiPos[i] = Make("pos" + i, r).transform;
				view.meiheiPos[i].position = new Vector3(-0.5f + i * 0.3f, 3);
			}
			root.SetActive(true);
		});
		Loading.Create("SpaPage");
		Frames(3);
	}

	// the page's menu bar with its step bench; the bench's page change goes to the page handler
	internal static MenuController MakeMenu(Transform parent, int pages, UnityAction<PageView> onPageChange)
	{
		var menu = Make("Menu", parent, true).AddComponent<MenuController>();
		menu.BackHomeBrn = (RectTransform)Make("back", menu.transform, true).transform;
		menu.NextBtn = (RectTransform)Make("next", menu.transform, true).transform;
		menu.YesBtn = (RectTransform)Make("yes", menu.transform, true).transform;
		menu.NextBtn.gameObject.SetActive(false);
		menu.YesBtn.gameObject.SetActive(false);
		menu.bench = Make("bench", parent).AddComponent<PageView>();
		for (int i = 0; i < pages; i++) Make("step" + i, menu.bench.transform);
		menu.bench.onPageChange.AddListener(onPageChange);
		return menu;
	}

	internal static CollisionTriggerTool Tool(string name, Transform parent, UnityAction<CollisionTriggerTool> onHover, params Collider2D[] colliders)
	{
		var go = Make(name, parent, true);
		go.transform.position = new Vector3(3, -4.5f);
		return Tool(go, onHover, colliders);
	}

	internal static CollisionTriggerTool Tool(GameObject go, UnityAction<CollisionTriggerTool> onHover, params Collider2D[] colliders)
	{
		go.AddComponent<UGUIDrag>();
		var tool = go.AddComponent<CollisionTriggerTool>();
		tool.colliders = colliders;
		tool.onHoverEvent.AddListener(onHover);
		return tool;
	}

	internal static SpriteRenderer Sprite(string name, Transform parent, Vector3 pos, bool collider = false)
	{
		var go = Make(name, parent);
		go.transform.position = pos;
		if (collider) go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
		return go.AddComponent<SpriteRenderer>();
	}

	static Texture2D Fill(Texture2D t, Color c)
	{
		t.SetPixels(Enumerable.Repeat(c, t.width * t.height).ToArray());
		return t;
	}

	// the EventSystem's drag calls on the tool: picked up where it lies, moved over a point for n drag events
	internal static void Drag(CollisionTriggerTool tool, Vector3 world, int strokes = 1)
	{
		var drag = tool.GetComponent<UGUIDrag>();
		drag.OnBeginDrag(At(tool.transform.position));
		for (int i = 0; i < strokes; i++) drag.OnDrag(At(world));
	}

	internal static void Drop(CollisionTriggerTool tool) { tool.GetComponent<UGUIDrag>().OnEndDrag(At(tool.transform.position)); }

	internal static void Stroke(CollisionTriggerTool tool, Vector3 world, int strokes = 1)
	{
		Drag(tool, world, strokes);
		Drop(tool);
	}

	static PointerEventData At(Vector3 world)
	{
		return new PointerEventData(null) { position = Camera.main.WorldToScreenPoint(world), dragging = true };
	}

	static void Click(Transform t)
	{
		var p = Camera.main.WorldToScreenPoint(t.position);
		UnityHost.SetMouse(p, true);
		UnityHost.Step();
		UnityHost.SetMouse(p, false);
		UnityHost.Step();
	}

	internal static bool Asked(string sound) { return UnityHost.log.Contains("Warning: [AudioManager] clip not found: " + sound); }

	static bool Playing(string clip) { return Object.FindObjectsOfType<AudioSource>().Any(s => s.clip != null && s.clip.name == clip && s.isPlaying); }

	static float Alpha(Transform t) { return t.GetComponent<SpriteRenderer>().color.a; }

	Transform Digit(int i) { return view.progress.transform.GetChild(1).GetChild(i); }

	[Fact]
	public void SqueezingASpotClearsItWithPraiseAndOintmentCoversAndHidesASpot()
	{
		LoadSpa();
		Assert.Equal("SpaPage", SceneManager.GetActiveScene().name);
		Assert.Null(Loading.current);
		Assert.True(Asked("spa/vo/0"));

		var spot = view.ances[2];
		Stroke(squeezer, spot.position, 20);
		UnityHost.Run(1.5f);
		Assert.Equal(1f, Alpha(spot.GetChild(1)));
		Assert.False(Asked("Spa/pimple_squezz"));

		Stroke(squeezer, spot.position);
		UnityHost.Run(0.3f);
		Assert.True(Asked("Spa/pimple_squezz"));
		Assert.Equal(Vector3.one, spot.GetChild(2).localScale);
		UnityHost.Run(1.2f);
		Assert.Equal(0f, Alpha(spot.GetChild(1)));
		Assert.Equal(0f, Alpha(spot.GetChild(2)));
		Assert.True(page.GetComponent<AudioSource>().isPlaying);

		var other = view.ances[5];
		Stroke(ointment, other.position);
		Assert.True(Asked("Spa/ointment"));
		UnityHost.Run(0.5f);
		Assert.True(other.gameObject.activeSelf);
		Assert.InRange(Alpha(other.GetChild(0)), 0.1f, 0.9f);
		UnityHost.Run(0.6f);
		Assert.False(other.gameObject.activeSelf);
	}

	[Fact]
	public void AFinishedSpotIgnoresFurtherStrokes()
	{
		LoadSpa();
		var spot = view.ances[0];
		Stroke(squeezer, spot.position, 21);
		UnityHost.Run(1.5f);
		Stroke(squeezer, spot.position, 30);
		UnityHost.Run(1.5f);
		Assert.Single(UnityHost.log, l => l.EndsWith("Spa/pimple_squezz"));
	}

	[Fact]
	public void EyeMaskGoesOnForAFiveSecondCountDownThenEachHalfLiftsOnClick()
	{
		LoadSpa();
		Stroke(eyeMask, eyes.position);
		Assert.False(view.eyeMaskToolLeft.enabled);
		Assert.False(view.eyeMaskToolRight.enabled);
		Assert.False(view.redEyeLeft.enabled || view.redEyeRight.enabled);
		Assert.True(view.leftEyeMask.activeSelf && view.rightEyeMask.activeSelf);
		Assert.True(view.progress.activeSelf);
		Assert.NotNull(Object.FindObjectOfType<BlockLayer>());
		Assert.True(Playing("Spa/ticking"));
		Frames(2);
		Assert.True(Digit(4).gameObject.activeSelf);
		UnityHost.Run(2.5f);
		Assert.Equal(new[] { false, false, true, false, false }, Enumerable.Range(0, 5).Select(i => Digit(i).gameObject.activeSelf));

		Stroke(eyeMask, eyes.position);
		UnityHost.Run(3f);
		Assert.False(view.progress.activeSelf);
		Assert.Null(Object.FindObjectOfType<BlockLayer>());
		Assert.False(Playing("Spa/ticking"));
		Assert.True(Asked("Spa/alarm_clock"));
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.Equal(view.leftEyeMask.transform.position, view.handtips.position);

		Click(view.leftEyeMask.transform);
		Assert.False(view.handtips.gameObject.activeSelf);
		UnityHost.Run(0.6f);
		Assert.Equal(-5f, view.leftEyeMask.transform.localPosition.y, 3);
		Assert.True(view.eyeMaskToolLeft.enabled);
		Assert.False(view.eyeMaskToolRight.enabled);

		Click(view.rightEyeMask.transform);
		UnityHost.Run(0.6f);
		Assert.Equal(-5f, view.rightEyeMask.transform.localPosition.y, 3);
		Assert.True(view.eyeMaskToolRight.enabled);
	}

	[Fact]
	public void AWaxStripLaidOnTheSkinCountsDownAndAClickPullsItOffAndGivesTheToolBack()
	{
		LoadSpa();
		var tool = view.bitieTools[1];
		Stroke(tool, nose.position);
		var strip = nose.GetChild(1);
		Assert.True(strip.gameObject.activeSelf);
		Assert.False(nose.GetChild(0).gameObject.activeSelf);
		Assert.False(tool.gameObject.activeSelf);
		Assert.False(nose.GetComponent<Collider2D>().enabled);
		Assert.True(view.progress.activeSelf);

		UnityHost.Run(5.5f);
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.Equal(strip.position, view.handtips.position);

		Click(strip);
		Assert.False(view.handtips.gameObject.activeSelf);
		UnityHost.Run(0.6f);
		Assert.True(Asked("Spa/wax_off"));
		Assert.False(strip.GetChild(0).gameObject.activeSelf);
		Assert.True(strip.GetChild(1).gameObject.activeSelf);
		Assert.False(view.heitou.enabled);
		UnityHost.Run(0.5f);
		Assert.False(strip.gameObject.activeSelf);
		Assert.True(tool.gameObject.activeSelf);
		Assert.True(tool.drager.enabled);
		Assert.True(Asked("Spa/vo/10"));
	}

	[Fact]
	public void DarkCirclesSteamAndFrecklesFadeOverTheirStrokesAndDirtAtTheFirst()
	{
		LoadSpa();
		Stroke(darkTool, circles[0].transform.position, 35);
		UnityHost.Run(0.2f);
		Assert.Equal(0.5f, circles[0].color.a, 2);
		Stroke(darkTool, circles[0].transform.position, 36);
		UnityHost.Run(0.2f);
		Assert.Equal(0f, circles[0].color.a, 3);
		Assert.Equal(1f, circles[1].color.a);

		Drag(steamTool, steam.transform.position, 100);
		UnityHost.Run(0.2f);
		var bar = view.steamProgress.transform.GetChild(0).GetComponent<Image>();
		Assert.True(view.steamProgress.activeSelf);
		Assert.Equal(0.5f, bar.fillAmount, 2);
		Assert.Equal(0.5f, steam.color.a, 2);
		Drop(steamTool);
		Assert.False(view.steamProgress.activeSelf);
		Stroke(steamTool, steam.transform.position, 101);
		UnityHost.Run(0.2f);
		Assert.Equal(1f, bar.fillAmount, 2);
		Assert.Equal(0f, steam.color.a, 3);

		Stroke(freckleTool, freckles.transform.position, 69);
		UnityHost.Run(0.2f);
		Assert.InRange(freckles.color.a, 0.001f, 0.05f);
		Stroke(freckleTool, freckles.transform.position, 2);
		UnityHost.Run(0.2f);
		Assert.Equal(0f, freckles.color.a, 3);

		Stroke(cleanser, dirt.transform.position);
		UnityHost.Run(1.1f);
		Assert.Equal(0f, dirt.color.a, 3);
	}

	[Fact]
	public void SteamDoneStaysDoneAndItsBarNoLongerShows()
	{
		LoadSpa();
		Stroke(steamTool, steam.transform.position, 201);
		Drag(steamTool, steam.transform.position, 5);
		Assert.False(view.steamProgress.activeSelf);
		UnityHost.Run(0.2f);
		Assert.Equal(0f, steam.color.a, 3);
	}

	[Fact]
	public void EyebrowDyePaintsUnderThePressAndReleaseShowsTheButton()
	{
		LoadSpa();
		view.onClickMeihei();
		Assert.True(view.meiheiBottle.activeSelf);
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.Equal(view.meiheiPos[0].position, view.handtips.position);

		var brow = view.meihei.transform;
		var p = Camera.main.WorldToScreenPoint(brow.position);
		UnityHost.SetMouse(p, true);
		UnityHost.Step();
		Assert.False(view.meiheiBottle.activeSelf);
		var canvas = brow.GetComponent<SpriteRenderer>().sprite.texture as Texture2D;
		var painted = canvas.GetPixel(50, 25);
		Assert.Equal(1f, painted.a, 3);
		Assert.Equal(0.4f, painted.r, 2);
		Assert.Equal(0f, canvas.GetPixel(5, 5).a);
		Assert.False(view.meiheiBtn.activeSelf);

		UnityHost.SetMouse(p, false);
		UnityHost.Step();
		Assert.False(view.handtips.gameObject.activeSelf);
		Assert.True(view.meiheiBtn.activeSelf);
	}

	[Fact]
	public void PressingBesideTheBrowsPaintsNothing()
	{
		LoadSpa();
		view.onClickMeihei();
		var sprite = view.meihei.GetComponent<SpriteRenderer>().sprite;
		var p = Camera.main.WorldToScreenPoint(new Vector3(2, 3));
		UnityHost.SetMouse(p, true);
		UnityHost.Step();
		UnityHost.SetMouse(p, false);
		UnityHost.Step();
		Assert.Same(sprite, view.meihei.GetComponent<SpriteRenderer>().sprite);
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.False(view.meiheiBtn.activeSelf);
	}

	[Fact]
	public void EachStepHidesBarsAndTipsTheLastShowsDoneAndDoneOpensMapLevelThree()
	{
		LoadSpa();
		var menu = page.menuController;
		view.onClickMeihei();
		Drag(steamTool, steam.transform.position);
		Assert.True(view.steamProgress.activeSelf);
		menu.onNextClick();
		Assert.False(view.steamProgress.activeSelf);
		Assert.False(view.progress.activeSelf);
		Assert.False(view.handtips.gameObject.activeSelf);
		Assert.False(menu.YesBtn.gameObject.activeSelf);

		for (int i = 0; i < 4; i++) menu.onNextClick();
		Assert.True(menu.bench.transform.GetChild(5).gameObject.activeSelf);
		Assert.True(menu.YesBtn.gameObject.activeSelf);

		menu.onYesClick();
		Assert.Equal(3, PlayerPrefs.GetInt("UnlockMapLevel"));
		Assert.Equal(3, BasePageManager.sharedData["UnlockedMap"]);
		UnityHost.Run(1f);
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
	}
}
