// Stand-in of the Unity engine (not Unity itself): the static services (Time, Input, Screen, Application, Debug,
// PlayerPrefs, SceneManager) and UnityHost, the small host API through which the example and the tests do the
// player's part: reset the world, register scenes, Resources objects and Java-side stand-ins, set platform, mouse
// and screen, and run frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class UnityHost
	{
		public static List<string> log = new List<string>();
		public static string streamingAssetsPath = "";
		public static string persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");
		public static string resourcesPath = "";
		internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static Dictionary<string, Func<AndroidJavaObject, string, object[], object>> java = new Dictionary<string, Func<AndroidJavaObject, string, object[], object>>();
		internal static Vector3 mouse;
		internal static bool mousePressed;

		public static void Reset()
		{
			World.Clear();
			scenes.Clear(); resources.Clear(); java.Clear(); log.Clear();
			PlayerPrefs.DeleteAll();
			Time.Reset();
			Input.Reset();
			mouse = Vector3.zero; mousePressed = false;
			Screen.width = 768; Screen.height = 1024;
			Application.platform = RuntimePlatform.WindowsPlayer;
			AudioListener.volume = 1f;
			SceneManagement.SceneManager.s_active = "";
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		// a GameObject registered here is a prefab asset: out of the scene, it gets no lifecycle calls until instantiated
		public static void RegisterResource(string path, Object asset)
		{
			resources[path] = asset;
			GameObject go = Object.GameObjectOf(asset);
			if (go != null) go.transform.root.gameObject.m_asset = true;
			else asset.m_asset = true;
			if (asset is Sprite && ((Sprite)asset).texture != null) ((Sprite)asset).texture.m_asset = true;
		}
		public static void RegisterJava(string className, Func<AndroidJavaObject, string, object[], object> handler) { java[className] = handler; }
		public static void SetPlatform(RuntimePlatform p) { Application.platform = p; }
		public static void SetMouse(Vector3 screenPos, bool pressed) { mouse = screenPos; mousePressed = pressed; }
		public static void SetScreen(int w, int h) { Screen.width = w; Screen.height = h; }

		// the player sent to the background or back: OnApplicationPause to every active script
		public static void Pause(bool paused)
		{
			foreach (var go in World.objects.ToArray()) go.SendMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
		}

		public static void Step(float dt = 1f / 60f)
		{
			Time.Advance(dt);
			Input.Advance();
			World.Frame();
		}

		public static void Run(float seconds, float dt = 1f / 60f)
		{
			float end = Time.realtimeSinceStartup + seconds - dt / 2;
			while (Time.realtimeSinceStartup < end) Step(dt);
		}
	}

	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		/// <summary>
		/// realtimeSinceStartup grows only by the dt handed to each Step, never by wall-clock time
		/// as in Unity, so a test's slow or fast machine does not change it.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Reset() { timeScale = 1f; deltaTime = time = realtimeSinceStartup = 0; frameCount = 0; }
		internal static void Advance(float dt)
		{
			frameCount++;
			deltaTime = dt * timeScale;
			time += deltaTime;
			realtimeSinceStartup += dt;
		}
	}

	public static class Input
	{
		public static bool multiTouchEnabled = true;
		static bool s_pressed, s_down, s_up;
		internal static void Reset() { s_pressed = s_down = s_up = false; }
		internal static void Advance()
		{
			s_down = UnityHost.mousePressed && !s_pressed;
			s_up = !UnityHost.mousePressed && s_pressed;
			s_pressed = UnityHost.mousePressed;
		}
		public static Vector3 mousePosition { get { return UnityHost.mouse; } }
		/// <summary>
		/// Only button 0 is tracked in this stub; any other button always gives false, whereas
		/// Unity also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_pressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_up; }
	}

	public static class Screen
	{
		public static int width = 768;
		public static int height = 1024;
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		/// <summary>
		/// Always false in this stub, even when platform is set to an editor value, unlike Unity,
		/// which gives true while running in the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static string streamingAssetsPath { get { return UnityHost.streamingAssetsPath; } }
		public static string persistentDataPath { get { return UnityHost.persistentDataPath; } }
		public static int targetFrameRate = -1;
	}

	public static class Debug
	{
		static void Write(string kind, object message)
		{
			string line = kind + (message == null ? "Null" : message.ToString());
			UnityHost.log.Add(line);
		}
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_prefs = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) { object v; return s_prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return s_prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { s_prefs[key] = value; }
		public static void SetString(string key, string value) { s_prefs[key] = value; }
		public static bool HasKey(string key) { return s_prefs.ContainsKey(key); }
		public static void DeleteAll() { s_prefs.Clear(); }
		/// <summary>
		/// Empty body in this stub: prefs live only in memory and are lost on UnityHost.Reset,
		/// while Unity writes them to persistent storage.
		/// </summary>
		public static void Save() { }
	}

	public static class LayerMask
	{
		static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "meihei" };
		public static int NameToLayer(string layerName) { return Array.IndexOf(s_names, layerName); }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		internal static string s_active = "";
		public static Scene GetActiveScene() { return new Scene { name = s_active }; }

		/// <summary>
		/// Outside a frame this stub builds the scene at once, before LoadScene returns; Unity only
		/// loads it in the next frame.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			if (World.inFrame) World.pendingScene = sceneName;
			else Build(sceneName);
		}

		internal static void Build(string sceneName)
		{
			Action build;
			if (!UnityHost.scenes.TryGetValue(sceneName, out build))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			foreach (var go in World.objects.ToArray())
				if (go.transform.m_parent == null && !go.m_dontDestroy && !go.m_asset) World.DestroyNow(go);
			s_active = sceneName;
			build();
		}
	}
}
