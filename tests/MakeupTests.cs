/*
 * Tests the makeup page: BuildScene builds the scene by hand with a face, a paintable brow, powder
 * areas, a UI canvas, tools and a menu, while RegisterPopup builds the eyeshadow design popup
 * prefab. Open registers those builders and loads the page, so each test starts with it. Begin,
 * Over and End imitate a player's drag over an area, and Click and Mouse imitate presses. The
 * assertions read sprite names, area and guide alphas, the progress bar fill, and how often a
 * sound was asked for, counted from the host log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MakeupTests : GameTest
{
	/// <summary>
	/// Sprite names are asset paths; the zone prefix is completed with a zone number and an index,
	/// as in Zone + "2/5.png".
	/// </summary>
	const string Img = "Assets/Game/Scenes/MakeupPage/Sprites/Image/";
	const string Zone = "Assets/Game/Scenes/MakeupPage/Sprites/eyeshadow/zone";

	MakeupPageManager m_page;
	MakeupViewManager m_view;
	MakeupUIController m_ui;
	MenuController m_menu;
	ParticleSystem m_shine;
	Image m_bar;
	RenderTexturePainter m_painter;
	PaintCompleteChecker m_checker;
	/// <summary>
	/// Powders and brushes by name (a brush is its powder's name plus "bi"), and the area colliders
	/// of each kind, both filled by BuildScene.
	/// </summary>
	Dictionary<string, CollisionTriggerTool> m_powders = new Dictionary<string, CollisionTriggerTool>();
	Dictionary<string, Collider2D[]> m_areas = new Dictionary<string, Collider2D[]>();

	// ---- the makeup scene and its prefabs, as they would hold the objects the scripts reference ----

	static RectTransform UI(string name, Transform parent, float x = 0, float y = 0)
	{
		// The sidebar is placed at x 110 with this, which is where the step-change test expects it
		// to slide back to on hide.
		var rt = (RectTransform)Make(name, parent, true).transform;
		rt.localPosition = new Vector3(x, y, 0);
		return rt;
	}

	static Image Box(string name, Transform parent) { return Make(name, parent, true).AddComponent<Image>(); }

	static RectTransform Rt(Component c) { return (RectTransform)c.transform; }

	static Sprite Spr(int size = 4, float ppu = 100f)
	{
		// A blank square sprite with a centred pivot; the brow uses 4 pixels per unit, so its
		// 4-pixel sprite spans one world unit, from -0.5 to 0.5 around the brow.
		return Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), Vector2.one * 0.5f, ppu);
	}

	void Open()
	{
		// The "kit" resource is registered before loading, so the page's PreloadKit can find it in
		// Resources.
		UnityHost.RegisterResource("kit", Spr());
		RegisterPrefabs().adUnlockSprite = Spr();
		RegisterPopup();

		UnityHost.RegisterScene("MakeupPage", BuildScene);
		Loading.Create("MakeupPage");
		UnityHost.Run(0.5f);
	}

	/// <summary>
	/// The manager, view and canvas are built inactive and activated together at the end, so no
	/// component starts before its references are set.
	/// </summary>
	void BuildScene()
	{
		MakeCamera();
		var mgr = Inactive("MakeupPage");
		m_page = mgr.AddComponent<MakeupPageManager>();
		m_page.quanpingsmallParticle = Particles("quanpingsmall", mgr.transform);
		m_shine = m_page.quanpingsmallParticle.GetComponentInChildren<ParticleSystem>(true);
		// A PreloadKit pointing at the "kit" sprite in Resources; the done test checks that the
		// sprite is still there when the page is entered again.
		var kit = Make("kit", mgr.transform).AddComponent<WFrame.PreloadKit>(); // a sprite from Resources
		kit.gameObject.AddComponent<SpriteRenderer>();
		kit.assetInfo = new BasePageManager.Asset { path = "kit", type = BasePageManager.AssetType.Sprite, folder = BasePageManager.AssetPath.Resources };
		m_page.preLoadObjects = new[] { kit };

		// the face, in the world
		var viewGo = Inactive("MakeupView");
		m_view = viewGo.AddComponent<MakeupViewManager>();
		m_view.makeup = Make("makeup", viewGo.transform);
		m_view.hair = Make("hair", viewGo.transform);
		var face = m_view.makeup.transform;
		m_view.eyes = Make("eyes", face).AddComponent<SpriteRenderer>();
		var brow = Make("eyebrowArea", face);
		brow.transform.position = new Vector3(0, 2, 0);
		brow.AddComponent<SpriteRenderer>().sprite = Spr(4, 4f);
		// The brow carries the painter the eyebrow pen paints into and the checker that measures
		// how much of it is painted.
		m_painter = brow.AddComponent<RenderTexturePainter>();
		brow.AddComponent<BoxCollider2D>();
		m_checker = brow.AddComponent<PaintCompleteChecker>();

		// the UI: sidebar, menu bar with its step bench, tool boxes, tools, progress bar
		var canvas = MakeCanvas();
		canvas.gameObject.SetActive(false);
		canvas.gameObject.AddComponent<Canvas>();
		m_ui = canvas.gameObject.AddComponent<MakeupUIController>();
		m_ui.sidebar = UI("sidebar", canvas, 110, 0);
		m_ui.m_sidebarContent = UI("content", m_ui.sidebar);
		m_ui.m_iconsContent = UI("icons", canvas);
		m_ui.eyebrowBox = Box("eyebrowBox", canvas);
		m_ui.blusherBox = Box("blusherBox", canvas);
		m_ui.eyeshadowBox = Box("eyeshadowBox", canvas);
		m_ui.eyeborwUsedSprite = Spr(); m_ui.eyebrowNormalSprite = Spr();
		m_ui.blusherUsedSprite = Spr(); m_ui.blusherNormalSprite = Spr();
		m_ui.eyeshadowUsedBox = Spr(); m_ui.eyeshadowNormalBox = Spr();

		// A three-page menu whose page changes go to m_view.onPageChange.
		m_menu = MakeMenu(canvas, 3, m_view.onPageChange);

		m_view.toolboxs = new RectTransform[8];
		// Eight tool boxes in a row at y 4, 0.8 apart; the step-change test watches boxes 1 and 2
		// rise and return.
		for (int i = 0; i < 8; i++) m_view.toolboxs[i] = UI("box" + i, canvas, -3 + i * 0.8f, 4);

		var bg = Inactive("progressBg", canvas, true);
		m_bar = Make("bar", bg.transform, true).AddComponent<Image>();
		m_bar.fillAmount = 0;
		m_view.m_progressBg = bg;

		m_ui.eyeBrowTool = Rt(m_view.eyebrowTool = Pen("eyebrowTool", canvas, 0));
		m_ui.eyeLinerTool = Rt(m_view.eyelinerTool = Pen("eyelinerTool", canvas, 1));
		m_ui.eyeshadowTool = Rt(m_view.eyeshadowTool = Pen("eyeshadowTool", canvas, 2));
		m_ui.eyeLashTool = Rt(m_view.eyelashTool = Pen("eyelashTool", canvas, 3));
		m_ui.blusherTool = Rt(m_view.blusherTool = Pen("blusherTool", canvas, 4));
		m_ui.lipstickTool = Rt(m_view.lipstickTool = Pen("lipstickTool", canvas, 5));
		m_ui.mutLipstickTool = Rt(m_view.mutilLipstickTool = Pen("mutLipstickTool", canvas, 6));
		m_view.eyebrowTool.painterCanvas = m_painter;
		m_view.eyebrowTool.check = m_checker;
		m_view.eyebrowTool.penTex = new Texture2D(2, 2);
		// Filling the brow raises OnCheckComplete, which shows the Next button; the painting test
		// checks that.
		m_view.eyebrowTool.OnCheckComplete.AddListener(m_menu.showNextBtn);
		foreach (var lip in new ScribbleTool[] { m_view.lipstickTool, m_view.mutilLipstickTool })
		{
			// Each lipstick gets a holder with body and colour images; the test reads the colour
			// image as child 1 of child 0.
			var holder = Make("holder", lip.transform, true);
			Make("body", holder.transform, true).AddComponent<Image>();
			Make("colour", holder.transform, true).AddComponent<Image>();
		}

		// blush, contour and highlight: the areas on the face, a powder and a brush for each
		var hovers = new UnityAction<CollisionTriggerTool>[] { m_view.onHoverZexia, m_view.onHoverZexiabi,
			m_view.onHoverXiurong, m_view.onHoverXiurongbi, m_view.onHoverHighLine, m_view.onHoverHighLinebi };
		string[] kinds = { "zexia", "xiurong", "highline" };
		// Area counts per kind; at 70 per area this gives the bar totals the tests divide by: 140
		// for zexia, 420 for xiurong, 350 for highline.
		int[] counts = { 2, 6, 5 };
		for (int k = 0; k < 3; k++)
		{
			var parent = Make(kinds[k], face);
			var cols = new Collider2D[counts[k]];
			for (int i = 0; i < cols.Length; i++)
			{
				var a = Make((i + 1).ToString(), parent.transform);
				a.transform.position = new Vector3(-3 + 1.2f * i, -1.5f * k, 0);
				a.AddComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
				cols[i] = a.AddComponent<BoxCollider2D>();
				// A guide sprite two levels under each area; Guide reads its alpha, which drops to
				// 0 once the area is full.
				Make("guide", Make("g", a.transform).transform).AddComponent<SpriteRenderer>();
			}
			m_areas[kinds[k]] = cols;
			for (int b = 0; b < 2; b++)
			{
				string name = kinds[k] + (b == 1 ? "bi" : "");
				var go = Make(name, canvas, true);
				go.transform.localPosition = new Vector3(-2.5f, -2 - k - b * 0.5f, 0);
				// backOnEnd sends the tool back to its start when the drag ends.
				go.AddComponent<UGUIDrag>().backOnEnd = true;
				var tool = go.AddComponent<CollisionTriggerTool>();
				tool.colliders = cols;
				tool.onHoverEvent.AddListener(hovers[k * 2 + b]);
				// Ending a powder or brush drag calls onProgreeToolEnd, which the tests show hides
				// the progress background.
				tool.onToolEnd.AddListener(m_view.onProgreeToolEnd);
				m_powders[name] = tool;
			}
		}

		m_page.gameViewController = m_view;
		m_page.uiController = m_ui;
		m_page.menuController = m_menu;
		mgr.SetActive(true);
		viewGo.SetActive(true);
		canvas.gameObject.SetActive(true);
	}

	/// <summary>
	/// Places the pen in a column by its index and sets it to paint while dragged.
	/// </summary>
	static MakeupTool Pen(string name, Transform parent, int i)
	{
		var go = Make(name, parent, true);
		go.transform.localPosition = new Vector3(2.5f, -1 - 0.5f * i, 0);
		go.AddComponent<UGUIDrag>().backOnEnd = true;
		var tool = go.AddComponent<MakeupTool>();
		tool.scribbleMode = ScribbleTool.ScribbleMode.DragPen;
		return tool;
	}

	// the eyeshadow design popup prefab: a zone bar each (zone 4: diamonds), three pens and a sticker layer per eye
	static void RegisterPopup()
	{
		// The zone icon bars all start hidden; only the right eye's container starts hidden, until
		// onChangeStyle swaps the two eyes.
		var pop = MakePopup<EyeshadowDiyPopup>("EyeshadowDiyPopup");
		var c = pop.container;
		pop.sidebar = UI("sidebar", c);
		pop.m_sidebarContent = UI("content", pop.sidebar);
		pop.m_iconsContent = UI("icons", c);
		pop.icons = new RectTransform[4];
		var zones = UI("zones", c);
		for (int z = 0; z < 4; z++)
		{
			UI((z + 1).ToString(), zones);
			pop.icons[z] = UI((z + 1).ToString(), pop.m_iconsContent);
			pop.icons[z].gameObject.SetActive(false);
			for (int j = 0; j < 10; j++)
			{
				var it = UI("item_" + j, pop.icons[z]);
				if (z == 3) Make("icon", it, true).AddComponent<Image>().sprite = Spr();
			}
		}
		pop.leftContain = Make("left", c, true);
		pop.rightContain = Make("right", c, true);
		pop.rightContain.SetActive(false);
		pop._leftPens = new MakeupTool[3];
		pop._rightPens = new MakeupTool[3];
		for (int i = 0; i < 3; i++)
		{
			pop._leftPens[i] = Pen("pen" + i, pop.leftContain.transform, i);
			pop._rightPens[i] = Pen("pen" + i, pop.rightContain.transform, i);
		}
		pop._leftStickerContainer = Eye(pop.leftContain.transform, -1);
		pop._rightStickContainer = Eye(pop.rightContain.transform, 1);
	}

	/// <summary>
	/// A 3 by 3 collider on the UI layer marks the eye; a diamond released over it stays, while one
	/// released outside shrinks away.
	/// </summary>
	static Transform Eye(Transform contain, float x)
	{
		var eye = Make("eye", contain);
		eye.transform.localPosition = new Vector3(x, 1, 0);
		eye.layer = LayerMask.NameToLayer("UI");
		eye.AddComponent<BoxCollider2D>().size = new Vector2(3, 3);
		return Make("stickers", eye.transform).transform;
	}

	// ---- the player's part ----

	static UGUIDrag Begin(Component tool)
	{
		var d = tool.GetComponent<UGUIDrag>();
		// The drag begins at the drag target's own position, so it starts on the tool.
		d.OnBeginDrag(At(d.dragTarget.position));
		return d;
	}

	// n strokes of the tool over the area
	static void Over(UGUIDrag d, Collider2D area, int n)
	{
		// Each call is one stroke; the x offset alternates between 0 and 0.1 so no two consecutive
		// drag points are the same.
		for (int i = 0; i < n; i++) d.OnDrag(At(area.transform.position + new Vector3(i % 2 * 0.1f, 0, 0)));
	}

	static void End(UGUIDrag d) { d.OnEndDrag(At(d.dragTarget.position)); }

	static void Click(Transform bar, string item)
	{
		bar.Find(item).GetComponent<ToolIconButton>().OnPointerClick(new PointerEventData(null));
	}

	/// <summary>
	/// Counts how many times a clip was asked for, by the "clip not found" log lines the host
	/// leaves for it.
	/// </summary>
	static int Sounds(string clip) { return UnityHost.log.FindAll(l => l.EndsWith("clip not found: " + clip)).Count; }
	static float Alpha(Collider2D area) { return area.GetComponent<SpriteRenderer>().color.a; }
	static float Guide(Collider2D area) { return area.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color.a; }
	/// <summary>
	/// The icon bar currently shown in the sidebar.
	/// </summary>
	Transform Bar { get { return m_ui.m_sidebarContent.GetChild(0); } }

	EyeshadowDiyPopup ShowPopup()
	{
		// Opens the popup from the eyeshadow box and waits 2 s for it to appear.
		m_ui.onShowDiyEyeshadow(m_ui.eyeshadowBox.rectTransform);
		UnityHost.Run(2f);
		return Find<EyeshadowDiyPopup>();
	}

	// ---- jobs ----

	[Fact]
	public void EyeSidebarChangesTheEyesAndResetTakesEyesOne()
	{
		Open();
		Assert.Equal("MakeupPage", SceneManager.GetActiveScene().name);
		Assert.False(Loading.current);
		Assert.True(GameDataManager.Instance.isInMakeup);

		m_ui.showEyeSidebar();
		Assert.Equal("eyeIcons", Bar.name);
		// The eye bar has 21 items, with item_0 as reset; item 5 gives eyes/5 and plays the shine,
		// and reset gives eyes/1.
		Assert.Equal(21, Bar.childCount);
		Assert.Equal("Icons/reset.png", Bar.Find("item_0").GetComponent<Image>().sprite.name);

		Click(Bar, "item_5");
		UnityHost.Run(0.1f);
		Assert.Equal(Img + "eyes/5.png", m_view.eyes.sprite.name);
		Assert.True(m_shine.isPlaying);

		Click(Bar, "item_0");
		UnityHost.Run(0.1f);
		Assert.Equal(Img + "eyes/1.png", m_view.eyes.sprite.name);
	}

	[Fact]
	public void SidebarsColourTheirToolsWhichJumpAndPaintTheFaceUntilComplete()
	{
		Open();
		var sidebars = new (Action show, MakeupTool tool, string dir)[] {
			(m_ui.showEyebrowSidebar, m_view.eyebrowTool, "eyebrow/"),
			(m_ui.showEyelinerSidebar, m_view.eyelinerTool, "eyeliners/"),
			(m_ui.showEyeshadowSidebar, m_view.eyeshadowTool, "eyeshadow/"),
			(m_ui.showEyelashSidebasr, m_view.eyelashTool, "eyelash/"),
			(m_ui.showBlusherSidebar, m_view.blusherTool, "blushers/"),
			(m_ui.showLipstickerSidebar, m_view.lipstickTool, "lipsticks/1/"),
			(m_ui.showMutiLipstickerSidebar, m_view.mutilLipstickTool, "lipsticks/2/") };
		foreach (var s in sidebars)
		{
			// Each sidebar's item_3 gives its tool the matching 3.png source and makes it jump
			// more than 40 above its home y.
			float home = Rt(s.tool).anchoredPosition.y;
			s.show();
			Click(Bar, "item_3");
			UnityHost.Run(0.25f);
			Assert.Equal(Img + s.dir + "3.png", s.tool.sourceTex.name);
			Assert.True(Rt(s.tool).anchoredPosition.y > home + 40);
		}
		Assert.Equal(Img + "lipstick_tool/1/3.png", m_view.lipstickTool.transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite.name);
		Assert.Equal(Img + "lipstick_tool/2/3.png", m_view.mutilLipstickTool.transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite.name);
		UnityHost.Run(1f);

		// the eyebrow pen dragged to and fro over the brow
		Assert.False(m_menu.NextBtn.gameObject.activeSelf);
		var d = Begin(m_view.eyebrowTool);
		// Three rows of nine points each; the loop bound of 0.61 instead of 0.6 keeps the last
		// column despite float drift in x.
		foreach (float y in new[] { -0.4f, 0f, 0.4f })
			for (float x = -0.6f; x <= 0.61f; x += 0.15f)
				d.OnDrag(At(m_painter.transform.position + new Vector3(x, y, 0)));
		End(d);

		// The pen's source texture becomes the painter's source, every pixel of the brow sprite
		// takes its colour, and the checker passes 0.9.
		Assert.Same(m_view.eyebrowTool.sourceTex, m_painter.sourceTexture);
		var src = m_view.eyebrowTool.sourceTex.GetPixel(0, 0);
		Assert.All(m_painter.GetComponent<SpriteRenderer>().sprite.texture.GetPixels(), px => Assert.Equal(src, px));
		Assert.True(m_checker.Progress > 0.9f);
		Assert.True(m_menu.NextBtn.gameObject.activeSelf);
	}

	[Fact]
	public void PowderFillsTheAreasInStepsThenTheBrushBlendsThemAndTheShinePlays()
	{
		Open();
		var a = m_areas["zexia"];
		var d = Begin(m_powders["zexia"]);
		Over(d, a[0], 12);
		UnityHost.Run(0.15f);
		Assert.True(m_view.m_progressBg.activeSelf);
		// Twelve strokes give 36/70, or 3 per stroke; the bar counts both zexia areas, so it shows
		// 36/140.
		Assert.Equal(36 / 70f, Alpha(a[0]), 3);
		Assert.Equal(36 / 140f, m_bar.fillAmount, 3);
		Assert.Equal(1f, Guide(a[0]));

		Over(d, a[0], 13); // 24 strokes make 72, the 25th finds the area full
		UnityHost.Run(0.3f);
		Assert.Equal(0f, Guide(a[0]), 3);
		Assert.Equal(1, Sounds("UI/shiny"));
		Assert.True(m_shine.isPlaying);
		End(d);
		Assert.False(m_view.m_progressBg.activeSelf);

		d = Begin(m_powders["zexia"]);
		// Twenty-five strokes fill the second area as well, and a second shine sound is asked for.
		Over(d, a[1], 25);
		End(d);
		Assert.Equal(2, Sounds("UI/shiny"));

		d = Begin(m_powders["zexiabi"]);
		// The brush clears area 0 within 24 strokes; area 1 takes 22, and its last stroke asks for
		// the third shine sound.
		Over(d, a[0], 24);
		Over(d, a[1], 21);
		UnityHost.Run(0.15f);
		Assert.True(Alpha(a[0]) < 0.01f);
		Assert.Equal(135 / 140f, m_bar.fillAmount, 3);
		Assert.Equal(2, Sounds("UI/shiny"));
		Over(d, a[1], 1);
		Assert.Equal(3, Sounds("UI/shiny"));
		End(d);
	}

	[Fact]
	public void StepChangeResetsTheToolBoxesAndTheSidebarsSlideInAndOut()
	{
		// A phone-shaped screen, so the sidebar keeps full scale here, unlike in the iPad test.
		UnityHost.SetScreen(750, 1334);
		Open();
		var box = m_view.toolboxs;
		Vector3 home1 = box[1].localPosition, home2 = box[2].localPosition;
		// Next moves the bench to page 1 and raises box 1; the following Next puts box 1 back at
		// once and raises box 2.
		m_menu.onNextClick();
		UnityHost.Run(1.25f);
		Assert.Equal(1, m_menu.bench.currentPage);
		Assert.True(box[1].localPosition.y > home1.y + 40);

		m_menu.onNextClick();
		Assert.Equal(home1, box[1].localPosition);
		UnityHost.Run(1.25f);
		Assert.True(box[2].localPosition.y > home2.y + 40);
		// On the last step Yes replaces Next, and a second later box 2 is back at its home height.
		Assert.False(m_menu.NextBtn.gameObject.activeSelf);
		Assert.True(m_menu.YesBtn.gameObject.activeSelf);
		UnityHost.Run(1f);
		Assert.Equal(home2.y, box[2].localPosition.y, 3);

		Assert.Equal(Vector3.one, m_ui.sidebar.localScale);
		// The blusher sidebar swaps the box to its used sprite, slides the sidebar to x -72 and
		// shows the blusher bar at y 0; hiding reverses both.
		m_ui.showBlusherSidebar();
		Assert.Same(m_ui.blusherUsedSprite, m_ui.blusherBox.sprite);
		UnityHost.Run(1.5f);
		Assert.Equal(-72f, m_ui.sidebar.anchoredPosition.x, 3);
		Assert.Equal("eyeblusherIcons", Bar.name);
		Assert.Equal(0f, ((RectTransform)Bar).anchoredPosition.y, 3);

		m_ui.hideSidebar();
		UnityHost.Run(0.5f);
		Assert.Equal(110f, m_ui.sidebar.anchoredPosition.x, 3);
		Assert.Same(m_ui.blusherNormalSprite, m_ui.blusherBox.sprite);
	}

	[Fact]
	public void OnIPadTheSidebarIsSmallerAndSlidesToItsOwnPlace()
	{
		Open(); // 768 x 1024 is an iPad's shape
		Assert.True(GameDataManager.Instance.isIPad);
		Assert.Equal(Vector3.one * 0.8f, m_ui.sidebar.localScale);
		m_ui.showEyeSidebar();
		UnityHost.Run(1.5f);
		// On the iPad shape the sidebar is at 0.8 scale and slides to (-66, 46) instead of x -72.
		Assert.Equal(new Vector2(-66, 46), m_ui.sidebar.anchoredPosition);
	}

	[Fact]
	public void EyeshadowPopupSwitchesZonesColoursPensTakesDiamondsAndCloses()
	{
		Open();
		var pop = ShowPopup();
		Assert.Equal(Vector3.one, pop.container.localScale);
		// Zone 1 starts with its bar shown and only the first left pen active, and after 2 s the
		// pen is at (245, -230).
		Assert.Same(pop.icons[0], pop.m_sidebarContent.GetChild(0));
		Assert.Equal(new[] { true, false, false }, Array.ConvertAll(pop._leftPens, p => p.gameObject.activeSelf));
		UnityHost.Run(2f);
		Assert.Equal(new Vector2(245, -230), Rt(pop._leftPens[0]).anchoredPosition);

		pop.showSidebar((RectTransform)pop.container.Find("zones/2"));
		Assert.Equal(new[] { false, true, false }, Array.ConvertAll(pop._leftPens, p => p.gameObject.activeSelf));
		Assert.Same(pop.icons[1], pop.m_sidebarContent.GetChild(0));
		Assert.False(pop.icons[0].gameObject.activeSelf);

		// Item 4 in zone 2 gives pen 1 the zone 2 sprite 5.png, one past the item index.
		pop.onChangeRendererTexture((RectTransform)pop.icons[1].Find("item_4"));
		UnityHost.Run(0.1f);
		Assert.Equal(Zone + "2/5.png", pop._leftPens[1].sourceTex.name);

		// a diamond dropped off the face shrinks away
		var gem = pop.icons[3].GetChild(0).gameObject;
		pop.AddDiamod(gem);
		var dia = pop._leftStickerContainer.GetChild(0);
		Assert.Same(gem.transform.Find("icon").GetComponent<Image>().sprite, dia.GetComponent<SpriteRenderer>().sprite);
		Mouse(dia.position, true);
		// The diamond is dropped 4 units right and 4 down from where it was, beyond the eye's 3 by
		// 3 collider, so it shrinks below 0.4 scale and is destroyed within about 0.65 s.
		Mouse(dia.position + new Vector3(4, -4, 0), true);
		Mouse(dia.position, false);
		UnityHost.Run(0.45f);
		Assert.True(dia.localScale.x < 0.4f);
		UnityHost.Run(0.2f);
		Assert.False(dia);

		// Twenty-one adds leave twenty diamonds on the left eye, and the extra one asks for the
		// error sound once.
		for (int i = 0; i < 21; i++) pop.AddDiamod(gem);
		Assert.Equal(20, pop._leftStickerContainer.childCount);
		Assert.Equal(1, Sounds("UI/Error"));

		pop.onChangeStyle();
		Assert.False(pop.leftContain.activeSelf);
		Assert.True(pop.rightContain.activeSelf);

		// Applying closes the popup within 2.5 s.
		pop.onApply();
		UnityHost.Run(2.5f);
		Assert.False(pop);
	}

	[Fact]
	public void DoneOpensMapLevelFiveAndKeepsTheMadeUpFaceWithItsEyes()
	{
		UnityHost.RegisterScene("MapPage", () => Make("MapPage"));
		Open();
		var face = m_view.makeup;
		// Done unlocks map level 5, records it in shared data, counts one completed level and
		// hides the hair.
		m_menu.onYesClick();
		Assert.Equal(5, UnlockManager.instance.GetUnlockMapLevel());
		Assert.Equal(5, BasePageManager.sharedData["UnlockedMap"]);
		Assert.Equal(1, UnlockManager.instance.GetLvCompleteCount());
		Assert.False(m_view.hair.activeSelf);

		UnityHost.Run(1f);
		// After the scene change the view is destroyed but the face survives as
		// GameDataManager.Makeup, still showing eyes 1.
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
		Assert.False(m_view);
		Assert.True(face);
		Assert.Same(face, GameDataManager.Instance.Makeup);
		Assert.Equal(Img + "eyes/1.png", face.transform.Find("eyes").GetComponent<SpriteRenderer>().sprite.name);

		// coming back to makeup starts a fresh face, and the Resources sprite outlived the first visit
		Loading.Create("MakeupPage");
		UnityHost.Run(0.5f);
		Assert.False(face);
		Assert.Null(GameDataManager.Instance.Makeup);
		Assert.True(Find<WFrame.PreloadKit>().GetComponent<SpriteRenderer>().sprite);
	}

	// ---- rules ----

	[Fact]
	public void PowderCountsStopAtFullAndTheBarCountsEveryAreaOfItsKind()
	{
		Open();
		var x = m_areas["xiurong"];
		// Twenty-four powder strokes make 72 out of 70; the 30 strokes here stop there, with the
		// bar at 72/420 and the guide gone.
		var d = Begin(m_powders["xiurongbi"]); // the brush before the powder does nothing
		Over(d, x[2], 5);
		UnityHost.Run(0.15f);
		Assert.Equal(0f, Alpha(x[2]));
		Assert.False(m_view.m_progressBg.activeSelf);
		End(d);

		d = Begin(m_powders["xiurong"]);
		Over(d, x[2], 30);
		UnityHost.Run(0.3f);
		Assert.Equal(72 / 420f, m_bar.fillAmount, 3);
		Assert.Equal(72 / 70f, Alpha(x[2]), 3);
		Assert.Equal(0f, Guide(x[2]), 3);
		Assert.Equal(1, Sounds("UI/shiny"));
		End(d);

		var h = m_areas["highline"];
		d = Begin(m_powders["highline"]); // below 1% the bar is set at once
		// One highline stroke is 3/350, about 0.0086, so the bar shows it after a single step.
		Over(d, h[1], 1);
		UnityHost.Step();
		Assert.Equal(3 / 350f, m_bar.fillAmount, 4);
		End(d);
	}

	[Fact]
	public void EachEyeTakesItsOwnTwentyDiamondsAndADiamondOnTheFaceStays()
	{
		Open();
		var pop = ShowPopup();
		var gem = pop.icons[3].GetChild(0).gameObject;
		for (int i = 0; i < 20; i++) pop.AddDiamod(gem);
		var top = pop._leftStickerContainer.GetChild(19);
		var under = pop._leftStickerContainer.GetChild(0);
		// The two diamonds are stacked on the same spot, and a press and release at that spot
		// leaves the bottom one in place.
		var at = under.position = top.position; // stacked: a press moves the one made last only
		Mouse(at, true);
		Mouse(at, false);
		Assert.Equal(at, under.position);
		Assert.NotEqual(at, top.position);

		// On the right eye, zone 3 shows only its third pen, and item 0 gives it the zone 3 sprite
		// 1.png while the left third pen stays without a texture.
		pop.onChangeStyle();
		pop.showSidebar((RectTransform)pop.container.Find("zones/3"));
		Assert.Equal(new[] { false, false, true }, Array.ConvertAll(pop._rightPens, p => p.gameObject.activeSelf));
		pop.onChangeRendererTexture((RectTransform)pop.icons[2].Find("item_0"));
		UnityHost.Run(0.1f);
		Assert.Equal(Zone + "3/1.png", pop._rightPens[2].sourceTex.name);
		Assert.Null(pop._leftPens[2].sourceTex);

		// Each eye has its own limit of twenty, so a diamond added to the right eye goes in
		// without the error sound.
		pop.AddDiamod(gem);
		Assert.Equal(20, pop._leftStickerContainer.childCount);
		Assert.Equal(1, pop._rightStickContainer.childCount);
		Assert.Equal(0, Sounds("UI/Error"));

		var dia = pop._rightStickContainer.GetChild(0);
		var eye = pop._rightStickContainer.parent.position;
		// Dragging the diamond onto the eye's centre keeps it there at scale 0.5, at 0.25 left of
		// the eye's x.
		Mouse(dia.position, true);
		Mouse(eye, true);
		Mouse(eye, false);
		UnityHost.Run(0.6f);
		Assert.True(dia);
		Assert.Equal(0.5f, dia.localScale.x, 3);
		Assert.Equal(eye.x - 0.25f, dia.position.x, 3);
	}

	[Fact]
	public void AStorePurchaseUnlocksTheShownIcons()
	{
		Open();
		m_ui.showEyeSidebar();
		Frames(2);
		var item = Bar.Find("item_2");
		// Item 2 carries a lock image and clicking it leaves the eyes sprite unset.
		Assert.NotNull(item.Find("lockImg"));
		Click(Bar, "item_2"); // no ad to watch here: it stays locked
		UnityHost.Run(0.1f);
		Assert.Null(m_view.eyes.sprite);

		// The purchase callback removes the lock image from the shown icon, after which item 2
		// gives eyes/2.
		m_page.onIapCallback();
		Frames(1);
		Assert.Null(item.Find("lockImg"));
		Click(Bar, "item_2");
		UnityHost.Run(0.1f);
		Assert.Equal(Img + "eyes/2.png", m_view.eyes.sprite.name);
	}
}
