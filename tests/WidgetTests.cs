/*
 * Tests widgets by building each one inactive, wiring its fields, activating it, then advancing
 * simulated time with UnityHost.Run or Frames and asserting the resulting positions, fill amounts,
 * scales or object lists. Taps go through Tap, which calls the click handler directly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WidgetTests : GameTest
{
	// a tap as the event system delivers it: only to an active and enabled handler
	static void Tap(MonoBehaviour handler)
	{
		if (handler.isActiveAndEnabled) ((IPointerClickHandler)handler).OnPointerClick(new PointerEventData(null));
	}

	/// <summary>
	/// Vectors count as equal when their distance is under 0.005. The hash is a constant 0, so
	/// every comparison falls through to Equals; near vectors could otherwise hash differently.
	/// </summary>
	class Near : System.Collections.Generic.IEqualityComparer<Vector3>
	{
		public bool Equals(Vector3 a, Vector3 b) { return (a - b).magnitude < 0.005f; }
		public int GetHashCode(Vector3 v) { return 0; }
	}

	/// <summary>
	/// The object is created inactive, so the test can assign fields before Unity runs the
	/// component's activation callbacks. The caller must call SetActive(true) itself.
	/// </summary>
	static T Scene<T>(string name, bool ui = false) where T : Component
	{
		var go = Inactive(name, null, ui);
		return go.AddComponent<T>();
	}

	[Fact]
	public void ProgressBarClampsItsValueAndFillsTheBar()
	{
		var bar = Scene<ProgressBar>("ProgressBar", true);
		bar.lights = UI("lights", bar.transform);
		bar.lights.anchoredPosition = new Vector2(270, 0);
		var fill = Make("probar", bar.transform, true).AddComponent<Image>();
		fill.fillAmount = 0;
		bar.probar = fill.rectTransform;
		bar.gameObject.SetActive(true);

		bar.progress = 0.4f;
		// Setting progress moves the lights from 270 to -270 at once. After 1.4 more seconds they
		// are back at 270.
		Assert.Equal(-270f, bar.lights.anchoredPosition.x);
		UnityHost.Run(0.2f);
		Assert.Equal(0.4f, fill.fillAmount, 3);
		UnityHost.Run(1.4f);
		Assert.Equal(270f, bar.lights.anchoredPosition.x, 3);
		// Out-of-range values are clamped: 1.6 reads back as 1 and -0.5 as 0, in both the property
		// and the image fill.
		bar.progress = 1.6f;
		UnityHost.Run(0.2f);
		Assert.Equal((1f, 1f), (bar.progress, fill.fillAmount));
		bar.progress = -0.5f;
		UnityHost.Run(0.2f);
		Assert.Equal((0f, 0f), (bar.progress, fill.fillAmount));
	}

	[Fact]
	public void ScrollArrowsMoveTheScrollByATenthWithinItsEnds()
	{
		var scroll = Make("Scroll", null, true).AddComponent<ScrollRect>();
		var arrows = new Button[4];
		for (int d = 0; d < 4; d++)
		{
			arrows[d] = Scene<Button>("arrow", true);
			var c = arrows[d].gameObject.AddComponent<ScrollButtonController>();
			c.scrollRect = scroll;
			c.direction = (ScrollButtonController.Direction)d;
			arrows[d].gameObject.SetActive(true);
		}
		Button left = arrows[0], right = arrows[1], top = arrows[2], down = arrows[3];
		Frames(1);
		scroll.normalizedPosition = new Vector2(0.5f, 0.3f);

		// Each arrow moves by 0.1. From (0.5, 0.3), left gives 0.4 horizontally and top lowers
		// vertical to 0.2. Down then raises it back to 0.3.
		Tap(left);
		Tap(top);
		UnityHost.Run(0.5f);
		Assert.Equal(0.4f, scroll.horizontalNormalizedPosition, 3);
		Assert.Equal(0.2f, scroll.verticalNormalizedPosition, 3);
		Tap(down);
		UnityHost.Run(0.5f);
		Assert.Equal(0.3f, scroll.verticalNormalizedPosition, 3);

		// At the ends (1, 0), right and top would go past the range, so the position stays put.
		scroll.normalizedPosition = new Vector2(1f, 0f);
		Tap(right);
		Tap(top);
		UnityHost.Run(0.5f);
		Assert.Equal(new Vector2(1f, 0f), scroll.normalizedPosition);

		// The arrow is still active, so the tap reaches it, but a disabled ScrollRect does not
		// move.
		scroll.enabled = false;
		Tap(left);
		UnityHost.Run(0.5f);
		Assert.Equal(1f, scroll.horizontalNormalizedPosition);
	}

	[Fact]
	public void LogoBouncesOncePerTapWithItsVoice()
	{
		Clip("Home/femalelogo0011", 5);
		var logo = Scene<LogoController>("Logo", true);
		logo.transform.localScale = Vector3.one * 0.9f;
		logo.gameObject.SetActive(true);
		Frames(1);
		// Counts the AudioSources on the audio manager that hold the logo clip, one per voice
		// played.
		int Voices() { return AudioManager.Instance.GetComponents<AudioSource>().Count(s => s.clip != null && s.clip.name == "Home/femalelogo0011"); }

		Tap(logo);
		UnityHost.Run(0.15f);
		Assert.Equal(0.95f, logo.transform.localScale.x, 2);
		Assert.Equal(0.85f, logo.transform.localScale.y, 2);
		// A tap during a running bounce starts neither a new bounce nor a second voice. The scale
		// settles back to 0.9 and the count stays 1.
		Tap(logo);
		UnityHost.Run(0.4f);
		Assert.Equal(new Vector3(0.9f, 0.9f, 1f), logo.transform.localScale);
		Assert.Equal(1, Voices());

		Tap(logo);
		UnityHost.Run(0.15f);
		Assert.Equal(0.95f, logo.transform.localScale.x, 2);
		Assert.Equal(2, Voices());
	}

	[Fact]
	public void EyeFollowsThePressedMouseInsideItsRadiusAndReturnsWhenReleased()
	{
		MakeCamera();
		var face = Make("face");
		face.transform.position = new Vector3(1, 1, 0);
		var eye = Scene<EyeFollowMouse>("eye");
		eye.transform.SetParent(face.transform, false);
		eye.radiusX = 0.3f;
		eye.radiusY = 0.2f;
		eye.gameObject.SetActive(true);
		Frames(1);

		// An unpressed mouse leaves the eye at its origin. Pressed, the eye moves toward the
		// pointer but stops at radiusX and radiusY, here (0.3, 0.2).
		UnityHost.SetMouse(new Vector3(768, 1024, 0), false);
		UnityHost.Run(1f);
		Assert.Equal(Vector3.zero, eye.transform.localPosition);
		UnityHost.SetMouse(new Vector3(768, 1024, 0), true);
		UnityHost.Run(4f);
		Assert.Equal(new Vector3(0.3f, 0.2f, 0), eye.transform.localPosition, new Near());
		UnityHost.SetMouse(Vector3.zero, true);
		UnityHost.Run(8f);
		Assert.Equal(new Vector3(-0.3f, -0.2f, 0), eye.transform.localPosition, new Near());
		UnityHost.SetMouse(Vector3.zero, false);
		UnityHost.Run(1f);
		Assert.Equal(Vector3.zero, eye.transform.localPosition, new Near());
	}

	[Fact]
	public void BlockLayersStackAndGoLastFirstAndTheAdBlockerShowsOnlyOnce()
	{
		RegisterPrefabs();
		string[] Shown() { return Object.FindObjectsOfType<BlockLayer>().Select(b => b.name).ToArray(); }

		// Show with no name adds BlockLayer2. A second Show of an existing name adds nothing.
		BlockLayer.Show();
		BlockLayer.Show("BlockLayer3");
		BlockLayer.Show("BlockLayer");
		BlockLayer.Show("BlockLayer");
		Assert.Equal(new[] { "BlockLayer2(Clone)", "BlockLayer3(Clone)", "BlockLayer(Clone)" }, Shown());

		// Remove with a delay takes off the most recent layer only after 0.7 seconds: still there
		// at 0.6, gone at 0.8.
		BlockLayer.Remove(0.7f);
		UnityHost.Run(0.6f);
		Assert.Equal(3, Shown().Length);
		UnityHost.Run(0.2f);
		Assert.Equal(new[] { "BlockLayer2(Clone)", "BlockLayer3(Clone)" }, Shown());

		BlockLayer.Show("BlockLayer");
		BlockLayer.Remove();
		BlockLayer.Remove();
		Frames(1);
		Assert.Equal(new[] { "BlockLayer2(Clone)" }, Shown());
		// Removing more layers than exist leaves an empty list without failing.
		BlockLayer.Remove();
		BlockLayer.Remove();
		Frames(1);
		Assert.Empty(Shown());
	}

	[Fact]
	public void RaceBackgroundAndItsLayersScrollWhileRolling()
	{
		var bg = Scene<RawImage>("bg", true);
		var roll = bg.gameObject.AddComponent<BackgroundController>();
		var fence = Scene<PositionConttoller>("fence");
		// The fence has no roll or speed of its own, yet it moves while the background rolls.
		fence.isRoll = false;
		fence.speed = 0;
		roll.posControllers = new[] { fence };
		bg.gameObject.SetActive(true);
		fence.gameObject.SetActive(true);

		UnityHost.Run(1f);
		Assert.Equal(-0.9f, bg.uvRect.x, 2);
		Assert.Equal(-76.8f, fence.transform.localPosition.x, 0);

		// After 11 seconds the fence still sits between -80 and -70 instead of drifting.
		UnityHost.Run(10f);
		Assert.InRange(fence.transform.localPosition.x, -80f, -70f);

		// Clearing isRoll freezes both the uv offset and the fence position.
		roll.isRoll = false;
		Frames(1);
		var uv = bg.uvRect;
		var x = fence.transform.localPosition.x;
		UnityHost.Run(1f);
		Assert.Equal(uv, bg.uvRect);
		Assert.Equal(x, fence.transform.localPosition.x);
	}
}
