// Stand-in for Unity's rendering types (Renderer, SpriteRenderer, Sprite, Material, textures, Light, Camera, Gizmos): plain, data only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		[SerializeField] internal Material[] m_Materials = new Material[0];
		Material[] instanced;	// materials this renderer made its own: .material copies a shared one once, as Unity does

		public Material[] materials {
			get {
				if (instanced != m_Materials) instanced = m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
				return m_Materials.ToArray();
			}
			set { instanced = m_Materials = value.ToArray(); }
		}
		public Material material {
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = m_Materials.Length > 1 ? m_Materials.Skip(1).Prepend(value).ToArray() : new[] { value }; }
		}

		internal virtual Rect LocalBox() { return new Rect(0f, 0f, 0f, 0f); }

		// the world axis-aligned box around the local box
		public Bounds bounds {
			get {
				Rect r = LocalBox();
				float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
				for (int i = 0; i < 4; i++) {
					Vector3 p = transform.TransformPoint(new Vector3(r.x + (i % 2) * r.width, r.y + (i / 2) * r.height, 0f));
					x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
				}
				return new Bounds(new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, transform.position.z), new Vector3(x1 - x0, y1 - y0, 0f));
			}
		}

		internal bool seen;	// visible at the last render (Host.Visibility)

		// seen by an enabled camera of a live object
		public bool isVisible {
			get {
				if (!enabled || !gameObject.activeInHierarchy) return false;
				Bounds b = bounds;
				return Object.FindObjectsOfType<Camera>().Any(c => c.isActiveAndEnabled && c.Sees(b));
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		static readonly Material sprites_default = new Material { name = "Sprites-Default" };
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;

		public SpriteRenderer() { m_Materials = new[] { sprites_default }; }
		internal override Rect LocalBox() {
			if (sprite == null) return base.LocalBox();
			Bounds b = sprite.bounds;
			return new Rect(b.min.x, b.min.y, b.size.x, b.size.y);
		}
	}

	public class LineRenderer : Renderer
	{
		internal readonly List<Vector3> positions = new List<Vector3>();
		public void SetPosition(int index, Vector3 position) {
			while (positions.Count <= index) positions.Add(Vector3.zero);
			positions[index] = position;
		}
	}

	public class TrailRenderer : Renderer { }

	public class Sprite : Object
	{
		internal Texture2D texture;
		internal Rect rect = new Rect(0f, 0f, 100f, 100f);
		internal Vector2 pivot = new Vector2(0.5f, 0.5f);	// normalized
		internal float pixelsPerUnit = 100f;

		internal Sprite() { }

		public Bounds bounds => new Bounds(
			new Vector3((0.5f - pivot.x) * rect.width / pixelsPerUnit, (0.5f - pivot.y) * rect.height / pixelsPerUnit, 0f),
			new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal Material() { }
		public Material(Material source) {
			name = source.name;
			values = new Dictionary<string, object>(source.values);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Color GetColor(string name) { return values.TryGetValue(name, out object v) ? (Color)v : Color.white; }
		public void SetColor(string name, Color value) { values[name] = value; }
		public void SetFloat(string name, float value) { values[name] = value; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum TextureFormat { RGB24 = 3 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
		/// <summary>
		/// Copies nothing in this stub, unlike Unity, which reads the given screen rectangle into
		/// the texture; Apply below is likewise empty.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture { }

	public class MovieTexture : Texture
	{
		AudioClip clip;
		// the movie's length; a placeholder movie lasts one second unless the host says otherwise
		public float duration { get; set; } = 1f;
		public AudioClip audioClip => clip ?? (clip = new AudioClip { length = duration });
		public void Play() { }	// nothing shows; the caller plays audioClip itself
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		// the first enabled camera of a live object tagged "MainCamera"
		public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

		float aspect => Screen.width * rect.width / (Screen.height * rect.height);

		/// <summary>
		/// Only orthographic projection is modelled here, as a view 2·orthographicSize high and
		/// aspect times as wide around the camera; Unity also handles perspective cameras.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 c = transform.position;
			return new Vector3((position.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (position.y - c.y) / (2f * orthographicSize) + 0.5f, position.z - c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) {
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (position.y - 0.5f) * 2f * orthographicSize, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
		}

		internal bool Sees(Bounds b) {
			Vector3 lo = WorldToViewportPoint(b.min), hi = WorldToViewportPoint(b.max);
			return hi.x >= 0f && lo.x <= 1f && hi.y >= 0f && lo.y <= 1f;
		}
	}

	public static class RenderSettings
	{
		public static Color ambientSkyColor = Color.black;
	}

	public static class Graphics
	{
		/// <summary>
		/// Both overloads do nothing here, unlike Unity, which renders source into dest, through
		/// the material when one is given.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		/// <summary>
		/// Gizmos draw nothing in this stub, unlike in Unity's scene view.
		/// </summary>
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
}
