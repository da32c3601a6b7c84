// Shared test scaffolding: a fresh stand-in world per test, and the few builders that scenes and prefabs need.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
	public static readonly string Root = FindRoot();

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
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
		((System.Collections.IDictionary)typeof(Messenger).GetField("m_events", flags).GetValue(null)).Clear();
		((System.Collections.IList)typeof(BlockLayer).GetField("blocks", flags).GetValue(null)).Clear();
		typeof(BlockLayer).GetField("isAdBlockShow", flags).SetValue(null, false);
	}

	// a scene or prefab object: built inactive so that fields are set before Awake, as Unity loads them
	protected static GameObject Make(string name, Transform parent = null, bool ui = false)
	{
		var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	protected static void Frames(int n) { for (int i = 0; i < n; i++) UnityHost.Step(); }
}
