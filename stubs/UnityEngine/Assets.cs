// Stand-in of the Unity engine (not Unity itself): textures (PNG through StbImageSharp/StbImageWriteSharp),
// sprites, materials, renderers, the orthographic camera, 2D box colliders, audio, particles, animator, WWW over
// file:// URLs and Resources. Nothing is drawn: a renderer only holds what it would show.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode;
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		internal Color[] m_pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width; this.height = height; this.format = format;
			m_pixels = new Color[width * height];
			for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = new Color(0.804f, 0.804f, 0.804f, 1f);
		}
		protected internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t.m_pixels = (Color[])m_pixels.Clone(); return t; }

		public Color GetPixel(int x, int y)
		{
			x = Wrap(x, width); y = Wrap(y, height);
			return m_pixels[y * width + x];
		}
		int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
			return Mathf.Clamp(v, 0, size - 1);
		}
		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = m_pixels[(y + j) * width + x + i];
			return r;
		}
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = c; }
		public void SetPixels(Color[] colors) { Array.Copy(colors, m_pixels, m_pixels.Length); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) m_pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
		}
		/// <summary>
		/// Does nothing here, since nothing is drawn; in Unity, Apply uploads the changed pixels to
		/// the GPU.
		/// </summary>
		public void Apply() { }
		/// <summary>
		/// makeNoLongerReadable is ignored here, so the pixels stay readable; Unity drops its CPU
		/// copy of the pixels when it is true.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

		// the screen is not rendered here: reading it gives a transparent block
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.clear);
		}

		public byte[] EncodeToPNG()
		{
			var data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = m_pixels[(height - 1 - y) * width + x];
					int o = (y * width + x) * 4;
					data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
				}
			using (var ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		public bool LoadImage(byte[] bytes)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			width = img.Width; height = img.Height;
			m_pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int o = ((height - 1 - y) * width + x) * 4;
					m_pixels[y * width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
				}
			return true;
		}

		internal static Texture2D FromFile(string file)
		{
			if (!File.Exists(file)) return null;
			var t = new Texture2D(2, 2);
			if (!t.LoadImage(File.ReadAllBytes(file))) return null;
			t.name = Path.GetFileNameWithoutExtension(file);
			return t;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public bool packed { get { return false; } }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Bounds bounds { get { return new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit)); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always returns a Shader with the requested name; Unity returns null when no shader has
		/// that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; name = source.name; }
		protected internal override Object CloneAsset() { return new Material(this); }
	}

	public class Renderer : Component
	{
		Material m_material;
		bool m_enabled = true;
		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public Material sharedMaterial { get { return m_material; } set { m_material = value; } }
		public Material material
		{
			// Here material is the shared material itself (one with a null shader is created when
			// none is set), so a change to it reaches every renderer sharing it; Unity instead
			// gives this renderer its own copy on first access.
			get { if (m_material == null) m_material = new Material((Shader)null); return m_material; }
			set { m_material = value; }
		}
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public Vector2 size;
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return base.bounds;
				Bounds b = sprite.bounds;
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), 1)));
			}
		}
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public static Camera main
		{
			get
			{
				foreach (var go in World.objects)
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					var c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		float UnitsPerPixel { get { return orthographicSize * 2f / Screen.height; } }
		/// <summary>
		/// Treats the camera as orthographic and unrotated: a pixel's offset from the screen
		/// centre, times orthographicSize*2/Screen.height, is added to the camera's x and y, and
		/// p.z to its z; Unity uses the camera's real projection and rotation. Example: on an
		/// 800×600 screen with size 5, pixel (500,300) gives camera x + 100/60 ≈ +1.67.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		internal virtual bool Contains(Vector2 p) { return false; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public bool OverlapPoint(Vector2 point) { return enabled && gameObject.activeInHierarchy && Contains(point); }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override bool Contains(Vector2 p)
		{
			Vector3 l = transform.InverseTransformPoint(new Vector3(p.x, p.y, transform.position.z));
			return Math.Abs(l.x - offset.x) <= size.x / 2 && Math.Abs(l.y - offset.y) <= size.y / 2;
		}
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
			}
		}
	}

	public static class Physics2D
	{
		/// <summary>
		/// A mask of -1 takes every layer, Ignore Raycast included; Unity's default mask for this
		/// call leaves that layer out.
		/// </summary>
		public static Collider2D[] OverlapPointAll(Vector2 point) { return OverlapPointAll(point, -1); }
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
		{
			return OverlapPointAll(point, layerMask, float.NegativeInfinity, float.PositiveInfinity);
		}
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask, float minDepth, float maxDepth)
		{
			var hits = new List<Collider2D>();
			foreach (var go in World.objects.ToArray())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				float z = go.transform.position.z;
				if (z < minDepth || z > maxDepth) continue;
				foreach (var c in go.m_components)
				{
					var col = c as Collider2D;
					if (col != null && !col.m_destroyed && col.enabled && col.Contains(point)) hits.Add(col);
				}
			}
			// nearest the camera first (increasing z), as Unity orders them
			return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(hits, c => c.transform.position.z));
		}
		public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1)
		{
			var hits = OverlapPointAll(point, layerMask);
			return hits.Length > 0 ? hits[0] : null;
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		internal float m_startTime = -1;
		internal float m_oneShotsEnd;
		public bool isPlaying
		{
			get
			{
				if (m_startTime >= 0 && clip != null && (loop || Time.time < m_startTime + clip.length)) return true;
				return Time.time < m_oneShotsEnd;
			}
		}
		public void Play() { m_startTime = Time.time; }
		public void Stop() { m_startTime = -1; m_oneShotsEnd = 0; }
		public void Pause() { m_startTime = -1; }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			if (c == null) return;
			m_oneShotsEnd = Math.Max(m_oneShotsEnd, Time.time + c.length);
		}
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public class ParticleSystem : Component
	{
		bool m_playing;
		public bool isPlaying { get { return m_playing; } }
		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			m_playing = true;
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.m_playing = true;
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			m_playing = false;
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.m_playing = false;
		}
		/// <summary>
		/// Pauses only this system; Unity's Pause() also pauses child systems by default.
		/// </summary>
		public void Pause() { m_playing = false; }
	}

	public struct AnimatorStateInfo
	{
		internal string m_name;
		internal float m_time;
		public bool IsName(string name) { return m_name == name; }
		public float normalizedTime { get { return m_time; } }
	}

	public class Animator : Behaviour
	{
		string m_state;
		float m_stateTime;
		public float speed = 1f;
		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { m_state = stateName; m_stateTime = normalizedTime; }
		/// <summary>
		/// normalizedTime stays at the value passed to Play; in Unity it grows as the state plays.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_name = m_state, m_time = m_stateTime }; }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	// reads file:// URLs (the only kind the game loads); done on the next frame
	public class WWW : CustomYieldInstruction, IDisposable
	{
		int m_doneFrame;
		byte[] m_bytes;
		Texture2D m_texture;
		public string url { get; private set; }
		public string error { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			m_doneFrame = Time.frameCount + 1;
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
			else error = "404 Not Found: " + url;
		}
		public bool isDone { get { return Time.frameCount >= m_doneFrame; } }
		public override bool keepWaiting { get { return !isDone; } }
		public Texture2D texture
		{
			get
			{
				if (m_texture != null) return m_texture;
				m_texture = new Texture2D(2, 2);
				if (m_bytes != null && m_texture.LoadImage(m_bytes)) m_texture.name = Path.GetFileNameWithoutExtension(url);
				return m_texture;
			}
		}
		public Texture2D textureNonReadable { get { return texture; } }
		public void Dispose() { }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;
		public Object asset { get { return m_asset; } }
	}

	// objects the host registered under a path, else image files under UnityHost.resourcesPath
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			Object o;
			if (UnityHost.resources.TryGetValue(path, out o))
			{
				if (type.IsInstanceOfType(o)) return o;
				if (o is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
				return null;
			}
			if (type != typeof(Object) && type != typeof(Texture2D) && type != typeof(Texture) && type != typeof(Sprite)) return null;
			foreach (var ext in new[] { ".png", ".jpg" })
			{
				var tex = Texture2D.FromFile(Path.Combine(UnityHost.resourcesPath, path + ext));
				if (tex == null) continue;
				tex.m_asset = true;
				if (type != typeof(Sprite)) return tex;
				Object sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
				sprite.m_asset = true;
				return sprite;
			}
			return null;
		}
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest { m_asset = Load(path, type), m_doneFrame = Time.frameCount + 1 };
		}
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			string prefix = path.TrimEnd('/') + "/";
			foreach (var pair in UnityHost.resources)
				if ((pair.Key == path || pair.Key.StartsWith(prefix)) && pair.Value is T) list.Add((T)pair.Value);
			if (list.Count == 0 && (typeof(T) == typeof(Sprite) || typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture)))
			{
				string dir = Path.Combine(UnityHost.resourcesPath, path);
				if (Directory.Exists(dir))
				{
					var files = Directory.GetFiles(dir, "*.png");
					Array.Sort(files, StringComparer.Ordinal);
					foreach (var f in files) list.Add(Load<T>(path.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(f)));
				}
			}
			return list.ToArray();
		}
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder;
		public Camera worldCamera;
	}
}
