/*
 * Builds the spa page scene in code, loads it, and drives each of its steps through the view's
 * hover and click handlers: spots squeezed or covered, the eye mask and wax strip countdowns,
 * fading dark circles, steam, freckles and dirt, eyebrow dye, and the menu's walk back to the map.
 * LoadSpa registers a factory that fills the view, page and tool fields as it builds the scene, so
 * every test calls it first and only then reads those fields. Tools are moved with Stroke, Drag
 * and Drop, time with UnityHost.Run and Frames. Sounds are checked either by Playing or by the
 * audio manager's not-found warning.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SpaTests : GameTest
{
	/// <summary>
	/// Set inside the scene factory when the scene loads, so they are null until LoadSpa has run.
	/// </summary>
	SpapageManager page;
	SpaGameViewController view;
	/// <summary>
	/// Each tool is made by Tool with the view handler it calls and the colliders it may hover; the
	/// tests drive them by reference.
	/// </summary>
	CollisionTriggerTool squeezer, ointment, eyeMask, darkTool, steamTool, freckleTool, cleanser;
	SpriteRenderer steam, dirt, freckles;
	/// <summary>
	/// Both circles are targets of darkTool; the dark circle test fades the first and checks that
	/// the second is untouched.
	/// </summary>
	SpriteRenderer[] circles = new SpriteRenderer[2];
	Transform eyes, nose;

	// the spa scene as it holds the objects the page scripts reference; tools wired to the view as the scene wires them
	void LoadSpa()
	{
		RegisterPrefabs();
		// Only these four paths get clips, so Spa/ticking can be checked with Playing; other
		// sounds the page asks for show up as the not-found warning that Asked reads.
		foreach (var p in new[] { "Spa/6", "Spa/7", "Spa/9", "Spa/ticking" }) Clip(p, 2);
		// A bare MapPage scene, so the Done button in the last test has a scene to load.
		UnityHost.RegisterScene("MapPage", () => Make("MapPage"));
		UnityHost.RegisterScene("SpaPage", () =>
		{
			// The root stays inactive while the view and page fields are assigned, so their
			// components only wake at root.SetActive(true) at the end of the factory, with every
			// reference already set.
			var root = Inactive("SpaPage");
			var r = root.transform;
			MakeCamera(r);
			var v = Make("View", r);
			v.AddComponent<SpriteLayerInputManager>();
			view = v.AddComponent<SpaGameViewController>();
			page = Make("Page", r).AddComponent<SpapageManager>();
			page.gameViewController = view;
			page.uiController = Make("UI", r).AddComponent<SpaUIController>();
			// The last test reaches the menu's bench child 5 after five Next clicks.
			page.menuController = MakeMenu(r, 6, view.onPageChange);

			view.ances = new Transform[7];
			// Each spot keeps its children in a fixed order that the tests read by index: 0 the
			// cover, starting transparent; 1 the spot sprite; 2 the pop, starting at scale zero.
			// Spots sit one unit apart from x -3 to 3 at y 4, each with a collider because the
			// squeezer and the ointment hover them.
			for (int i = 0; i < 7; i++)
			{
				var a = MakeSprite((i + 1).ToString(), r, new Vector3(-3 + i, 4), true).transform;
				MakeSprite("cover", a, Vector3.zero).color = new Color(1, 1, 1, 0);
				MakeSprite("spot", a, Vector3.zero);
				MakeSprite("pop", a, Vector3.zero).transform.localScale = Vector3.zero;
				view.ances[i] = a;
			}
			eyes = MakeSprite("eyes", r, new Vector3(0, 1), true).transform;
			// With the eyes at y 1 and height 1.2, the box spans y 0.4 to 1.6 and x -1.5 to 1.5,
			// so it lies under the halves' centres at (±1, 1.5) where the tests click.
			eyes.GetComponent<BoxCollider2D>().size = new Vector2(3, 1.2f); // under the mask's halves, made first
			// The halves start inactive at z -0.5, in front of the eyes; the mask stroke turns
			// them on and a click on each one lifts it.
			view.leftEyeMask = MakeSprite("left", r, new Vector3(-1, 1.5f, -0.5f), true).gameObject;
			view.rightEyeMask = MakeSprite("right", r, new Vector3(1, 1.5f, -0.5f), true).gameObject;
			view.leftEyeMask.SetActive(false);
			view.rightEyeMask.SetActive(false);
			view.redEyeLeft = MakeSprite("redL", r, new Vector3(-1, 2));
			view.redEyeRight = MakeSprite("redR", r, new Vector3(1, 2));
			view.progress = Make("progress", r);
			Make("bg", view.progress.transform);
			// Digits "1" to "5" are the children of child 1 of progress, which is what Digit
			// reads; index 4 is "5".
			var digits = Make("digits", view.progress.transform).transform;
			for (int i = 1; i <= 5; i++) Make(i.ToString(), digits).SetActive(false);
			view.progress.SetActive(false);
			view.steamProgress = Make("steamProgress", r, true);
			// The steam bar's fill is child 0 of steamProgress and starts empty; the steam test
			// reads its fillAmount.
			Make("fill", view.steamProgress.transform, true).AddComponent<Image>().fillAmount = 0;
			view.steamProgress.SetActive(false);
			view.handtips = UI("handtips", r, false);

			nose = MakeSprite("nose", r, Vector3.zero, true).transform;
			view.heitou = MakeSprite("heitou", r, Vector3.zero);
			view.bitieTools = new CollisionTriggerTool[3];
			// Strip i is child i-1 of the nose and bitieTools[i-1] is its tool, so a tool and its
			// strip share an index, and every tool targets the nose's collider. Each strip shows
			// its "on" child and hides its "off" child, and pulling the strip off swaps them.
			for (int i = 1; i <= 3; i++)
			{
				var strip = MakeSprite(i.ToString(), nose, Vector3.zero, true).transform;
				Make("on", strip);
				Make("off", strip).SetActive(false);
				strip.gameObject.SetActive(false);
				view.bitieTools[i - 1] = Tool("bitie" + i, r, view.onHoverBitie, nose.GetComponent<Collider2D>());
			}

			var eyeTool = Make("eyeMaskTool", r, true);
			// The tool's own Image stands for the left half and the child "half" Image for the
			// right; the mask test checks that each comes back when its half is lifted.
			view.eyeMaskToolLeft = eyeTool.AddComponent<Image>();
			view.eyeMaskToolRight = Make("half", eyeTool.transform, true).AddComponent<Image>();
			eyeMask = Tool(eyeTool, view.onHoverEyeMask, eyes.GetComponent<Collider2D>());

			// One collider array shared by the squeezer and the ointment, so both can reach all
			// seven spots.
			var spots = view.ances.Select(a => a.GetComponent<Collider2D>()).ToArray();
			squeezer = Tool("squeezer", r, view.onHoverAcne, spots);
			ointment = Tool("ointment", r, view.onHoverYaogao, spots);
			circles[0] = MakeSprite("1", r, new Vector3(-1, -1.5f), true);
			circles[1] = MakeSprite("2", r, new Vector3(1, -1.5f), true);
			darkTool = Tool("eyeCream", r, view.onHoverBlackEye, circles[0].GetComponent<Collider2D>(), circles[1].GetComponent<Collider2D>());
			steam = MakeSprite("steam", r, new Vector3(0, -2.5f), true);
			steamTool = Tool("steamer", r, view.onHoverSteam, steam.GetComponent<Collider2D>());
			// Only the steam tool also reports leaving its target.
			steamTool.onHoverOutEvent.AddListener(view.onHoverOutSteam);
			freckles = MakeSprite("freckles", r, new Vector3(-2.5f, -1.5f), true);
			freckleTool = Tool("freckleCream", r, view.onHoverFreckle, freckles.GetComponent<Collider2D>());
			dirt = MakeSprite("dirt", r, new Vector3(2.5f, -1.5f), true);
			cleanser = Tool("cleanser", r, view.onHoverDirty, dirt.GetComponent<Collider2D>());

			var brow = Make("brow", r);
			brow.transform.position = new Vector3(0, 3);
			// The brow is at y 3 with a 1 by 0.5 collider, matching a 100 by 50 pixel sprite at
			// Sprite.Create's default 100 pixels per unit. Its x range is -0.5 to 0.5, so the
			// click at (2, 3) in the dye test misses it.
			brow.layer = LayerMask.NameToLayer("meihei");
			brow.AddComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
			brow.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(100, 50), new Rect(0, 0, 100, 50), new Vector2(0.5f, 0.5f));
			view.meihei = brow.AddComponent<RenderTexturePainter>();
			// The dye colour is read back from the painted canvas as r 0.4. The dye test presses
			// at the canvas centre (50, 25) with this 10 pixel pen and expects pixel (5, 5), far
			// outside it, to stay transparent.
			view.meihei.sourceTexture = Fill(new Texture2D(100, 50), new Color(0.4f, 0.2f, 0.1f, 1));
			view.meihei.penTex = Fill(new Texture2D(10, 10), Color.white);
			view.meiheiBottle = Make("bottle", r);
			view.meiheiBottle.SetActive(false);
			view.meiheiBtn = Make("meiheiBtn", r);
			view.meiheiBtn.SetActive(false);
			view.meiheiPos = new Transform[4];
			// Four points along the brow at x -0.5, -0.2, 0.1 and 0.4; the dye hint first appears
			// at the first of them.
			for (int i = 0; i < 4; i++)
			{
				view.meiheiPos[i] = Make("pos" + i, r).transform;
				view.meiheiPos[i].position = new Vector3(-0.5f + i * 0.3f, 3);
			}
			root.SetActive(true);
		});
		Loading.Create("SpaPage");
		// Three frames let the load finish before a test reads the view and page fields.
		Frames(3);
	}

	static Texture2D Fill(Texture2D t, Color c)
	{
		// Every pixel gets the same colour; SetPixels takes width times height values, 5,000 for
		// the brow.
		t.SetPixels(Enumerable.Repeat(c, t.width * t.height).ToArray());
		return t;
	}

	/// <summary>
	/// True once the audio manager has logged that it found no clip for this path, which is how a
	/// request for a sound without a registered clip shows.
	/// </summary>
	static bool Asked(string sound) { return UnityHost.log.Contains("Warning: [AudioManager] clip not found: " + sound); }

	static float Alpha(Transform t) { return t.GetComponent<SpriteRenderer>().color.a; }

	/// <summary>
	/// Child 1 of progress is "digits", so Digit(4) is the "5" and Digit(2) the "3".
	/// </summary>
	Transform Digit(int i) { return view.progress.transform.GetChild(1).GetChild(i); }

	[Fact]
	public void SqueezingASpotClearsItWithPraiseAndOintmentCoversAndHidesASpot()
	{
		LoadSpa();
		Assert.Equal("SpaPage", SceneManager.GetActiveScene().name);
		Assert.Null(Loading.current);
		// The page asks for its opening voice line as it loads.
		Assert.True(Asked("spa/vo/0"));

		var spot = view.ances[2];
		// A stroke of 20 leaves the spot whole and makes no squeeze sound; only the next stroke
		// finishes it.
		Stroke(squeezer, spot.position, 20);
		UnityHost.Run(1.5f);
		Assert.Equal(1f, Alpha(spot.GetChild(1)));
		Assert.False(Asked("Spa/pimple_squezz"));

		Stroke(squeezer, spot.position);
		UnityHost.Run(0.3f);
		Assert.True(Asked("Spa/pimple_squezz"));
		// Within 0.3 s the pop has grown to full size; 1.2 s later both the spot and the pop have
		// faded out.
		Assert.Equal(Vector3.one, spot.GetChild(2).localScale);
		UnityHost.Run(1.2f);
		Assert.Equal(0f, Alpha(spot.GetChild(1)));
		Assert.Equal(0f, Alpha(spot.GetChild(2)));
		// The page's own AudioSource is still playing after the spot clears.
		Assert.True(page.GetComponent<AudioSource>().isPlaying);
		Stroke(squeezer, spot.position, 30); // a finished spot ignores further strokes
		// A single log line for the squeeze sound shows that the extra stroke on the finished spot
		// did not play it again.
		Assert.Single(UnityHost.log, l => l.EndsWith("Spa/pimple_squezz"));

		var other = view.ances[5];
		// The ointment works on another spot: half a second in, its cover is partly faded in while
		// the spot is still active, and by 1.1 s the whole spot is switched off.
		Stroke(ointment, other.position);
		Assert.True(Asked("Spa/ointment"));
		UnityHost.Run(0.5f);
		Assert.True(other.gameObject.activeSelf);
		Assert.InRange(Alpha(other.GetChild(0)), 0.1f, 0.9f);
		UnityHost.Run(0.6f);
		Assert.False(other.gameObject.activeSelf);
	}

	[Fact]
	public void EyeMaskGoesOnForAFiveSecondCountDownThenEachHalfLiftsOnClick()
	{
		LoadSpa();
		// One stroke over the eyes takes both mask images off the tool, shows both halves, blocks
		// input with a BlockLayer and starts the ticking countdown.
		Stroke(eyeMask, eyes.position);
		Assert.False(view.eyeMaskToolLeft.enabled);
		Assert.False(view.eyeMaskToolRight.enabled);
		Assert.False(view.redEyeLeft.enabled || view.redEyeRight.enabled);
		Assert.True(view.leftEyeMask.activeSelf && view.rightEyeMask.activeSelf);
		Assert.True(view.progress.activeSelf);
		Assert.NotNull(Find<BlockLayer>());
		Assert.True(Playing("Spa/ticking"));
		// Two frames in, the digit shown is "5"; 2.5 s later only the "3" of the five digits is
		// active.
		Frames(2);
		Assert.True(Digit(4).gameObject.activeSelf);
		UnityHost.Run(2.5f);
		Assert.Equal(new[] { false, false, true, false, false }, Enumerable.Range(0, 5).Select(i => Digit(i).gameObject.activeSelf));

		// A second stroke during the countdown. About 5.5 s after the first stroke the count has
		// ended, the block and the ticking are gone, the alarm has been asked for and the hint
		// points at the left half.
		Stroke(eyeMask, eyes.position);
		UnityHost.Run(3f);
		Assert.False(view.progress.activeSelf);
		Assert.Null(Find<BlockLayer>());
		Assert.False(Playing("Spa/ticking"));
		Assert.True(Asked("Spa/alarm_clock"));
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.Equal(view.leftEyeMask.transform.position, view.handtips.position);

		// Each half lifts on its own: a click hides the hint, slides that half to local y -5
		// within 0.6 s and gives back only its own tool image.
		Click(view.leftEyeMask.transform.position);
		Assert.False(view.handtips.gameObject.activeSelf);
		UnityHost.Run(0.6f);
		Assert.Equal(-5f, view.leftEyeMask.transform.localPosition.y, 3);
		Assert.True(view.eyeMaskToolLeft.enabled);
		Assert.False(view.eyeMaskToolRight.enabled);

		Click(view.rightEyeMask.transform.position);
		UnityHost.Run(0.6f);
		Assert.Equal(-5f, view.rightEyeMask.transform.localPosition.y, 3);
		Assert.True(view.eyeMaskToolRight.enabled);
	}

	[Fact]
	public void AWaxStripLaidOnTheSkinCountsDownAndAClickPullsItOffAndGivesTheToolBack()
	{
		LoadSpa();
		// Tool 1 lays strip child 1 of the nose and hides itself. The nose's collider, which every
		// strip tool targets, is turned off while the strip is on.
		var tool = view.bitieTools[1];
		Stroke(tool, nose.position);
		var strip = nose.GetChild(1);
		Assert.True(strip.gameObject.activeSelf);
		Assert.False(nose.GetChild(0).gameObject.activeSelf);
		Assert.False(tool.gameObject.activeSelf);
		Assert.False(nose.GetComponent<Collider2D>().enabled);
		Assert.True(view.progress.activeSelf);

		// After 5.5 s the countdown has ended and the hint points at the strip.
		UnityHost.Run(5.5f);
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.Equal(strip.position, view.handtips.position);

		// The click hides the hint. 0.6 s later the strip shows its "off" child instead of "on",
		// wax_off has been asked for and heitou is disabled; 0.5 s after that the strip hides and
		// the tool returns with its drag enabled.
		Click(strip.position);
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
		// The circles fade separately: 35 moves halve the first one's alpha and 36 more clear it,
		// while the second keeps alpha 1.
		Stroke(darkTool, circles[0].transform.position, 35);
		UnityHost.Run(0.2f);
		Assert.Equal(0.5f, circles[0].color.a, 2);
		Stroke(darkTool, circles[0].transform.position, 36);
		UnityHost.Run(0.2f);
		Assert.Equal(0f, circles[0].color.a, 3);
		Assert.Equal(1f, circles[1].color.a);

		// Steam fades only while the tool is held over it, with the bar's fill and the steam's
		// alpha moving together: 100 moves give 0.5 on both, and 101 more reach 1 and 0.
		Drag(steamTool, steam.transform.position, 100);
		UnityHost.Run(0.2f);
		var bar = view.steamProgress.transform.GetChild(0).GetComponent<Image>();
		Assert.True(view.steamProgress.activeSelf);
		Assert.Equal(0.5f, bar.fillAmount, 2);
		Assert.Equal(0.5f, steam.color.a, 2);
		// Dropping the tool hides the bar.
		Drop(steamTool);
		Assert.False(view.steamProgress.activeSelf);
		Stroke(steamTool, steam.transform.position, 101);
		UnityHost.Run(0.2f);
		Assert.Equal(1f, bar.fillAmount, 2);
		Assert.Equal(0f, steam.color.a, 3);
		Drag(steamTool, steam.transform.position, 5); // done stays done, its bar no longer shows
		Assert.False(view.steamProgress.activeSelf);
		Drop(steamTool);

		// After 69 moves the freckles are near zero but not at it; two more moves clear them.
		Stroke(freckleTool, freckles.transform.position, 69);
		UnityHost.Run(0.2f);
		Assert.InRange(freckles.color.a, 0.001f, 0.05f);
		Stroke(freckleTool, freckles.transform.position, 2);
		UnityHost.Run(0.2f);
		Assert.Equal(0f, freckles.color.a, 3);

		// Dirt needs only one stroke and is gone 1.1 s later.
		Stroke(cleanser, dirt.transform.position);
		UnityHost.Run(1.1f);
		Assert.Equal(0f, dirt.color.a, 3);
	}

	[Fact]
	public void EyebrowDyePaintsUnderThePressNotBesideItAndReleaseShowsTheButton()
	{
		LoadSpa();
		// onClickMeihei is called directly; the bottle appears, and so does the hint at the first
		// brow point.
		view.onClickMeihei();
		Assert.True(view.meiheiBottle.activeSelf);
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.Equal(view.meiheiPos[0].position, view.handtips.position);
		var sprite = view.meihei.GetComponent<SpriteRenderer>().sprite;
		// Pressing off the brow leaves the very same sprite object in place, which Assert.Same
		// checks by reference.
		Click(new Vector3(2, 3)); // beside the brows: nothing painted
		Assert.Same(sprite, view.meihei.GetComponent<SpriteRenderer>().sprite);
		Assert.True(view.handtips.gameObject.activeSelf);
		Assert.False(view.meiheiBtn.activeSelf);

		var brow = view.meihei.transform;
		// Pressing on the brow swaps in a painted canvas sprite and hides the bottle. The canvas
		// centre takes the source colour at full alpha while a corner stays transparent, and the
		// button waits for the release.
		Mouse(brow.position, true);
		Assert.False(view.meiheiBottle.activeSelf);
		var canvas = brow.GetComponent<SpriteRenderer>().sprite.texture as Texture2D;
		var painted = canvas.GetPixel(50, 25);
		Assert.Equal(1f, painted.a, 3);
		Assert.Equal(0.4f, painted.r, 2);
		Assert.Equal(0f, canvas.GetPixel(5, 5).a);
		Assert.False(view.meiheiBtn.activeSelf);

		Mouse(brow.position, false);
		Assert.False(view.handtips.gameObject.activeSelf);
		Assert.True(view.meiheiBtn.activeSelf);
	}

	[Fact]
	public void EachStepHidesBarsAndTipsTheLastShowsDoneAndDoneOpensMapLevelThree()
	{
		// The first Next click has to hide the steam bar, the progress and the hint left over from
		// earlier steps.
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

		// Four more clicks reach the last step, bench child 5, where the Yes button shows.
		for (int i = 0; i < 4; i++) menu.onNextClick();
		Assert.True(menu.bench.transform.GetChild(5).gameObject.activeSelf);
		Assert.True(menu.YesBtn.gameObject.activeSelf);

		// Yes saves map level 3 both in PlayerPrefs and in BasePageManager.sharedData, and the map
		// scene is active within a second.
		menu.onYesClick();
		Assert.Equal(3, PlayerPrefs.GetInt("UnlockMapLevel"));
		Assert.Equal(3, BasePageManager.sharedData["UnlockedMap"]);
		UnityHost.Run(1f);
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
	}
}
