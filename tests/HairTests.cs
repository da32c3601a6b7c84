/*
 * Tests the hair page end to end: LoadHair builds a HairPage scene by hand and loads it through
 * Loading, and each test then drives the view's click handlers and the tools' strokes. The scene
 * builder wires a HairPageManager, a HairGameViewManager and a HairUIController to sprites,
 * particles, icon bars and drag tools. Simulated time moves forward with UnityHost.Run, and the
 * tests assert on sprite visibility, alpha, scale, saved paths and the menu buttons. The fields
 * are filled only when the registered scene builder runs, so every test calls LoadHair before
 * touching them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// drives the tools through GameTest's drag helpers (the EventSystem's drag calls on a CollisionTriggerTool)
public class HairTests : GameTest
{
	HairPageManager page;
	HairGameViewManager view;
	HairUIController ui;
	MenuController menu;
	/// <summary>
	/// The six drag tools made in LoadHair; tests stroke these rather than calling the view's hover
	/// handlers directly.
	/// </summary>
	CollisionTriggerTool shampoo, conditioner, dryer, comb, colorComb, perfume;
	/// <summary>
	/// The five conditioner areas. They start fully transparent, and their colliders are the
	/// targets of the conditioner tool.
	/// </summary>
	SpriteRenderer[] areas = new SpriteRenderer[5];
	Transform hairArea;

	/// <summary>
	/// Assertions compare sprite names against this prefix plus a sub-path, since the page's
	/// sprites carry their asset path as their name.
	/// </summary>
	const string Art = "Assets/Game/Scenes/HairPage/Sprites/";

	/// <summary>
	/// Registers builders for MapPage and HairPage, asks Loading for HairPage, then runs three
	/// frames so the load has finished before any test asserts (the first test checks that
	/// Loading.current is null).
	/// </summary>
	void LoadHair()
	{
		RegisterPrefabs();
		// MapPage is registered so that finishing the page has a scene to move to; the last test
		// asserts it becomes active.
		UnityHost.RegisterScene("MapPage", () => Make("MapPage"));
		UnityHost.RegisterScene("HairPage", () =>
		{
			// The root stays inactive until the final SetActive(true), so the components added
			// below are not awakened until every field they read has been assigned.
			var root = Inactive("HairPage");
			var r = root.transform;
			MakeCamera(r);
			view = Make("View", r).AddComponent<HairGameViewManager>();
			page = Make("Page", r).AddComponent<HairPageManager>();
			page.gameViewController = view;
			page.uiController = ui = Make("UI", r, true).AddComponent<HairUIController>();
			page.modelContainer = Make("model", r).transform;
			page.quanpingsmallParticle = Particles("sparkle", r);
			page.popupParticle = Particles("popup", r);
			// A six-page menu whose page changes are sent to view.onChangePage; the Next and Yes
			// buttons asserted in the tests belong to it.
			page.menuController = menu = MakeMenu(r, 6, view.onChangePage);

			ui.sidebar = UI("sidebar", r);
			ui.m_sidebarContent = UI("content", ui.sidebar);
			ui.m_iconsContent = UI("icons", r);
			ui.headwearIcons = UI("headwearIcons", ui.m_iconsContent);
			for (int i = 0; i < 6; i++)
			{
				var icon = UI("item_" + i, ui.headwearIcons);
				// The icon is declared inside the loop, so each listener captures its own button
				// and passes it to onChangeHeadwear.
				icon.gameObject.AddComponent<ToolIconButton>().onClickEvent.AddListener(() => view.onChangeHeadwear(icon));
			}
			// Headwear icons start hidden. Tap only finds active buttons, so item names here do
			// not clash with the style and colour bars until the headwear step shows them.
			ui.headwearIcons.gameObject.SetActive(false);

			view.dirty = MakeSprite("dirty", r, new Vector3(0, 2), true);
			// Three stage sprites under the dirty sprite, with only the first enabled; HairShown
			// reads these three flags in this order.
			for (int i = 1; i <= 3; i++) MakeSprite(i.ToString(), view.dirty.transform, new Vector3(0, 2)).enabled = i == 1;
			view.water = MakeSprite("water", r, new Vector3(0, 1)).gameObject;
			view.water.GetComponent<SpriteRenderer>().enabled = false;
			view.messy_hair = Make("messy", r).transform;
			// Six messy strands in a row, one unit apart, all fully transparent. The comb's
			// colliders are taken from them, including inactive ones.
			for (int i = 1; i <= 6; i++) MakeSprite(i.ToString(), view.messy_hair, new Vector3(-3.5f + i, 0), true).color = new Color(1, 1, 1, 0);
			view.hair_hou = Hidden(MakeSprite("hair_hou", r, new Vector3(0, 2)));
			view.hair_qian = Hidden(MakeSprite("hair_qian", r, new Vector3(0, 2)));
			view.headWear = Hidden(MakeSprite("headwear", r, new Vector3(0, 3)));
			view.handTips = Make("handTips", r);
			view.handTips.SetActive(false);
			// The progress fill starts empty; combing a strand away adds a sixth of it.
			view.progress = Make("fill", Make("bar", r, true).transform, true).AddComponent<Image>();
			view.progress.fillAmount = 0;
			view.bubbleContiner = Make("bubbles", r).transform;
			view.hufasuContainer = Make("conditionerBubbles", r).transform;
			// One bubble in each container lets the last test see which step clears which
			// container.
			Make("bubble", view.bubbleContiner);
			Make("bubble", view.hufasuContainer);
			view.perfumeParticles = new[] { Particles("perfume0", r), Particles("perfume1", r) };

			view.xifasu = Hidden(MakeSprite("shampoo", r, new Vector3(3, -3))).gameObject;
			view.hand_xifasu = Make("hand_xifasu", r, true);
			// Hands start at zero scale; onHairWashClick and onClickHufashu grow them to one
			// within 0.6 s.
			view.hand_xifasu.transform.localScale = Vector3.zero;
			shampoo = Tool(view.hand_xifasu, view.onHoverHairDirty, view.dirty.GetComponent<Collider2D>());
			view.hufasu = Hidden(MakeSprite("conditioner", r, new Vector3(3, -3))).gameObject;
			for (int i = 0; i < 5; i++) areas[i] = MakeSprite((i + 1).ToString(), r, new Vector3(-2 + i, -2), true);
			foreach (var a in areas) a.color = new Color(1, 1, 1, 0);
			view.hand_hufasu = Make("hand_hufasu", r, true);
			view.hand_hufasu.transform.localScale = Vector3.zero;
			// The conditioner hovers over all five areas at once, and its end event lets the view
			// fade the areas after the drop.
			conditioner = Tool(view.hand_hufasu, view.onHoverHufasu, areas.Select(a => a.GetComponent<Collider2D>()).ToArray());
			conditioner.onEndEvent.AddListener(view.hand_hufasu_tool_end);
			dryer = Tool("dryer", r, view.onHoverHairDryer, view.dirty.GetComponent<Collider2D>());
			// UITouchScale gives press feedback: the dryer grows to 1.1 while pressed and not
			// locked.
			dryer.gameObject.AddComponent<UITouchScale>();
			var combGo = Make("comb", r, true);
			view.messyHairComb = Make("combImage", combGo.transform, true).AddComponent<Image>();
			view.messyHairComb.color = Color.gray;
			comb = Tool(combGo, view.onHoverMessyHair, view.messy_hair.GetComponentsInChildren<Collider2D>(true));
			// The comb's drag starts disabled; the second test shows a comb stroke on unwashed
			// hair leaves the strand untouched.
			combGo.GetComponent<UGUIDrag>().enabled = false;
			var cc = Make("colorComb", r, true);
			view._colorComb = (RectTransform)cc.transform;
			view._colorCombColor = Make("colour", cc.transform, true).AddComponent<Image>();
			view._colorCombColor.gameObject.SetActive(false);
			hairArea = MakeSprite("hairArea", r, new Vector3(2.5f, 2), true).transform;
			var path = Make("path", hairArea).transform;
			// Path points a and b beside the hair area; the colour test expects the comb to reach
			// point a at (2, 2.5) part way through its move.
			Make("a", path).transform.position = new Vector3(2, 2.5f);
			Make("b", path).transform.position = new Vector3(3, 2.5f);
			colorComb = Tool(cc, view.onHoverHairColorComb, hairArea.GetComponent<Collider2D>());
			// The perfume's hover does nothing; only its start and end matter, and ending with
			// index 1 is why the last test sees perfumeParticles[1] playing and not [0].
			perfume = Tool("perfume", r, t => { });
			perfume.onToolStart.AddListener(view.onPerfumeStart);
			perfume.onToolEnd.AddListener(() => view.onPerfumeEnd(1));
			// The tools a style choice locks; the style test asserts the shampoo and comb drags
			// become disabled.
			view.unableTools = new[] { view.hand_xifasu, view.hand_hufasu, dryer.gameObject, combGo };
			root.SetActive(true);
		});
		Loading.Create("HairPage");
		Frames(3);
	}

	/// <summary>
	/// Deactivates the renderer's object and returns the same renderer, so it can be used inline
	/// when assigning view fields.
	/// </summary>
	static SpriteRenderer Hidden(SpriteRenderer sr)
	{
		sr.gameObject.SetActive(false);
		return sr;
	}

	static void Tap(string icon)
	{
		// FindObjectsOfType skips inactive objects, so this clicks the first active button with
		// that name, then lets 0.2 s pass for the response.
		Object.FindObjectsOfType<ToolIconButton>().First(b => b.name == icon).OnPointerClick(new PointerEventData(null));
		UnityHost.Run(0.2f);
	}

	/// <summary>
	/// Reports whether the ParticleSystem under the wrapper is playing.
	/// </summary>
	static bool Playing(Particle2DSystem p) { return p.GetComponentInChildren<ParticleSystem>().isPlaying; }

	/// <summary>
	/// The path stored under the save key; the style test expects it to match the sprite shown.
	/// </summary>
	static string Saved(GameDataManager.SaveKey key) { return GameDataManager.Instance.getDatasByKey(key).path; }

	/// <summary>
	/// The enabled flags of the three hair stage sprites under the dirty sprite, in child order.
	/// </summary>
	bool[] HairShown() { return Enumerable.Range(0, 3).Select(i => view.dirty.transform.GetChild(i).GetComponent<SpriteRenderer>().enabled).ToArray(); }

	/// <summary>
	/// Opens the shampoo, makes one stroke and waits 2.1 s, which covers both one-second stage
	/// changes seen in the first test, leaving the hair at its wet stage.
	/// </summary>
	void WetTheHair()
	{
		view.onHairWashClick();
		Stroke(shampoo, view.dirty.transform.position);
		UnityHost.Run(2.1f);
	}

	[Fact]
	public void ShampooWetsTheHairInStagesConditionerFollowsEachAreaAndShowerPutsBothAway()
	{
		LoadHair();
		Assert.Null(Loading.current);
		Assert.True(GameDataManager.Instance.isInHair);
		Assert.Equal(new Vector3(0, 0.4f, 0), page.modelContainer.localPosition);
		view.onHairWashClick();
		UnityHost.Run(0.6f);
		Assert.Equal(Vector3.one, view.hand_xifasu.transform.localScale);
		Assert.True(view.xifasu.activeSelf);

		Stroke(shampoo, view.dirty.transform.position);
		UnityHost.Run(0.2f);
		// One stroke lowers the dirt alpha from 1 to 69/70, so 70 strokes clear it: the 69 further
		// strokes below bring it to 0.
		Assert.Equal(69 / 70f, view.dirty.color.a, 3);
		Assert.False(view.xifasu.activeSelf);
		// The stages advance one a second: after 1 s the second sprite and the water show, after
		// another 1 s the third.
		UnityHost.Run(1f);
		Assert.Equal(new[] { false, true, false }, HairShown());
		Assert.True(view.water.GetComponent<SpriteRenderer>().enabled);
		UnityHost.Run(1f);
		Assert.Equal(new[] { false, false, true }, HairShown());
		Stroke(shampoo, view.dirty.transform.position, 69);
		UnityHost.Run(0.2f);
		Assert.Equal(0f, view.dirty.color.a, 3);

		view.onClickHufashu();
		UnityHost.Run(0.6f);
		Assert.Equal(Vector3.one, view.hand_hufasu.transform.localScale);
		Assert.Equal(Vector3.zero, view.hand_xifasu.transform.localScale);
		Assert.True(view.hufasu.activeSelf);
		// Seven drag steps over area 0 raise its alpha to 0.1, or 1/70 a step; fourteen steps over
		// area 3 reach 0.2, and area 1 stays at 0.
		Drag(conditioner, areas[0].transform.position, 7);
		UnityHost.Run(0.2f);
		Assert.Equal(0.1f, areas[0].color.a, 3);
		Assert.Equal(0.98f, view.hufasu.GetComponent<SpriteRenderer>().color.a, 3);
		Drag(conditioner, areas[3].transform.position, 14);
		UnityHost.Run(0.2f);
		Assert.Equal(0.2f, areas[3].color.a, 3);
		Assert.Equal(0f, areas[1].color.a);
		// After the drop the bottle hides within a second while the painted alpha holds, then
		// about three seconds later both areas fade back to 0.
		Drop(conditioner);
		UnityHost.Run(1f);
		Assert.False(view.hufasu.activeSelf);
		Assert.Equal(0.2f, areas[3].color.a, 3);
		UnityHost.Run(3.1f);
		Assert.Equal(0f, areas[0].color.a, 3);
		Assert.Equal(0f, areas[3].color.a, 3);

		// Opening both bottles and then the shower puts both bottles away and shrinks both hands
		// within 0.6 s.
		view.onHairWashClick();
		view.onClickHufashu();
		view.onShowerClick();
		UnityHost.Run(0.6f);
		Assert.False(view.xifasu.activeSelf || view.hufasu.activeSelf);
		Assert.Equal(Vector3.zero, view.hand_xifasu.transform.localScale);
		Assert.Equal(Vector3.zero, view.hand_hufasu.transform.localScale);
	}

	[Fact]
	public void TheDryerDriesWetHairThenEachMessyStrandTakesThirtyFiveCombStrokesAndTheLastShowsNext()
	{
		LoadHair();
		var strands = view.messy_hair.GetComponentsInChildren<SpriteRenderer>();
		// Combing and drying before washing change nothing: the bar stays empty, the strand stays
		// transparent and the first stage still shows.
		Stroke(comb, strands[0].transform.position, 5);
		Stroke(dryer, view.dirty.transform.position);
		UnityHost.Run(2.6f);
		Assert.Equal(0f, view.progress.fillAmount);
		Assert.Equal(0f, strands[0].color.a);
		Assert.Equal(new[] { true, false, false }, HairShown());

		WetTheHair();
		// Drying wet hair shows the second stage after about a second, then returns to the first
		// stage and hides the water; 0.6 s later the strands appear and the comb turns from gray
		// to white.
		Stroke(dryer, view.dirty.transform.position);
		UnityHost.Run(1.1f);
		Assert.Equal(new[] { false, true, false }, HairShown());
		UnityHost.Run(1f);
		Assert.Equal(new[] { true, false, false }, HairShown());
		Assert.False(view.water.activeSelf);
		UnityHost.Run(0.6f);
		Assert.All(strands, s => Assert.Equal(1f, s.color.a, 3));
		Assert.Equal(Color.white, view.messyHairComb.color);

		// Thirty-five strokes take a strand's alpha to 0, but it stays active; more strokes remove
		// it and add 1/6 to the bar.
		Stroke(comb, strands[0].transform.position, 35);
		UnityHost.Run(0.2f);
		Assert.Equal(0f, strands[0].color.a, 3);
		Assert.True(strands[0].gameObject.activeSelf);
		Stroke(comb, strands[0].transform.position, 15);
		UnityHost.Run(0.2f);
		Assert.False(strands[0].gameObject.activeSelf);
		Assert.Equal(1 / 6f, view.progress.fillAmount, 3);

		// Strands 1 to 4 get 35 strokes and the last only 32, so Next is still hidden; three more
		// strokes complete it, filling the bar to 1 and showing Next.
		for (int i = 1; i < 6; i++) Stroke(comb, strands[i].transform.position, i < 5 ? 35 : 32);
		UnityHost.Run(0.2f);
		Assert.False(menu.NextBtn.gameObject.activeSelf);
		Stroke(comb, strands[5].transform.position, 3);
		UnityHost.Run(0.2f);
		Assert.Equal(1f, view.progress.fillAmount, 3);
		Assert.True(menu.NextBtn.gameObject.activeSelf);
	}

	[Fact]
	public void AStyleIconSetsBackAndFrontHairSavesThemAndLocksTheWashingTools()
	{
		LoadHair();
		view.onClickHairStyle();
		UnityHost.Run(2f);
		// After 2 s the hair style bar is the first child of the sidebar content and no BlockLayer
		// remains.
		var panel = ui.m_sidebarContent.GetChild(0);
		Assert.Equal("hairIcons", panel.name);
		Assert.Null(Find<BlockLayer>());
		Assert.Equal("Icons/hairStyle/4.png", panel.Find("item_4").GetComponent<Image>().sprite.name);

		// Style item_2 leaves the back hair hidden, and the dryer still scales to 1.1 on press and
		// back to 1 on release.
		Tap("item_2");
		Assert.False(view.hair_hou.gameObject.activeSelf);
		var touch = dryer.GetComponent<UITouchScale>();
		touch.OnPointerDown(null);
		UnityHost.Run(0.2f);
		Assert.Equal(1.1f, dryer.transform.localScale.x, 3);
		touch.OnPointerUp(null);
		UnityHost.Run(0.2f);
		Assert.Equal(1f, dryer.transform.localScale.x, 3);

		// Style item_3 shows back sprite 13 and front sprite 7, saves both paths, hides the first
		// stage sprite, plays the sparkle, shows Next and locks the tools.
		Tap("item_3");
		Assert.True(view.hair_hou.gameObject.activeSelf);
		Assert.Equal(Art + "hair_hou/13.png", view.hair_hou.sprite.name);
		Assert.True(view.hair_qian.gameObject.activeSelf);
		Assert.Equal(Art + "hair_qian/7.png", view.hair_qian.sprite.name);
		Assert.Equal(Art + "hair_hou/13.png", Saved(GameDataManager.SaveKey.hair));
		Assert.Equal(Art + "hair_qian/7.png", Saved(GameDataManager.SaveKey.hair_f));
		Assert.False(view.dirty.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled);
		Assert.True(Playing(page.quanpingsmallParticle));
		Assert.True(menu.NextBtn.gameObject.activeSelf);
		Assert.False(shampoo.drager.enabled);
		Assert.False(comb.drager.enabled);
		touch.OnPointerDown(null); // a locked tool gives no press feedback
		UnityHost.Run(0.2f);
		Assert.Equal(1f, dryer.transform.localScale.x, 3);

		// With the tools locked, the wash button no longer shows the shampoo bottle.
		view.onHairWashClick();
		UnityHost.Run(0.6f);
		Assert.False(view.xifasu.activeSelf);

		// Style item_5 has no front hair: the front sprite hides and its save entry gets a null
		// path and is marked not visible.
		Tap("item_5");
		Assert.Equal(Art + "hair_hou/25.png", view.hair_hou.sprite.name);
		Assert.False(view.hair_qian.gameObject.activeSelf);
		Assert.Null(Saved(GameDataManager.SaveKey.hair_f));
		Assert.False(GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.hair_f).isVisible);
	}

	[Fact]
	public void AColourIconColoursTheCombAndTheCombOverTheHairRecoloursIt()
	{
		LoadHair();
		view.onClickHairStyle();
		UnityHost.Run(2f);
		Tap("item_3");
		view.onClickHairColor();
		UnityHost.Run(2f);
		Assert.Equal("colorIcons", ui.m_sidebarContent.GetChild(0).name);
		Assert.False(ui.m_iconsContent.Find("hairIcons").gameObject.activeSelf);

		// Colour item_5 shows the colour layer on the comb with comb colour sprite 5 but leaves
		// the hair unchanged until the comb is stroked over it.
		Tap("item_5");
		Assert.True(view._colorCombColor.gameObject.activeSelf);
		Assert.Equal(Art + "comb_color/5.png", view._colorCombColor.sprite.name);
		UnityHost.Run(2f);

		// The stroke locks the comb's drag and shows Yes; the comb reaches path point a by 1.3 s,
		// the hair is recoloured and saved by 2.4 s, and by 2.9 s the drag is unlocked and the
		// comb is back at anchored zero.
		Stroke(colorComb, hairArea.position);
		Assert.False(colorComb.drager.enabled);
		Assert.True(menu.YesBtn.gameObject.activeSelf);
		UnityHost.Run(1.3f);
		Assert.True(Vector3.Distance(new Vector3(2, 2.5f), colorComb.transform.position) < 0.01f);
		UnityHost.Run(1.1f);
		// Style 3 with colour 5 gives back 17 and front 11, four past the style's own 13 and 7;
		// the next test matches this, with style 4 (19, 13) and colour 6 giving 24 and 18.
		Assert.Equal(Art + "hair_hou/17.png", view.hair_hou.sprite.name);
		Assert.Equal(Art + "hair_qian/11.png", view.hair_qian.sprite.name);
		Assert.Equal(Art + "hair_hou/17.png", Saved(GameDataManager.SaveKey.hair));
		Assert.True(Playing(page.popupParticle));
		UnityHost.Run(0.5f);
		Assert.True(colorComb.drager.enabled);
		Assert.Equal(Vector2.zero, view._colorComb.anchoredPosition);
	}

	[Fact]
	public void StyleAndColourIndicesPickTheirSpritesAndANewStyleStartsFromTheFirstColour()
	{
		PlayerPrefs.SetInt("full_version", 1);
		LoadHair();
		view.onClickHairStyle();
		UnityHost.Run(2f);
		Tap("item_4");
		Assert.Equal(Art + "hair_hou/19.png", view.hair_hou.sprite.name);
		Assert.Equal(Art + "hair_qian/13.png", view.hair_qian.sprite.name);
		view.onClickHairColor();
		UnityHost.Run(2f);
		Tap("item_6");
		UnityHost.Run(2f);
		Stroke(colorComb, hairArea.position);
		UnityHost.Run(2.5f);
		Assert.Equal(Art + "hair_hou/24.png", view.hair_hou.sprite.name);
		Assert.Equal(Art + "hair_qian/18.png", view.hair_qian.sprite.name);

		view.onClickHairStyle();
		UnityHost.Run(2f);
		// Choosing a style again shows that style's own sprites, here style 1 giving 1 and 1,
		// instead of keeping the earlier colour offset.
		Tap("item_1");
		Assert.Equal(Art + "hair_hou/1.png", view.hair_hou.sprite.name);
		Assert.Equal(Art + "hair_qian/1.png", view.hair_qian.sprite.name);
	}

	[Fact]
	public void HeadwearPerfumeAndEachStepsCleanUpThenDoneOpensMapLevelFour()
	{
		LoadHair();
		view.onClickHeadwear();
		UnityHost.Run(2f);
		Tap("item_2");
		Assert.True(view.headWear.gameObject.activeSelf);
		// Headwear item_2 shows headwear sprite 3 and plays the sparkle.
		Assert.Equal(Art + "headwear/3.png", view.headWear.sprite.name);
		Assert.True(Playing(page.quanpingsmallParticle));

		view.onHairWashClick();
		view.onClickHufashu();
		// The first Next clears the shampoo bubbles but keeps the conditioner bubble, puts both
		// bottles away, and slides the sidebar to x 121.
		menu.onNextClick();
		Frames(1);
		Assert.Equal(0, view.bubbleContiner.childCount);
		Assert.Equal(1, view.hufasuContainer.childCount);
		Assert.False(view.xifasu.activeSelf || view.hufasu.activeSelf);
		UnityHost.Run(0.5f);
		Assert.Equal(121f, ui.sidebar.anchoredPosition.x, 2);
		menu.onNextClick();
		Frames(1);
		Assert.Equal(0, view.hufasuContainer.childCount);
		// The third Next clears the dirt alpha and returns to the first stage; the fourth hides
		// that stage sprite, shows the back hair without the front and keeps the hand tips hidden.
		menu.onNextClick();
		Frames(1);
		Assert.Equal(0f, view.dirty.color.a);
		Assert.Equal(new[] { true, false, false }, HairShown());
		menu.onNextClick();
		Assert.False(view.dirty.transform.GetChild(0).gameObject.activeSelf);
		Assert.True(view.hair_hou.gameObject.activeSelf);
		Assert.False(view.hair_qian.gameObject.activeSelf);
		Assert.False(view.handTips.activeSelf);
		// The fifth Next reaches the perfume step, showing the hand tips and Yes.
		menu.onNextClick();
		Assert.True(view.handTips.activeSelf);
		Assert.True(menu.YesBtn.gameObject.activeSelf);

		Frames(1);
		Stroke(perfume, new Vector3(0, 3));
		Assert.False(view.handTips.activeSelf);
		Assert.True(Playing(view.perfumeParticles[1]));
		Assert.False(Playing(view.perfumeParticles[0]));

		// Yes unlocks map level 4 and counts one completed level; a second later MapPage is the
		// active scene.
		menu.onYesClick();
		Assert.Equal(4, PlayerPrefs.GetInt("UnlockMapLevel"));
		Assert.Equal(1, PlayerPrefs.GetInt("lv_complete_count"));
		UnityHost.Run(1f);
		Assert.Equal("MapPage", SceneManager.GetActiveScene().name);
	}
}
