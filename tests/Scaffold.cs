// Shared test scaffolding: a fresh stand-in world per test, and the few builders that scenes and prefabs need.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bones2D;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// each test gets a fresh instance whose constructor resets the host and the game's statics; tests
/// share that static state, so the assembly runs them one at a time
/// </summary>
public abstract class GameTest
{
	public static readonly string Root = FindRoot();

	/// <summary>
	/// climbs from the test binary's folder to the first one holding src/Game.csproj; with no such
	/// folder GetDirectoryName reaches null at the drive root and Path.Combine throws
	/// </summary>
	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "src", "Game.csproj"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	protected GameTest()
	{
		UnityHost.Reset();
		UnityHost.streamingAssetsPath = Path.Combine(Root, "src", "Assets", "StreamingAssets");
		// a new folder per test (32 hex digits, no dashes), so files one test writes there are
		// never seen by the next
		UnityHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "skating-tests-" + Guid.NewGuid().ToString("N"));
		UnityHost.resourcesPath = Path.Combine(Root, "src", "Assets", "Resources");
		// the game's own static state, as a fresh start of the player leaves it
		UnlockManager.currentLv = 1;
		UnlockManager.full_version = "full_version";
		UnlockManager.all_content = "all_content";
		UnlockManager.all_level = "all_level";
		UnlockManager.no_ads = "no_ads";
		BasePageManager.loadedSprite.Clear();
		BasePageManager.loadedTexture2D.Clear();
		BasePageManager.cachedSprite.Clear();
		BasePageManager.cachedTexture2D.Clear();
		BasePageManager.sharedData.Clear();
		BaseTool.currentTool = null;
		// these private statics outlive a test; left alone, listeners and layers of an earlier
		// test's destroyed objects would still be registered. A renamed field makes GetField
		// return null and every test fail here
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
		((System.Collections.IDictionary)typeof(Messenger).GetField("m_events", flags).GetValue(null)).Clear();
		((System.Collections.IList)typeof(BlockLayer).GetField("blocks", flags).GetValue(null)).Clear();
		typeof(BlockLayer).GetField("isAdBlockShow", flags).SetValue(null, false);
	}

	// a scene or prefab object: built inactive so that fields are set before Awake, as Unity loads them
	protected static GameObject Make(string name, Transform parent = null, bool ui = false)
	{
		// ui objects carry a RectTransform from the start
		var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		// false keeps the local position, rotation and scale as built rather than the world ones
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// components added to it get no Awake or OnEnable until SetActive(true), so a builder can fill
	/// their fields first; children made under it need no deactivating of their own
	/// </summary>
	protected static GameObject Inactive(string name, Transform parent = null, bool ui = false)
	{
		var go = Make(name, parent, ui);
		go.SetActive(false);
		return go;
	}

	// a UI object (RectTransform), shown or not
	protected static RectTransform UI(string name, Transform parent, bool active = true)
	{
		var go = Make(name, parent, true);
		go.SetActive(active);
		return (RectTransform)go.transform;
	}

	/// <summary>
	/// one host step per frame; zero or less steps nothing
	/// </summary>
	protected static void Frames(int n) { for (int i = 0; i < n; i++) UnityHost.Step(); }

	/// <summary>
	/// only active objects are found, and null when there is none, which the tests use to see a
	/// BlockLayer gone
	/// </summary>
	protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	// the scene's main camera, tagged MainCamera at z -10
	protected static Camera MakeCamera(Transform parent = null)
	{
		var cam = Make("Main Camera", parent);
		// Camera.main finds it by this tag, and Mouse and At convert through it; at z -10 it looks
		// along +z at sprites lying on z 0
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		return cam.AddComponent<Camera>();
	}

	protected static Transform MakeCanvas(Transform parent = null)
	{
		var canvas = Make("Canvas", parent, true);
		canvas.tag = "Canvas";
		return canvas.transform;
	}

	// the prefabs every page loads: the BlockLayers (BlockLayer is the ad's), the VIcons bar and the sidebar's Item
	// (its art in its first child), locked by a video
	protected static ToolIconButton RegisterPrefabs()
	{
		foreach (var name in new[] { "BlockLayer", "BlockLayer2", "BlockLayer3" })
		{
			var block = Make(name);
			UnityHost.RegisterResource(name, block);
			// only the first of the three is the ad's block
			block.AddComponent<BlockLayer>().isAdBlock = name == "BlockLayer";
		}
		UnityHost.RegisterResource("VIcons", Make("VIcons", null, true));
		var item = Make("Item", null, true);
		UnityHost.RegisterResource("Item", item);
		item.AddComponent<Image>();
		Make("icon", item.transform, true).AddComponent<Image>();
		var icon = item.AddComponent<ToolIconButton>();
		icon.lockType = ToolIconButton.LockType.Video;
		return icon;
	}

	// a popup prefab in Resources: its mask and container
	protected static T MakePopup<T>(string name) where T : BasePopUp
	{
		var go = Make(name, null, true);
		UnityHost.RegisterResource(name, go);
		var p = go.AddComponent<T>();
		p.mask = Make("mask", go.transform, true).AddComponent<Image>();
		p.container = UI("container", go.transform);
		return p;
	}

	// a page's menu bar: home shown, next and done hidden; its step bench of that many pages, if it has one, tells the
	// page's listeners and then the bar of a page change
	protected static MenuController MakeMenu(Transform parent, int pages = 0, params UnityAction<PageView>[] onPageChange)
	{
		var menu = Make("Menu", parent, true).AddComponent<MenuController>();
		menu.BackHomeBrn = UI("back", menu.transform);
		menu.NextBtn = UI("next", menu.transform, false);
		menu.YesBtn = UI("yes", menu.transform, false);
		// with no pages there is no bench, and any onPageChange listeners are ignored
		if (pages == 0) return menu;
		menu.bench = Make("bench", menu.transform).AddComponent<PageView>();
		for (int i = 0; i < pages; i++) Make("step" + i, menu.bench.transform);
		// a UnityEvent calls its listeners in the order they were added, hence the page's before
		// the bar's
		foreach (var listener in onPageChange) menu.bench.onPageChange.AddListener(listener);
		menu.bench.onPageChange.AddListener(menu.pageChange);
		return menu;
	}

	// the skater's armature: its attachments as the pages dress them, the headwear and earring on hair-1, a body to tap
	protected static Armature MakeSkater(Transform parent)
	{
		var player = Make("player", parent).AddComponent<Armature>();
		foreach (var n in new[] { "l-arm1", "l-arm2", "l-hand", "r-arm1", "r-arn2", "r-hand", "top", "skirt", "xie-qian", "xie-hou",
			"l-foot", "l-leg1", "l-leg2", "r-foot", "r-leg1", "r-leg2", "hair-0", "hair-1", "makeup" })
			Make(n, player.transform).AddComponent<MeshRenderer>();
		// Find looks only at direct children
		var hair = player.transform.Find("hair-1");
		Make("headwear", hair).AddComponent<SpriteRenderer>();
		Make("earring", hair).AddComponent<SpriteRenderer>();
		Make("body", player.transform).AddComponent<BoxCollider2D>();
		return player;
	}

	protected static Particle2DSystem Particles(string name, Transform parent)
	{
		var go = Make(name, parent);
		Make("fx", go.transform).AddComponent<ParticleSystem>();
		return go.AddComponent<Particle2DSystem>();
	}

	protected static SpriteRenderer MakeSprite(string name, Transform parent, Vector3 pos, bool collider = false)
	{
		var go = Make(name, parent);
		go.transform.position = pos;
		// half a unit square at scale 1
		if (collider) go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
		return go.AddComponent<SpriteRenderer>();
	}

	// a sound in Resources, that many seconds long
	protected static AudioClip Clip(string path, int seconds = 1)
	{
		// mono at 44100 samples a second: 2 seconds is 88200 samples. The clip's name is the path,
		// which Playing matches on
		var clip = AudioClip.Create(path, 44100 * seconds, 1, 44100, false);
		UnityHost.RegisterResource(path, clip);
		return clip;
	}

	protected static bool Playing(string clip) { return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip != null && s.clip.name == clip && s.isPlaying); }

	// the mouse over a world point, pressed or not, for a frame
	protected static void Mouse(Vector3 world, bool pressed)
	{
		// needs a MainCamera in the scene, as MakeCamera gives
		UnityHost.SetMouse(Camera.main.WorldToScreenPoint(world), pressed);
		// one frame per call, so a Click is a press frame then a release frame
		UnityHost.Step();
	}

	protected static void Click(Vector3 world)
	{
		Mouse(world, true);
		Mouse(world, false);
	}

	// the launch scene, its store ids as the inspector holds them (stray spaces and newlines too), loaded: its art's material
	protected static Material LoadLaunchPage()
	{
		var mat = new Material((Shader)null);
		UnityHost.RegisterScene("LaunchPage", () =>
		{
			var page = Inactive("LaunchPage");
			var launch = page.AddComponent<LaunchPageManager>();
			launch.launchMat = mat;
			launch.launchContainer = UI("launchContainer", null);
			launch.ios_full_version = " full ";
			launch.ios_no_ads = "noads\n";
			launch.gp_full_version = " gp.full ";
			launch.gp_all_content = "gp.content";
			launch.gp_all_level = "gp.level";
			launch.gp_no_ads = "gp.noads\n";
			// activated only once every field is set, so LaunchPageManager's Awake sees them
			page.SetActive(true);
		});
		SceneManager.LoadScene("LaunchPage");
		return mat;
	}

	// ---- a UI tool (UGUIDrag + CollisionTriggerTool) and the EventSystem's drag calls on it ----

	protected static CollisionTriggerTool Tool(string name, Transform parent, UnityAction<CollisionTriggerTool> onHover, params Collider2D[] colliders)
	{
		var go = Make(name, parent, true);
		// tools start off at (3, -4.5) in world units, away from what they are dragged to
		go.transform.position = new Vector3(3, -4.5f);
		return Tool(go, onHover, colliders);
	}

	protected static CollisionTriggerTool Tool(GameObject go, UnityAction<CollisionTriggerTool> onHover, params Collider2D[] colliders)
	{
		go.AddComponent<UGUIDrag>();
		var tool = go.AddComponent<CollisionTriggerTool>();
		tool.colliders = colliders;
		tool.onHoverEvent.AddListener(onHover);
		return tool;
	}

	protected static PointerEventData At(Vector3 world)
	{
		return new PointerEventData(null) { position = Camera.main.WorldToScreenPoint(world), dragging = true };
	}

	// picked up where it lies, moved over a point for n drag events
	protected static void Drag(CollisionTriggerTool tool, Vector3 world, int strokes = 1)
	{
		var drag = tool.GetComponent<UGUIDrag>();
		drag.OnBeginDrag(At(tool.transform.position));
		for (int i = 0; i < strokes; i++) drag.OnDrag(At(world));
	}

	/// <summary>
	/// released wherever the drag left it
	/// </summary>
	protected static void Drop(CollisionTriggerTool tool) { tool.GetComponent<UGUIDrag>().OnEndDrag(At(tool.transform.position)); }

	/// <summary>
	/// a whole stroke; Drag alone leaves the tool held, which lets a test read a bar mid-stroke
	/// </summary>
	protected static void Stroke(CollisionTriggerTool tool, Vector3 world, int strokes = 1)
	{
		Drag(tool, world, strokes);
		Drop(tool);
	}

	// ---- the device SDKs' Java side ----

	public const string Internal = "com.common.android.InternalInterfaceManager";
	public const string Ads = "com.common.android.ads.AdsManager";
	public const string Analytics = "com.common.android.analyticscenter.AnalyticsManager";
	public const string Permission = "com.common.android.permission.PermissionHelper";
	public const string Iap = "com.common.android.iap.SSCIAPHelper";

	// on Android, Java-side stand-ins of the SDK classes AndroidHelper names: each call is recorded as
	// "Class.member(args)" and answered by `answer` (member, args) or with nothing: no ad, unpaid
	protected static List<string> JavaSdk(Func<string, object[], object> answer = null)
	{
		var calls = new List<string>();
		UnityHost.SetPlatform(RuntimePlatform.Android);
		foreach (var cls in new[] { Internal, Ads, Analytics, Permission, "com.common.android.moregame.MoreGames", Iap })
		{
			string c = cls;
			UnityHost.RegisterJava(c, (self, member, args) =>
			{
				if (member == "instance") return null;   // the stand-in hands out an object of the class
				// invariant culture keeps numbers alike on any machine, 1.5 as "1.5"; a call with
				// no arguments is recorded as "Class.member()"
				calls.Add(c + "." + member + "(" + string.Join(",", args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")");
				return answer == null ? null : answer(member, args);
			});
		}
		return calls;
	}

	// the SDK's answer, as the device sends it to PluginManager's GameObject
	protected static void Sdk(string message, string arg) { PluginManager.Instance.gameObject.SendMessage(message, arg); }
}
