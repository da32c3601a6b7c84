// Issue 5: the practice page and the skating race (practice, race, rank, podium, medals).
// The armature's clips are the host's part: EndClips sends PlayerController.onCallback with the name of the clip
// that has just finished, as the clips' animation events would.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Key = GameDataManager.SaveKey;

/// <summary>
/// Each test registers scene builders with UnityHost, loads a scene, advances frames or seconds,
/// and asserts on the objects it built. Helpers play the player's role: they tap, hold and drag,
/// and send the armature's clip callbacks.
/// </summary>
public class RaceTests : GameTest
{
	/// <summary>
	/// Sprite and texture names are asset paths, so the asserts compare names against these
	/// prefixes.
	/// </summary>
	const string D = "Assets/Game/Scenes/Dressup/Sprites/";
	const string R = "Assets/Game/Scenes/RacePage/Sprites/";
	/// <summary>
	/// EndClips only reports animator states whose names appear here; any other state stops it.
	/// </summary>
	static readonly string[] Clips = { "zhan-dakabu", "dakuabu", "1", "2", "3", "4", "dakuangu-zhan", "zhan", "end" };

	/// <summary>
	/// The base constructor has already reset UnityHost, so registrations made here survive into
	/// the test.
	/// </summary>
	public RaceTests()
	{
		// A fixed seed makes any random choices the pages make repeat from run to run.
		UnityEngine.Random.InitState(5);
		// An empty map scene lets tests that finish on the map load it and check the active
		// scene's name.
		UnityHost.RegisterScene("MapPage", () => { });
	}

	[Fact]
	public void PracticePageDressesTheModelInOrderCombsTheHairAndGoesToRacePractice()
	{
		// The practice page ends by loading RacePage, so that scene and its prefabs must be
		// registered first.
		RegisterRacePage();
		PracticeManager page = null;
		// The builder runs only when Loading loads the scene, so the page reference is captured
		// inside it.
		UnityHost.RegisterScene("PracticePage", () => page = BuildPracticePage());
		Loading.Create("PracticePage");
		Frames(4);
		// The hint hand starts on the dress, the first draggable.
		Assert.Equal(page.dragers[0].position, page.handTips.position);
		UnityHost.Run(2.3f);
		// About 2.3 s later it has moved to within 0.1 of the body target.
		Assert.True(Vector3.Distance(page.targets[0].position, page.handTips.position) < 0.1f);

		// Order is enforced: dropping shoes before the dress leaves the old shoe in place.
		Drag(page.dragers[1], page.targets[1].position);
		Assert.True(page.shoe.activeSelf);
		Assert.False(page.newShoe.activeSelf);

		Drag(page.dragers[0], page.targets[0].position);
		Assert.False(page.top.activeSelf || page.skirt.activeSelf || page.dragers[0].gameObject.activeSelf);
		Assert.True(page.uiDress.activeSelf && page.newDress.activeSelf);
		Assert.True(page.quanpingsmallParticle.GetComponentInChildren<ParticleSystem>().isPlaying);
		Drag(page.dragers[1], page.targets[1].position);
		Assert.False(page.shoe.activeSelf);
		Assert.True(page.newShoe.activeSelf && page.uiShoe.activeSelf);
		Drag(page.dragers[2], page.targets[2].position);
		Assert.True(page.glass.GetComponent<SpriteRenderer>().enabled);

		// Combing progress builds up over the drag: after 35 held frames the bar reads 0.5 to two
		// places.
		Drag(page.dragers[3], page.targets[3].position, 35);
		UnityHost.Run(0.2f);
		Assert.True(page.progressBg.activeSelf);
		Assert.Equal(0.5f, page.progressBg.transform.GetChild(0).GetComponent<Image>().fillAmount, 2);
		Assert.False(page.shortHair.activeSelf);
		// A second stroke of 36 frames completes the haircut, hides the comb and the bar, and
		// shows Next.
		Drag(page.dragers[3], page.targets[3].position, 36);
		Assert.True(page.shortHair.activeSelf);
		Assert.False(page.hair.activeSelf || page.comb.gameObject.activeSelf || page.progressBg.activeSelf);
		Assert.True(page.menuController.NextBtn.gameObject.activeSelf);

		page.enterPracticeScene();
		UnityHost.Run(2f);
		Assert.Equal("RacePage", SceneManager.GetActiveScene().name);
		Assert.True(Popup().tips.activeSelf);
	}

	[Fact]
	public void RacePracticeCountsFifteenMovesThenThanksOpensMapLevelTwo()
	{
		var page = LoadRace(true);
		// The practice run dresses the skater in a fixed shoe, whatever is saved.
		Assert.Equal(D + "shoes/xie-qian/xie-qian-3.png", Tex("xie-qian"));
		Assert.Null(Find<PracticeButtonController>());
		Popup().onClickTips();
		// After the tips are dismissed, practice buttons start to appear.
		var first = WaitFor<PracticeButtonController>();
		UnityHost.Run(4.3f);
		// Unity's == reports a destroyed object as null, so this proves the first button went away
		// by itself within 4.3 s.
		Assert.True(first == null);
		Assert.NotNull(Find<PracticeButtonController>());
		Assert.Equal("0 / 15", page.progressTxt.text);

		for (int i = 1; i <= 15; i++)
		{
			// Each finished move moves the counter up by one, 1 / 15 through 15 / 15.
			Move();
			Assert.Equal(i + " / 15", page.progressTxt.text);
		}
		UnityHost.Run(2f);
		var popup = Popup();
		Assert.True(popup.success.activeSelf);
		popup.onClickThanks();
		UnityHost.Run(3f);
		// Thanks on the success popup unlocks map level 2 and returns to the map.
		Assert.Equal(2, PlayerPrefs.GetInt("UnlockMapLevel"));
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void RaceWearsTheSavedOutfitScoresRanksAndHandsOutTheMedals()
	{
		var data = GameDataManager.Instance;
		// All four flags are set at once so that every later check reads true.
		data.isInHair = data.isInMakeup = data.isInDressup = data.isPracticeSuccess = true;
		data.setValueByKey(Key.top, "3");
		data.setValueByKey(Key.skirt, "3");
		data.setValueByKey(Key.shoe, "2");
		data.setValueByKey(Key.headwear, "2");
		data.setValueByKey(Key.earring, "2");
		data.setValueByKey(Key.hair, "Assets/Game/Scenes/HairPage/Sprites/hair_hou/7.png");
		data.setValueByKey(Key.hair_f, "Assets/Game/Scenes/HairPage/Sprites/hair_qian/7.png");
		var page = LoadRace();
		// The asserts pin the file each saved value maps to. For example, top "3" shows top-2 and
		// shoe "2" shows xie-hou-2; socks, which are not set, show socks 1.
		Assert.Equal(D + "dress/top/top-2.png", Tex("top"));
		Assert.Equal(D + "shoes/xie-hou/xie-hou-2.png", Tex("xie-hou"));
		Assert.Equal(D + "socks/l-foot/l-foot-1.png", Tex("l-foot"));
		Assert.Equal(D + "headwear/headwear-2.png", Attachment("hair-1").GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(D + "earring/2.png", Attachment("hair-1").GetChild(1).GetComponent<SpriteRenderer>().sprite.name);
		// Hair saved as HairPage paths is shown from the Dressup hair folders, with the same file
		// number.
		Assert.Equal(D + "hair/hair/7.png", Tex("hair-1"));
		Assert.Equal(D + "hair/hair_f/7.png", Tex("hair-0"));

		Assert.Same(page.m_sidebarIcons[0], page.m_sidebarContent.GetChild(0));
		// Next stays hidden until an item is picked in all four sidebar bars. Each pass opens bar
		// n and clicks the item_3 icon of bar n-1.
		for (int bar = 1; bar <= 4; bar++)
		{
			Assert.False(page.menuController.NextBtn.gameObject.activeSelf);
			page.showSidebarByIndex(bar);
			page.m_sidebarIcons[bar - 1].Find("item_3").GetComponent<ToolIconButton>().OnPointerClick(new PointerEventData(null));
			UnityHost.Run(0.1f);
		}
		Assert.Equal(R + "deng/3.png", page.deng.GetComponent<Image>().sprite.name);
		Assert.Equal(R + "diban/3.png", page.diban.GetChild(1).GetComponent<Image>().sprite.name);
		Assert.Equal(R + "weilan/3.png", page.weilan.GetChild(0).GetComponent<Image>().sprite.name);
		// Picking the third items also switches the music to bgs[2].
		Assert.True(Playing(page.bgs[2].name));
		Assert.True(page.menuController.NextBtn.gameObject.activeSelf);

		page.showRace();
		UnityHost.Run(1f);
		Assert.True(Popup().race.activeSelf);
		Assert.False(page.menuController.NextBtn.gameObject.activeSelf);
		Popup().onClickRace();
		// A tap at once scores "good", worth 1.
		Assert.Equal("good", Tap(0f));
		Assert.Equal(1, page.m_score);
		// A tap 0.45 s into the ring scores "cool", which raises the score from 1 to 4.
		Assert.Equal("cool", Tap(0.45f));
		Assert.Equal(4, page.m_score);
		var hold = WaitFor<PressButtonController>();
		hold.onPress();
		UnityHost.Run(2.3f);
		// After 2.3 s of holding, the score goes from 4 to 29, so the hold is worth 25.
		EndClips(); // its clips end before its five bars: the button goes, the race goes on
		UnityHost.Run(0.8f);
		Assert.Equal(29, page.m_score);
		// A tap at 0.8 s scores "perfect" and adds 5, from 29 to 34.
		Assert.Equal("perfect", Tap(0.8f));
		Assert.Equal(34, page.m_score);
		Race(0.8f, 3.1f);
		var rank = EndRace();
		// With perfect taps and full holds the third bar fills, the score reads 310, and the third
		// medal shows.
		Assert.Equal(1f, Bar(rank, 2), 2);
		Assert.Equal("310", rank.score_txt.text);
		Assert.True(rank.matelContainer.GetChild(2).gameObject.activeSelf);

		rank.Close();
		UnityHost.Run(2.6f);
		// Closing the rank slides podiumBg from x 10 to 0 and puts the player two levels under the
		// first place.
		Assert.Equal(0f, page.podiumBg.localPosition.x, 2);
		Assert.Same(page.podium.GetChild(0), page.player.transform.parent.parent);
		Assert.True(page.finger.gameObject.activeSelf);
		// Medals are handed out from third place to first, each stroked onto its own place and
		// given 1.1 s to settle.
		for (int m = 3; m >= 1; m--)
		{
			var tool = page.medalPlates[m - 1].GetComponentInChildren<CollisionTriggerTool>();
			Stroke(tool, page.podium.GetChild(m - 1).position);
			Assert.True(page.medals[m - 1].GetComponent<SpriteRenderer>().enabled);
			Assert.Same(page.podium.GetChild(m - 1), page.medals[m - 1].parent.parent.parent);
			Assert.False(tool.gameObject.activeSelf);
			UnityHost.Run(1.1f);
		}
		UnityHost.Run(1f);
		// Once all medals are placed, the camera button rises from y -200 to 200.
		Assert.Equal(200f, page.btnCamera.anchoredPosition.y, 1);

		page.onClickClose();
		UnityHost.Run(1f);
		// Closing after the race unlocks map level 8.
		Assert.Equal(8, PlayerPrefs.GetInt("UnlockMapLevel"));
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
	}

	// ---------- rules ----------

	[Fact]
	public void RaceWithNothingSavedWearsTheDefaultOutfit()
	{
		LoadRace();
		Assert.Equal(D + "dress/top/top-0.png", Tex("top"));
		Assert.Equal(D + "dress/skirt/skirt-0.png", Tex("skirt"));
		Assert.Equal(D + "shoes/xie-qian/xie-qian-1.png", Tex("xie-qian"));
		Assert.Equal(D + "socks/r-leg1/r-leg1-1.png", Tex("r-leg1"));
		Assert.Equal(D + "dot.png", Attachment("hair-1").GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
		// With no hair saved, the hair-1 material has no texture, so Tex returns null.
		Assert.Null(Tex("hair-1"));
	}

	[Fact]
	public void RaceButtonsComeOneAtATimeTwoTapsThenAHoldMissesShowAndAStuckOneIsPassed()
	{
		StartRace();
		var a = WaitFor<PlayButtonController>();
		UnityHost.Run(2.2f);
		// A ring left alone for 2.2 s shows its miss label at full scale and hides the ring.
		Assert.Equal(1f, a.miss.transform.localScale.x, 2);
		Assert.False(a.container.gameObject.activeSelf);
		var b = WaitFor<PlayButtonController>(a);
		// The next button appears only after the missed one is destroyed; a single PlayButton
		// exists at a time.
		Assert.True(a == null);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<PlayButtonController>());
		// Two tap buttons come first, then a hold button.
		var c = WaitFor<PressButtonController>();
		Assert.True(b == null);
		Assert.Null(Find<PlayButtonController>());
		UnityHost.Run(2.2f);
		Assert.Equal(1f, c.miss.transform.localScale.x, 2);
		Assert.False(c.container.gameObject.activeSelf);

		var d = WaitFor<PlayButtonController>();
		// The click gets no clip callbacks here, so the skater never finishes the move. About 10.5
		// s later a new button still appears.
		d.onClick();
		UnityHost.Run(9.5f);
		Assert.Null(Find<PlayButtonController>());
		UnityHost.Run(1f);
		Assert.NotNull(Find<PlayButtonController>());
	}

	[Fact]
	public void RaceRankFollowsTheShareOfTheTotalScore()
	{
		StartRace();
		Race(0.8f, 2.5f); // perfect taps, holds let go after four bars: 30 of 35 a round, second place
		// The third bar shows the race's share of the best score.
		Assert.Equal(0.8f, Bar(EndRace(), 2), 2);
	}

	[Fact]
	public void PracticeTimeOutFailsUnderNineMovesRetryStartsAgainAndNineMovesSucceed()
	{
		LoadRace(true);
		Popup().onClickTips();
		// 123 s with no moves runs past the practice time limit and shows the failure popup.
		UnityHost.Run(123f, 0.05f);
		Assert.True(Popup().faild.activeSelf);
		Assert.False(GameDataManager.Instance.isPracticeSuccess);

		Popup().onClickRetry();
		WaitFor<PracticeButtonController>();
		// Retry resets the counter to zero.
		Assert.Equal("0 / 15", RacePageManager.Instance.progressTxt.text);
		// Nine moves before the time runs out count as a success.
		for (int i = 0; i < 9; i++) Move();
		UnityHost.Run(123f, 0.05f);
		Assert.True(Popup().success.activeSelf);
		Assert.True(GameDataManager.Instance.isPracticeSuccess);
	}

	[Fact]
	public void RankPopupSumsThePagesPracticeAndRaceIntoScoreAndMedals()
	{
		GameDataManager.Instance.isInHair = GameDataManager.Instance.isInMakeup = GameDataManager.Instance.isInPractice = true;
		StartRace();
		Race(-1f, 0f);
		// A shorter wait reads the score while it is still counting up, between 20 and 140.
		var rank = EndRace(5.5f);
		Assert.InRange(int.Parse(rank.score_txt.text), 20, 140); // counting up
		UnityHost.Run(3.5f);
		// The bars come from the hair, makeup and practice flags set above and from a race with no
		// taps. They end at 0.7, 0.5 and 0.4, with a score of 160 and only the first two medals.
		Assert.Equal(0.7f, Bar(rank, 0), 2);
		Assert.Equal(0.5f, Bar(rank, 1), 2);
		Assert.Equal(0.4f, Bar(rank, 2), 2);
		Assert.Equal("160", rank.score_txt.text);
		Assert.True(rank.matelContainer.GetChild(0).gameObject.activeSelf && rank.matelContainer.GetChild(1).gameObject.activeSelf);
		Assert.False(rank.matelContainer.GetChild(2).gameObject.activeSelf);
	}

	// ---------- the player's and the clips' part ----------

	static T WaitFor<T>(T not = null) where T : Component
	{
		// Waits up to 1200 frames. It skips `not`, so a caller can wait for the next button while
		// the old one lingers.
		for (int i = 0; i < 1200; i++)
		{
			UnityHost.Step();
			var t = Find<T>();
			if (t != null && t != not)
			{
				// One more frame passes before the object is returned.
				UnityHost.Step();
				return t;
			}
		}
		// If nothing appears in time, the test fails with the type's name.
		throw new Exception("no " + typeof(T).Name);
	}

	static PracticePopup Popup() { return Find<PracticePopup>(); }

	static void EndClips()
	{
		// Walks the skater's clip chain. Each pass reads the current state and sends onCallback
		// with that clip's name, and the next pass reads the state again.
		var skater = RacePageManager.Instance.player;
		for (int i = 0; i < 8; i++)
		{
			var state = skater.player.animator.GetCurrentAnimatorStateInfo(0);
			string clip = Array.Find(Clips, state.IsName);
			// An unlisted state or "zhan" ends the walk; so does sending "end". Eight passes at
			// most keep a chain that never stops from looping forever.
			if (clip == null || clip == "zhan") return;
			skater.gameObject.SendMessage("onCallback", clip);
			if (clip == "end") return;
		}
	}

	// taps the next PlayButton that many seconds into its ring's run: the label it shows
	static string Tap(float after)
	{
		var b = WaitFor<PlayButtonController>();
		UnityHost.Run(after);
		b.onClick();
		// After the click, 0.3 s lets the label grow. The only label above half scale is the
		// rating, and its name is its field's name, as RingParts builds it.
		UnityHost.Run(0.3f);
		var shown = Array.Find(new[] { b.good, b.cool, b.perfect }, l => l.transform.localScale.x > 0.5f);
		EndClips();
		return shown.name;
	}

	static void Move()
	{
		// The clips are ended so that the next practice button can come.
		WaitFor<PracticeButtonController>().onClick();
		EndClips();
	}

	// plays on to the end of the race: each PlayButton tapped tapAt seconds after it comes (never when negative),
	// each PressButton held for hold seconds (let go before its five bars when shorter than 3)
	static void Race(float tapAt, float hold)
	{
		var page = RacePageManager.Instance;
		Component current = null;
		float age = 0;
		bool held = false;
		// Steps one frame at a time until the page reports the race finished. Whichever button is
		// on screen is tracked, and its age restarts whenever it changes.
		while (!page.isRaceFinish)
		{
			UnityHost.Step();
			Component b = Find<PlayButtonController>();
			if (b == null) b = Find<PressButtonController>();
			if (b != current) { current = b; age = 0; held = false; }
			// A negative tapAt watches only, so no button is ever tapped.
			if (b == null || tapAt < 0) continue;
			age += Time.deltaTime;
			var play = b as PlayButtonController;
			var press = b as PressButtonController;
			if (play != null && age >= tapAt)
			{
				play.onClick();
				EndClips();
			}
			else if (press != null && !held && age > 0.05f)
			{
				press.onPress();
				held = true;
			}
			else if (press != null && held && age > 0.05f + hold)
			{
				if (hold < 3f) press.onClick();
				EndClips();
			}
		}
	}

	static RankPopup EndRace(float wait = 9f)
	{
		// 3.5 s after the last button the final clips are ended; after `wait` more seconds the
		// rank popup is read.
		UnityHost.Run(3.5f);
		EndClips();
		UnityHost.Run(wait);
		return Find<RankPopup>();
	}

	/// <summary>
	/// The fill of the i-th of the three part images RegisterRacePage puts in the rank popup.
	/// </summary>
	static float Bar(RankPopup rank, int i) { return rank.progressContainer.GetChild(i).GetComponent<Image>().fillAmount; }

	static Vector3 ScreenOf(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

	static void Drag(Transform item, Vector3 to, int frames = 2)
	{
		// Presses over the item for one frame, then holds over the target for `frames` frames and
		// releases. The comb's progress depends on that count.
		UnityHost.SetMouse(ScreenOf(item.position), true);
		Frames(1);
		UnityHost.SetMouse(ScreenOf(to), true);
		Frames(frames);
		UnityHost.SetMouse(ScreenOf(to), false);
		Frames(1);
	}

	static Transform Attachment(string name) { return RacePageManager.Instance.player.player.GetAttachmentByName(name).transform; }

	/// <summary>
	/// The attachment's material texture name, or null when it has none.
	/// </summary>
	static string Tex(string attachment)
	{
		var t = Attachment(attachment).GetComponent<Renderer>().material.mainTexture;
		return t == null ? null : t.name;
	}

	static RacePageManager LoadRace(bool practice = false)
	{
		// Set before the scene loads, so the page starts in practice or race mode. The practice
		// page gets 2 s to settle instead of 1.5 s.
		GameDataManager.Instance.isPractice = practice;
		RegisterRacePage();
		Loading.Create("RacePage");
		UnityHost.Run(practice ? 2f : 1.5f);
		return RacePageManager.Instance;
	}

	static void StartRace()
	{
		var page = LoadRace();
		// Every bar must have a pick before the race can be shown, so item_1 is clicked in each of
		// the four.
		for (int bar = 0; bar < 4; bar++)
			page.m_sidebarIcons[bar].Find("item_1").GetComponent<ToolIconButton>().OnPointerClick(new PointerEventData(null));
		page.showRace();
		UnityHost.Run(1f);
		Popup().onClickRace();
	}

	// ---------- scenes and prefabs, as they hold what the scripts reference ----------

	static Image Img(string name, Transform parent, bool active = true, float scale = 1f)
	{
		var img = UI(name, parent, active).gameObject.AddComponent<Image>();
		img.transform.localScale = Vector3.one * scale;
		return img;
	}

	/// <summary>
	/// The object is registered as a resource under its own name, and the component is returned so
	/// that its fields can be set.
	/// </summary>
	static T Prefab<T>(string name) where T : Component
	{
		var go = Make(name, null, true);
		UnityHost.RegisterResource(name, go);
		return go.AddComponent<T>();
	}

	static GameObject[] Children(Transform parent, string name, int n, bool active)
	{
		var list = new GameObject[n];
		for (int i = 0; i < n; i++) list[i] = UI(name + i, parent, active).gameObject;
		return list;
	}

	static Transform Scene(string name, out Transform canvas)
	{
		// The root stays inactive while the builders fill in fields, and each builder activates it
		// last.
		var root = Inactive(name);
		MakeCamera(root.transform);
		canvas = MakeCanvas(root.transform);
		return root.transform;
	}

	static Transform Sprite(string name, Transform parent, Vector3 pos, bool collider = false) { return MakeSprite(name, parent, pos, collider).transform; }

	static PracticeManager BuildPracticePage()
	{
		Transform canvas;
		var root = Scene("PracticePage", out canvas);
		var page = Make("PracticeManager", root).AddComponent<PracticeManager>();
		page.menuController = MakeMenu(canvas);
		page.quanpingsmallParticle = Particles("quanpingsmall", root);
		var model = Make("model", root).transform;
		// A model part: a sprite at the model's origin, shown or hidden.
		GameObject Part(string name, bool shown = true)
		{
			var part = Sprite(name, model, Vector3.zero).gameObject;
			part.SetActive(shown);
			return part;
		}
		page.top = Part("top");
		page.skirt = Part("skirt");
		page.newDress = Part("newDress", false);
		page.uiDress = UI("uiDress", canvas, false).gameObject;
		page.shoe = Part("shoe");
		page.newShoe = Part("newShoe", false);
		page.uiShoe = UI("uiShoe", canvas, false).gameObject;
		page.glass = Part("glass");
		page.glass.GetComponent<SpriteRenderer>().enabled = false;
		page.hair = Part("hair");
		page.shortHair = Part("shortHair", false);
		// Draggables and targets pair by index: dress with body, shoes with feet, glasses with
		// face, comb with head. Each has a 0.5 by 0.5 collider.
		page.dragers = new[] { Sprite("dress", root, new Vector3(-3, -4), true), Sprite("shoes", root, new Vector3(-1, -4), true),
			Sprite("glasses", root, new Vector3(1, -4), true), Sprite("comb", root, new Vector3(3, -4), true) };
		foreach (var d in page.dragers) d.gameObject.AddComponent<SpriteDrag>();
		page.comb = page.dragers[3];
		page.targets = new[] { Sprite("body", model, Vector3.zero, true), Sprite("feet", model, new Vector3(0, -2.5f), true),
			Sprite("face", model, new Vector3(-1.5f, 2.5f), true), Sprite("head", model, new Vector3(1.5f, 2.5f), true) };
		page.handTips = UI("hand", canvas);
		page.progressBg = UI("progressBg", canvas, false).gameObject;
		Img("progress", page.progressBg.transform);
		root.gameObject.SetActive(true);
		return page;
	}

	// a race button's images: the ring's parts in its container, the miss/good/cool/perfect labels beside it at scale 0
	static void RingParts(Component button, RectTransform ring)
	{
		// Goes by reflection over the button's public Image fields. A field whose name appears in
		// the label string becomes a label at scale 0 on the button; any other field becomes a
		// ring part at scale 1 in the container.
		foreach (var f in button.GetType().GetFields())
		{
			if (f.FieldType != typeof(Image)) continue;
			bool label = "miss good cool perfect".Contains(f.Name);
			f.SetValue(button, Img(f.Name, label ? button.transform : ring, true, label ? 0f : 1f));
		}
	}

	static void RegisterRacePage()
	{
		RegisterPrefabs();

		var practice = MakePopup<PracticePopup>("PracticePopup");
		var box = practice.container;
		practice.tips = UI("tips", box, false).gameObject;
		practice.success = UI("success", box, false).gameObject;
		practice.faild = UI("faild", box, false).gameObject;
		practice.race = UI("race", box, false).gameObject;
		practice.count = UI("count", box, false).gameObject;
		// The countdown gets three hidden number images.
		Children(practice.count.transform, "n", 3, false);

		var rank = MakePopup<RankPopup>("RankPopup");
		rank.matelContainer = UI("medals", rank.container);
		Children(rank.matelContainer, "medal", 3, false);
		rank.progressContainer = UI("parts", rank.container);
		// Three rank bars, each an Image with a Text child, matching the indices Bar reads.
		for (int i = 0; i < 3; i++) Make("text", Img("part" + i, rank.progressContainer).transform, true).AddComponent<Text>();
		rank.score_txt = Make("score", rank.container, true).AddComponent<Text>();

		Prefab<PracticeButtonController>("PracticeButton").gameObject.AddComponent<Image>();

		var play = Prefab<PlayButtonController>("PlayButton");
		RingParts(play, play.container = UI("ring", play.transform));
		var press = Prefab<PressButtonController>("PressButton");
		RingParts(press, press.container = UI("box", press.transform));
		// Four lines of five bars each under the hold box.
		press.lines = new RectTransform[4];
		for (int i = 0; i < 4; i++)
		{
			press.lines[i] = UI("line" + i, press.container, false);
			for (int j = 0; j < 5; j++) Img("bar" + j, press.lines[i]);
		}

		// The builder runs on every load, so each load gets fresh objects.
		UnityHost.RegisterScene("RacePage", BuildRacePage);
	}

	static void BuildRacePage()
	{
		Transform canvas;
		var root = Scene("RacePage", out canvas);
		var page = Make("RacePageManager", root).AddComponent<RacePageManager>();
		page.menuController = MakeMenu(canvas);
		page.popupParticle = Particles("popupParticle", root);
		page.missionParticle = Particles("missionParticle", root);
		page.missionParticle.gameObject.SetActive(false);
		page.bgsounds = new AudioClip[2];
		page.bgs = new AudioClip[4];
		// Writes to bgsounds overwrite in pairs: i 0 and 1 both go to bgsounds[0], which keeps
		// music1, and bgsounds[1] keeps music3.
		for (int i = 0; i < 4; i++) page.bgs[i] = page.bgsounds[i / 2] = AudioClip.Create("music" + i, 44100, 1, 44100, false);

		var armature = MakeSkater(root);
		page.player = armature.gameObject.AddComponent<PlayerController>();
		// The controller's player field is the armature, which Attachment and EndClips read
		// through.
		page.player.player = armature;

		page.bg = Make("bg", canvas).AddComponent<BackgroundController>();
		page.rbg = Make("rbg", canvas).AddComponent<BackgroundController>();
		page.bg.gameObject.AddComponent<RawImage>();
		page.rbg.gameObject.AddComponent<RawImage>();
		page.deng = Img("deng", canvas).rectTransform;
		page.diban = UI("diban", canvas);
		page.weilan = UI("weilan", canvas);
		for (int i = 0; i < 2; i++) { Img("l" + i, page.diban); Img("l" + i, page.weilan); }

		page.progress = Img("progress", UI("progressBar", canvas, false));
		page.progressTxt = Make("progressTxt", canvas, true).AddComponent<Text>();
		page.sidebar = UI("sidebar", canvas);
		page.m_sidebarContent = UI("content", page.sidebar);
		page.m_iconsContent = UI("icons", page.sidebar);
		page.m_benchContent = UI("bench", canvas);
		for (int i = 0; i < 4; i++) Img("on", UI("n", UI("tab" + i, page.m_benchContent)));
		page.dones = Children(canvas, "done", 4, false);
		page.btnCamera = UI("btnCamera", canvas);
		// The camera button starts at y -200; the race test expects it at 200 after the medals.
		page.btnCamera.anchoredPosition = new Vector2(0, -200);
		page.finger = UI("finger", canvas, false);

		page.podiumBg = Make("podiumBg", root).transform;
		// The podium background starts off at x 10, and the race test expects it at 0 after the
		// rank closes.
		page.podiumBg.localPosition = new Vector3(10, 0);
		page.podium = Make("podium", root).transform;
		page.medals = new Transform[3];
		page.medalPlates = new RectTransform[3];
		// Plate i is wired to onHoverMedal1, onHoverMedal2 or onHoverMedal3 by index.
		var hover = new UnityEngine.Events.UnityAction<CollisionTriggerTool>[] { page.onHoverMedal1, page.onHoverMedal2, page.onHoverMedal3 };
		for (int i = 0; i < 3; i++)
		{
			// Places stand at x -2.5, 0 and 2.5 with y -2. Their 2 by 3 colliders catch a medal
			// stroked to the place's position.
			var place = Sprite("place" + i, page.podium, new Vector3(2.5f * i - 2.5f, -2), true);
			place.GetComponent<BoxCollider2D>().size = new Vector2(2, 3);
			// A stand under the place and a slot under the stand give the nesting that the player
			// and medal parent checks count.
			Make("slot", Sprite("stand", place, place.position));
			page.medals[i] = Sprite("medal" + i, page.podiumBg, Vector3.zero);
			page.medals[i].GetComponent<SpriteRenderer>().enabled = false;
			page.medalPlates[i] = UI("plate" + i, canvas);
			var medal = UI("medal", page.medalPlates[i]);
			// Each draggable medal starts at y 3.5 above its place, and its only collider is that
			// place, so it triggers over its own place alone.
			medal.position = new Vector3(2.5f * i - 2.5f, 3.5f);
			medal.gameObject.AddComponent<UGUIDrag>();
			var tool = medal.gameObject.AddComponent<CollisionTriggerTool>();
			tool.colliders = new Collider2D[] { place.GetComponent<BoxCollider2D>() };
			tool.onHoverEvent.AddListener(hover[i]);
		}
		root.gameObject.SetActive(true);
	}
}
