// The host's part of the game, as the Unity player would do it: it builds the LaunchPage scene as the scene file
// holds it, loads it, runs a few seconds of frames and prints what the page did.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	static void Main()
	{
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "src", "Game.csproj"))) root = Path.GetDirectoryName(root);

		UnityHost.Reset();
		UnityHost.streamingAssetsPath = Path.Combine(root, "src", "Assets", "StreamingAssets");
		UnityHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "skating-wedding");

		Material launchMat = new Material(Shader.Find("Unlit/Texture"));
		UnityHost.RegisterScene("LaunchPage", () =>
		{
			// scene objects get their inspector values before Awake, as a loaded scene's do
			var page = new GameObject("LaunchPage");
			page.SetActive(false);
			var canvas = new GameObject("Canvas", typeof(RectTransform));
			var container = new GameObject("launchContainer", typeof(RectTransform));
			container.transform.SetParent(canvas.transform, false);
			var launch = page.AddComponent<LaunchPageManager>();
			launch.launchMat = launchMat;
			launch.launchContainer = (RectTransform)container.transform;
			launch.ios_full_version = " com.skating.wedding.fullversion ";
			launch.ios_all_content = " com.skating.wedding.allcontent ";
			launch.ios_all_level = " com.skating.wedding.alllevel ";
			launch.ios_no_ads = " com.skating.wedding.noads ";
			page.SetActive(true);
		});

		SceneManager.LoadScene("LaunchPage");
		UnityHost.Run(4f);

		Texture shown = launchMat.mainTexture;
		Console.WriteLine("launch texture on launchMat: " + (shown == null ? "none" : shown.name + " " + shown.width + "x" + shown.height + " " + ((Texture2D)shown).filterMode));
		Console.WriteLine("store ids: " + string.Join(", ", UnlockManager.full_version, UnlockManager.all_content, UnlockManager.all_level, UnlockManager.no_ads));
		Console.WriteLine("loading: " + (Loading.current == null ? "none" : "to the next scene, launch loading " + Loading.current.isLaunchLoading + ", next delay " + Loading.current.nextDelay));
		Console.WriteLine("log:");
		foreach (var line in UnityHost.log) Console.WriteLine("  " + line);
	}
}
