// Issue 4: the interaction toolkit (SpriteDrag, UGUIDrag, BaseTool, CollisionTriggerTool, RenderTexturePainter,
// PaintCompleteChecker) driven through its first-commit callers: SpriteCollisionTriggerTool, EyeshadowDiyPopup's
// diamonds, ScribbleTool / ScribbleMutlTool, and the tool lock through UnlockManager and PluginManager.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ToolkitTests : GameTest
{
	/// <summary>
	/// Each test gets a main camera, which ScreenAt needs to turn world points into screen points.
	/// </summary>
	public ToolkitTests() { MakeCamera(); }

	static Vector3 ScreenAt(float x, float y) { return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)); }
	/// <summary>
	/// One call sets the mouse and steps one frame, so each Mouse line is one frame of input.
	/// </summary>
	static void Mouse(float x, float y, bool pressed) { UnityHost.SetMouse(ScreenAt(x, y), pressed); UnityHost.Step(); }
	/// <summary>
	/// Used to call a drag's handlers directly, without an event system.
	/// </summary>
	static PointerEventData Pointer(float x, float y) { return new PointerEventData(null) { position = ScreenAt(x, y) }; }

	static Texture2D Tex(int size, Color c)
	{
		var t = new Texture2D(size, size);
		var px = new Color[size * size];
		for (int i = 0; i < px.Length; i++) px[i] = c;
		t.SetPixels(px);
		return t;
	}

	static Sprite SpriteOf(string name)
	{
		// A solid white 4 by 4 sprite; only its texture carries the given name.
		var t = Tex(4, Color.white);
		t.name = name;
		return Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
	}

	static BoxCollider2D Box(string name, Transform parent, float x, float y, float w, float h)
	{
		var go = Make(name, parent);
		go.transform.position = new Vector3(x, y, 0);
		// The collider is centred on the object, so the box spans w/2 either side of x and h/2
		// either side of y.
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		return box;
	}

	static RenderTexturePainter Painter(string name, Transform parent, float size)
	{
		var go = Make(name, parent, true);
		// The RawImage shows the painter's canvas; AlphaAt reads its texture back.
		go.AddComponent<RawImage>().rectTransform.sizeDelta = new Vector2(size, size);
		return go.AddComponent<RenderTexturePainter>();
	}

	static float AlphaAt(RenderTexturePainter painter, int x, int y)
	{
		return ((Texture2D)painter.GetComponent<RawImage>().texture).GetPixel(x, y).a;
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		// Two positions count as equal within 0.01 units.
		Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + " got " + actual);
	}

	// a scene's sprite tool: SpriteDrag set to go home, SpriteCollisionTriggerTool over one target collider
	class SpriteTool
	{
		public SpriteCollisionTriggerTool tool;
		public SpriteRenderer render;
		public Sprite idle, used;
		public BoxCollider2D face;
		public GameObject shadow, draggingTips;
		/// <summary>
		/// Counted by the tool's onHover and onEndDrag listeners.
		/// </summary>
		public int hovers, ends;
	}

	static SpriteTool BuildSpriteTool()
	{
		var s = new SpriteTool();
		Clip("Spa/scrub_loop");
		var root = Inactive("Scene");
		Box("skin", root.transform, 2, 0, 4, 4).transform.position = new Vector3(2, 0, 0.5f); // under the target, made first
		// The target spans x 1.5 to 2.5 and y -0.5 to 0.5.
		s.face = Box("face", root.transform, 2, 0, 1, 1);
		var go = Make("brush", root.transform);
		go.transform.position = new Vector3(-2, 0, 0);
		s.render = go.AddComponent<SpriteRenderer>();
		s.render.sprite = s.idle = SpriteOf("brush");
		go.AddComponent<BoxCollider2D>();
		// backOnEnd is what sends the brush back to (-2, 0) after the drop away from the target.
		go.AddComponent<SpriteDrag>().backOnEnd = true;
		s.tool = go.AddComponent<SpriteCollisionTriggerTool>();
		s.tool.usedSprite = s.used = SpriteOf("brush_used");
		s.tool.cols = new Collider2D[] { null, s.face };
		// With sendHoverOnce the tool reports a hover once per trip, however many frames it stays
		// over the face.
		s.tool.sendHoverOnce = true;
		s.tool.draggingSoundPath = "Spa/scrub_loop";
		s.tool.shadow = s.shadow = Make("shadow", root.transform);
		s.draggingTips = Make("draggingTips", root.transform);
		s.draggingTips.SetActive(false);
		s.tool.draggingTips = s.draggingTips.transform;
		s.tool.onHover.AddListener(() => s.hovers++);
		s.tool.onEndDrag.AddListener(() => s.ends++);
		root.SetActive(true);
		// One frame, so the components start before the first press.
		Frames(1);
		return s;
	}

	[Fact]
	public void SpriteToolDraggedOntoItsTargetShowsItsDragLookHoversOnceAndRestoresOnRelease()
	{
		var s = BuildSpriteTool();
		// The target collider stays off until the tool is picked up.
		Assert.False(s.face.enabled);

		Mouse(-2, 0, true);
		Assert.Same(s.used, s.render.sprite);
		Assert.True(s.face.enabled);
		Assert.False(s.shadow.activeSelf);
		Assert.True(s.draggingTips.activeSelf);
		Assert.True(Playing("Spa/scrub_loop"));

		// (1, 0.2) is over the skin box but outside the face, so there is no hover yet. (2, 0.2)
		// and (2.1, 0) both lie inside the face and together give a single hover.
		Mouse(1, 0.2f, true);
		Assert.Equal(0, s.hovers);
		Mouse(2, 0.2f, true);
		Mouse(2.1f, 0, true);
		Near(new Vector3(2.1f, 0, 0), s.tool.transform.position);
		Assert.Same(s.face, s.tool.hoverCollider2D);
		Assert.Equal(1, s.hovers);

		// The release undoes everything the press did and reports one end.
		Mouse(2.1f, 0, false);
		Assert.Same(s.idle, s.render.sprite);
		Assert.False(s.face.enabled);
		Assert.Null(s.tool.hoverCollider2D);
		Assert.False(Playing("Spa/scrub_loop"));
		Assert.Equal(1, s.ends);
	}

	[Fact]
	public void SpriteToolLeavingTheTargetClearsTheHoverAndDroppedAwayGoesHome()
	{
		var s = BuildSpriteTool();
		Mouse(-2, 0, true);
		Mouse(2, 0, true);
		Assert.Same(s.face, s.tool.hoverCollider2D);

		// (0, -3) is outside the face, so the hover clears while the drag goes on.
		Mouse(0, -3, true);
		Assert.Null(s.tool.hoverCollider2D);

		// Right after the drop the shadow is still hidden; it comes back with the brush after the
		// 0.5 s trip home, and the tips hide.
		Mouse(0, -3, false);
		Assert.False(s.shadow.activeSelf);
		UnityHost.Run(0.5f);
		Near(new Vector3(-2, 0, 0), s.tool.transform.position);
		Assert.True(s.shadow.activeSelf);
		Assert.False(s.draggingTips.activeSelf);

		// home again, the next trip may hover once more
		Mouse(-2, 0, true);
		Mouse(2, 0, true);
		Assert.Equal(2, s.hovers);
	}

	[Fact]
	public void EyeshadowDiamondStaysWhereItIsDroppedOnTheEye()
	{
		var page = Inactive("MakeupPage");
		GamePageManager.gamePageInstance = page.AddComponent<MakeupPageManager>();
		var popGo = Inactive("EyeshadowDiyPopup");
		var popup = popGo.AddComponent<EyeshadowDiyPopup>();
		var stickers = Make("stickers");
		popup._leftStickerContainer = stickers.transform;
		var eye = Box("eye", null, -2, -2, 1, 1);
		// The eye collider sits on the UI layer.
		eye.gameObject.layer = LayerMask.NameToLayer("UI");
		var button = Make("diamond_1", null, true);
		Make("icon", button.transform, true).AddComponent<Image>().sprite = SpriteOf("diamond");

		// AddDiamod puts a new sticker under the popup's sticker container, where the test finds
		// it.
		popup.AddDiamod(button);
		var diamond = stickers.transform.GetChild(0);
		Vector3 start = diamond.position;
		Mouse(start.x, start.y, true);
		// While dragged, the sticker's z is one less than where it started.
		Mouse(-1, -1, true);
		Assert.Equal(start.z - 1, diamond.position.z);
		// Released a quarter unit off the eye's centre on each axis, the sticker is expected still
		// alive, at the centre (-2, -2), named "diamond" like its icon sprite's texture, and at
		// half scale a second later.
		Mouse(-1.75f, -2.25f, true);
		Mouse(-1.75f, -2.25f, false);
		UnityHost.Run(1f);

		Assert.True(diamond);
		Assert.Equal("diamond", diamond.name);
		Near(new Vector3(-2, -2, 0), diamond.position);
		Assert.Equal(0.5f, diamond.localScale.x, 3);
	}

	// a UI tool with its UGUIDrag, touching with the tip below it
	static CollisionTriggerTool BuildCollisionTool(Transform root, params Collider2D[] colliders)
	{
		var go = Make("sponge", root, true);
		go.transform.position = new Vector3(-2, 0.5f, 0);
		var tip = Make("tip", go.transform, true);
		// The tip sits 0.5 below the sponge and is the drag's triggerPos, so hits are tested at
		// the tip: with the sponge at (2, 0.5) the tip is at (2, 0), inside the dirt.
		tip.transform.localPosition = new Vector3(0, -0.5f, 0);
		go.AddComponent<UGUIDrag>().triggerPos = tip.transform;
		var tool = go.AddComponent<CollisionTriggerTool>();
		// Only listed colliders count: the tip at (0, -2) is over the cheek, which is not listed,
		// so it gives no hover.
		tool.colliders = colliders;
		return tool;
	}

	[Fact]
	public void CollisionToolHoversTheColliderUnderItsTipLeavesItAndEndsOnDrop()
	{
		var root = Inactive("Canvas", null, true);
		var dirt = Box("dirt", root.transform, 2, 0, 1, 1);
		Box("cheek", root.transform, 0, -2, 1, 1);
		var tool = BuildCollisionTool(root.transform, dirt);
		var hovered = new List<string>();
		int outs = 0;
		CollisionTriggerTool ended = null;
		tool.onHoverEvent.AddListener(t => hovered.Add(t.currentCollider.name));
		tool.onHoverOutEvent.AddListener(() => outs++);
		tool.onEndEvent.AddListener(t => ended = t);
		root.SetActive(true);
		Frames(1);
		var drag = tool.drager;

		drag.OnBeginDrag(Pointer(-2, 0.5f));
		drag.OnDrag(Pointer(0, -1.5f));
		Assert.Empty(hovered);
		// Unlike the sprite tool, this one reports a hover on every drag over the dirt, so two
		// moves give two entries.
		drag.OnDrag(Pointer(2, 0.5f));
		drag.OnDrag(Pointer(2.2f, 0.5f));
		Assert.Equal(new[] { "dirt", "dirt" }, hovered);
		Assert.Same(dirt, tool.currentCollider);

		// At (4, 0) the tip has left the dirt: one hover-out, the current collider clears, and the
		// end event passes the tool itself.
		drag.OnDrag(Pointer(4, 0.5f));
		Assert.Equal(1, outs);
		Assert.Null(tool.currentCollider);
		drag.OnEndDrag(Pointer(4, 0.5f));
		Assert.Same(tool, ended);

		// With dragging disabled the handlers neither move the tool nor hover, so it stays at (4,
		// 0.5).
		tool.SetDragEnable(false);
		drag.OnBeginDrag(Pointer(4, 0.5f));
		drag.OnDrag(Pointer(2, 0.5f));
		Near(new Vector3(4, 0.5f, 0), tool.transform.position);
		Assert.Equal(2, hovered.Count);
	}

	[Fact]
	public void UGUIDragFollowsThePointerAndBackPositionTweensHomeThenReports()
	{
		var root = Inactive("Canvas", null, true);
		var hair = Box("hair", root.transform, 2, 0, 1, 1);
		var tool = BuildCollisionTool(root.transform, hair);
		UGUIDrag home = null;
		// as the hair colour comb: stop on the hair, tween home, take drags again once there
		tool.onHoverEvent.AddListener(t =>
		{
			t.SetDragEnable(false);
			t.drager.OnTweenOverAction += d => { home = d; d.GetComponent<CollisionTriggerTool>().SetDragEnable(true); };
			t.drager.BackPosition();
		});
		root.SetActive(true);
		Frames(1);
		var drag = tool.drager;

		// The press is 0.5 right of and 0.1 above the tool's (-2, 0.5), an offset the drag keeps.
		// The pointer at (0.5, -0.4) places the tool at (0, -0.5); at (2.5, 0.9) it places it at
		// (2, 0.8), with the tip at (2, 0.3) inside the hair.
		drag.OnBeginDrag(Pointer(-1.5f, 0.6f));
		drag.OnDrag(Pointer(0.5f, -0.4f));
		Near(new Vector3(0, -0.5f, 0), tool.transform.position);
		drag.OnDrag(Pointer(2.5f, 0.9f));
		Near(new Vector3(2, 0.8f, 0), tool.transform.position);
		// The hover handler has already disabled the drag and started the tween home.
		Assert.False(drag.enabled);

		// At 0.1 s the tween is still running. By 0.4 s the tool is home, OnTweenOverAction has
		// passed the drag, and the handler has enabled it again.
		UnityHost.Run(0.1f);
		Assert.Null(home);
		UnityHost.Run(0.3f);
		Near(new Vector3(-2, 0.5f, 0), tool.transform.position);
		Assert.Same(drag, home);
		Assert.True(drag.enabled);
	}

	class Scribble
	{
		public ScribbleTool tool;
		public RenderTexturePainter painter;
		public Image hand;
	}

	// the makeup page's MouseMove tool: a click takes it up, the hand then paints where the finger goes
	static Scribble BuildScribble(string lockId = null)
	{
		var s = new Scribble();
		var root = Inactive("Canvas", null, true);
		// A 4 unit face centred at the origin. The test expects its canvas to be 16 pixels wide,
		// like the source texture, so each world unit is 4 pixels.
		s.painter = Painter("face", root.transform, 4);
		var toolGo = Make("lipstick", root.transform, true);
		// The tool sits off the face at (3, -4); it is taken up by a click, not dragged.
		toolGo.transform.position = new Vector3(3, -4, 0);
		s.tool = toolGo.AddComponent<ScribbleTool>();
		s.hand = Make("hand", root.transform, true).AddComponent<Image>();
		s.hand.gameObject.SetActive(false);
		Make("frame", root.transform, true);
		s.tool.painterCanvas = s.painter;
		s.tool.hand = s.hand;
		s.tool.penTex = Tex(3, Color.white);
		s.tool.sourceTex = Tex(16, Color.red);
		// A lock id makes the tool video-locked under that id, and an unlock is saved as a
		// PlayerPrefs key of that name.
		if (lockId != null)
		{
			s.tool.lockType = BaseTool.LockType.Video;
			s.tool.id = lockId;
		}
		root.SetActive(true);
		Frames(1);
		return s;
	}

	/// <summary>
	/// Calls the tool's click handler directly.
	/// </summary>
	static void Click(BaseTool tool) { tool.OnPointerClick(new PointerEventData(null)); }

	// canvas pixel of a world point on the 4 x 4 face (16 x 16 pixels)
	static float FaceAlpha(Scribble s, float x, float y) { return AlphaAt(s.painter, (int)((x + 2) * 4), (int)((y + 2) * 4)); }

	[Fact]
	public void ScribbleToolClickedPaintsTheSourceColourAlongTheFingerAndFadesOutOnReset()
	{
		var s = BuildScribble();
		// A click makes this the current tool and shows the hand, which fades in to full alpha
		// within 0.6 s.
		Click(s.tool);
		Assert.Same(s.tool, BaseTool.currentTool);
		Assert.True(s.hand.gameObject.activeSelf);
		UnityHost.Run(0.6f);
		Assert.Equal(1f, s.hand.color.a, 3);

		// The stroke along y 0 from x -1.5 to 1.5 paints pixel (8, 8) in the source red, and the
		// hand follows the finger.
		Mouse(-1.5f, 0, true);
		Mouse(-1.4f, 0, true);
		Mouse(1.5f, 0, true);
		Near(new Vector3(1.5f, 0, 0), s.hand.transform.position);
		var canvas = (Texture2D)s.painter.GetComponent<RawImage>().texture;
		Assert.Equal(16, canvas.width);
		Assert.Equal(Color.red, canvas.GetPixel(8, 8));
		// FaceAlpha maps -2 to 2 onto pixels 0 to 16, so (0, 1.5) is pixel (8, 14), 1.5 above the
		// stroke, and stays clear.
		Assert.Equal(0f, FaceAlpha(s, 0, 1.5f));

		// a new stroke does not join the last one
		Mouse(1.5f, 0, false);
		Mouse(1.5f, -1.5f, true);
		Mouse(1.4f, -1.5f, true);
		Mouse(1.4f, -1.5f, false);
		// (1.4, -1.5) is pixel (13, 2), painted by the second stroke. (1.5, -0.75) is pixel (14,
		// 5), on the straight path from the first stroke's end, and stays clear.
		Assert.Equal(1f, FaceAlpha(s, 1.4f, -1.5f));
		Assert.Equal(0f, FaceAlpha(s, 1.5f, -0.75f));

		// ResetStatus fades the painter's image out over frames: part way after 10. After 45 more
		// the canvas is cleared, the painter is no longer inited, no tool is current and the hand
		// is hidden.
		s.tool.ResetStatus();
		Frames(10);
		Assert.InRange(s.painter.GetComponent<RawImage>().color.a, 0.1f, 0.9f);
		Frames(45);
		Assert.Equal(0f, FaceAlpha(s, 0, 0));
		Assert.False(s.painter.isInited);
		Assert.Null(BaseTool.currentTool);
		Assert.False(s.hand.gameObject.activeSelf);
	}

	[Fact]
	public void ScribbleMutlToolDraggedPaintsEveryCanvasAtItsTipAndCompletesOnce()
	{
		var root = Inactive("Canvas", null, true);
		// One pen paints two canvases of different sizes. The 1.2 by 0.4 lip area at the origin
		// holds the completion checker.
		var lips = Painter("lips", root.transform, 2);
		var gloss = Painter("gloss", root.transform, 4);
		var area = Box("lipArea", root.transform, 0, 0, 1.2f, 0.4f);
		var check = area.gameObject.AddComponent<PaintCompleteChecker>();
		var penGo = Make("gloss_pen", root.transform, true);
		penGo.transform.position = new Vector3(-3, 0.5f, 0);
		var tip = Make("tip", penGo.transform, true);
		// The tip is 0.5 below the pen, so a pointer at y 0.5 paints along y 0 through the lip
		// area.
		tip.transform.localPosition = new Vector3(0, -0.5f, 0);
		var drag = penGo.AddComponent<UGUIDrag>();
		drag.triggerPos = tip.transform;
		var tool = penGo.AddComponent<ScribbleMutlTool>();
		tool.scribbleMode = ScribbleMutlTool.ScribbleMode.DragPen;
		tool.painterCanvas = new[] { lips, gloss };
		tool.penTex = Tex(3, Color.white);
		tool.sourceTex = Tex(16, Color.red);
		tool.check = check;
		tool.dragingToolSound = AudioClip.Create("brush_loop", 44100, 1, 44100, false);
		int completes = 0;
		tool.OnCheckComplete.AddListener(() => completes++);
		root.SetActive(true);
		Frames(1);

		// Starting the drag makes the pen the current tool and starts its loop sound.
		drag.OnBeginDrag(Pointer(-3, 0.5f));
		Assert.Same(tool, BaseTool.currentTool);
		Assert.True(Playing("brush_loop"));
		// With the tip at x -0.6, then 0, the area is covered from its left edge to its middle,
		// giving progress between 0.4 and 0.85. Reaching 0.6, the right edge, completes it, and
		// the event fires once.
		drag.OnDrag(Pointer(-0.6f, 0.5f));
		drag.OnDrag(Pointer(0, 0.5f));
		Assert.InRange(check.Progress, 0.4f, 0.85f);
		Assert.Equal(0, completes);
		drag.OnDrag(Pointer(0.6f, 0.5f));
		Assert.Equal(1f, check.Progress);
		Assert.Equal(1, completes);
		// Both canvases take the source red at pixel (8, 8). On the 4 unit gloss canvas, pixel (8,
		// 12) is at y 1, away from the stroke, so it stays clear.
		Assert.Equal(Color.red, ((Texture2D)lips.GetComponent<RawImage>().texture).GetPixel(8, 8));
		Assert.Equal(Color.red, ((Texture2D)gloss.GetComponent<RawImage>().texture).GetPixel(8, 8));
		Assert.Equal(0f, AlphaAt(gloss, 8, 12));

		// Ending the drag stops the loop. A new full pass over the area does not fire the
		// completion again.
		drag.OnDrag(Pointer(-0.6f, 0.5f));
		drag.OnEndDrag(Pointer(-0.6f, 0.5f));
		Assert.False(Playing("brush_loop"));
		drag.OnBeginDrag(Pointer(-0.6f, 0.5f));
		drag.OnDrag(Pointer(0.6f, 0.5f));
		Assert.Equal(1, completes);
	}

	[Fact]
	public void LockedToolWithNoAdOnThisPlatformStaysLockedAndDoesNotPaint()
	{
		var s = BuildScribble("lipstick_2");
		// With no ad available, the locked tool does not become current and the hand stays hidden.
		// Strokes paint nothing, and no unlock key is saved.
		Click(s.tool);
		Assert.Null(BaseTool.currentTool);
		Assert.False(s.hand.gameObject.activeSelf);

		Mouse(-1.5f, 0, true);
		Mouse(1.5f, 0, true);
		Mouse(1.5f, 0, false);
		Assert.False(s.painter.isInited);
		Assert.Null(s.painter.GetComponent<RawImage>().texture);
		Assert.False(PlayerPrefs.HasKey("lipstick_2"));
	}

	[Fact]
	public void LockedToolUnlocksWhenTheRewardedAdIsWatchedAndThenPaints()
	{
		// This hook answers every showAd with true.
		var java = JavaSdk((member, args) => member == "showAd" ? true : null);
		var s = BuildScribble("lipstick_3");

		// Clicking the locked tool asks Java to show an ad, once.
		Click(s.tool);
		Assert.Equal(new[] { Ads + ".showAd(2)" }, java.FindAll(c => c.Contains("showAd")));
		// A reward result with true in its last field saves nothing and leaves the tool locked;
		// the same result with false saves lipstick_3 and unlocks it.
		Sdk("onRewardResult", "lipstick_3,1,true");
		Assert.False(PlayerPrefs.HasKey("lipstick_3"));
		Click(s.tool);
		Assert.Null(BaseTool.currentTool);

		Sdk("onRewardResult", "lipstick_3,1,false");
		Assert.True(PlayerPrefs.HasKey("lipstick_3"));
		Assert.True(UnlockManager.instance.GetToolUnlockStatus(s.tool));
		Click(s.tool);
		Assert.Same(s.tool, BaseTool.currentTool);
		// Once unlocked, the tool paints like an open one, and the face's centre pixel reaches
		// full alpha.
		Mouse(-1.5f, 0, true);
		Mouse(-1.4f, 0, true);
		Mouse(1.5f, 0, true);
		Assert.Equal(1f, FaceAlpha(s, 0, 0));
	}
}
