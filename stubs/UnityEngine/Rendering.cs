// Stand-in for the engine's rendering types (textures, materials, shaders, renderers, meshes, cameras, lights, particles, Graphics, GL): they hold what is set and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		VertexLit = 0,
		Forward = 1,
		DeferredLighting = 2
	}

	public class Texture : Object
	{
		internal int _width;
		internal int _height;

		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
	}

	public class Texture2D : Texture
	{
		Color[] _pixels;
		internal byte[] _bytes;

		Texture2D()
		{
			_pixels = new Color[0];
		}

		public Texture2D(int width, int height)
		{
			_width = width;
			_height = height;
			_pixels = new Color[Math.Max(0, width * height)];
		}

		public Color GetPixel(int x, int y)
		{
			if (_width <= 0 || _height <= 0) return new Color(0f, 0f, 0f, 0f);
			// Coordinates outside the texture are always clamped to the edge here; Unity clamps or
			// repeats them according to the texture's wrap mode.
			x = Mathf.Clamp(x, 0, _width - 1);
			y = Mathf.Clamp(y, 0, _height - 1);
			return _pixels[y * _width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= _width || y >= _height) return;
			_pixels[y * _width + x] = color;
		}

		public void Apply()
		{
		}

		// Keeps the bytes; pixels are not decoded. The size is read from a PNG header, else 1x1.
		public bool LoadImage(byte[] data)
		{
			_bytes = data;
			int w = 1, h = 1;
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G'
				&& data[12] == (byte)'I' && data[13] == (byte)'H' && data[14] == (byte)'D' && data[15] == (byte)'R')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				if (w <= 0 || h <= 0 || (long)w * h > 1 << 24) { w = 1; h = 1; }
			}
			_width = w;
			_height = h;
			_pixels = new Color[w * h];
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		public int depth;

		RenderTexture()
		{
		}

		public RenderTexture(int width, int height, int depth)
		{
			_width = width;
			_height = height;
			this.depth = depth;
		}

		public bool Create()
		{
			// Always reports success without allocating anything, while Unity creates the texture
			// on the graphics device.
			return true;
		}

		public void Release()
		{
		}

		public void DiscardContents()
		{
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, float> _globalFloats = new Dictionary<string, float>();

		public bool isSupported { get { return true; } }

		public static Shader Find(string name)
		{
			// Unity returns null for a name it cannot find; this stub always returns a new shader
			// carrying the name, so a missing shader is never detected.
			Shader s = new Shader();
			s.name = name;
			return s;
		}

		public static void SetGlobalFloat(string propertyName, float value)
		{
			_globalFloats[propertyName] = value;
		}

		public static float GetGlobalFloat(string propertyName)
		{
			float v;
			return _globalFloats.TryGetValue(propertyName, out v) ? v : 0f;
		}

		internal static void _reset()
		{
			_globalFloats.Clear();
		}
	}

	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		Dictionary<string, float> _floats = new Dictionary<string, float>();
		Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();

		int _owner;

		Material()
		{
			_owner = _instanceId;
		}

		public Material(Shader shader)
		{
			_owner = _instanceId;
			this.shader = shader;
		}

		// Instantiate copies fields as they are: a clone takes its own copies of the dictionaries on first use.
		void _own()
		{
			if (_owner == _instanceId) return;
			_owner = _instanceId;
			_colors = new Dictionary<string, Color>(_colors);
			_floats = new Dictionary<string, float>(_floats);
			_textures = new Dictionary<string, Texture>(_textures);
			_vectors = new Dictionary<string, Vector4>(_vectors);
		}

		public Material(Material source)
		{
			_owner = _instanceId;
			shader = source.shader;
			_name = source._name;
			_colors = new Dictionary<string, Color>(source._colors);
			_floats = new Dictionary<string, float>(source._floats);
			_textures = new Dictionary<string, Texture>(source._textures);
			_vectors = new Dictionary<string, Vector4>(source._vectors);
		}

		// The shader source is not compiled; the material gets a shader holding no name.
		public Material(string contents)
		{
			_owner = _instanceId;
			shader = new Shader();
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color color) { _own(); _colors[propertyName] = color; }

		public Color GetColor(string propertyName)
		{
			_own();
			Color c;
			return _colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public void SetFloat(string propertyName, float value) { _own(); _floats[propertyName] = value; }

		public float GetFloat(string propertyName)
		{
			_own();
			float v;
			return _floats.TryGetValue(propertyName, out v) ? v : 0f;
		}

		public void SetTexture(string propertyName, Texture texture) { _own(); _textures[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			_own();
			Texture t;
			return _textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public void SetVector(string propertyName, Vector4 vector) { _own(); _vectors[propertyName] = vector; }

		public Vector4 GetVector(string propertyName)
		{
			_own();
			Vector4 v;
			return _vectors.TryGetValue(propertyName, out v) ? v : new Vector4(0f, 0f, 0f, 0f);
		}

		public bool SetPass(int pass) { return true; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		Material[] _shared = new Material[0];
		// the instances this renderer made from its shared materials (the engine copies once, on first access)
		Material[] _instances = new Material[0];
		int _owner;

		public Renderer()
		{
			_owner = _instanceId;
		}

		public Material sharedMaterial
		{
			get { return _shared.Length > 0 ? _shared[0] : null; }
			set
			{
				if (_shared.Length == 0) _shared = new Material[1];
				_shared[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_shared.Clone(); }
			set { _shared = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material material
		{
			get
			{
				if (_shared.Length == 0) return null;
				return _instanceAt(0);
			}
			set { sharedMaterial = value; _markInstance(0, value); }
		}

		public Material[] materials
		{
			get
			{
				Material[] res = new Material[_shared.Length];
				for (int i = 0; i < res.Length; i++) res[i] = _instanceAt(i);
				return res;
			}
			set
			{
				sharedMaterials = value;
				for (int i = 0; i < _shared.Length; i++) _markInstance(i, _shared[i]);
			}
		}

		Material _instanceAt(int i)
		{
			if (_owner != _instanceId)
			{
				// a clone made by Instantiate: the instances it copied belong to the original
				_owner = _instanceId;
				_instances = new Material[0];
			}
			Material m = _shared[i];
			if (m == null) return null;
			if (i < _instances.Length && ReferenceEquals(_instances[i], m)) return m;
			Material inst = new Material(m);
			inst.name = m.name + " (Instance)";
			_shared[i] = inst;
			_markInstance(i, inst);
			return inst;
		}

		void _markInstance(int i, Material m)
		{
			if (_instances.Length < _shared.Length) Array.Resize(ref _instances, _shared.Length);
			if (i < _instances.Length) _instances[i] = m;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public bool updateWhenOffscreen;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] _positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0) return;
			if (index >= _positions.Length) Array.Resize(ref _positions, index + 1);
			_positions[index] = position;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		/// <summary>
		/// Leaves the mesh unchanged, whereas Unity builds it from the given meshes.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			// Gives the shared mesh itself; Unity's mesh getter makes and keeps a copy on first
			// access, so changes made through it here reach every user of the shared mesh.
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			s.pivot = pivot;
			return s;
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
		public Color color = Color.white;
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float emissionRate = 10f;

		public void Emit(int count)
		{
		}
	}

	public class Camera : Behaviour
	{
		// 1 world unit is this many screen pixels in the plain top-down mapping
		internal const float PixelsPerUnit = 20f;

		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Object o in Engine._findObjects(typeof(Camera), true))
				{
					Camera c = (Camera)o;
					if (!c.enabled) continue;
					if (c.CompareTag("MainCamera")) return c;
					if (first == null) first = c;
				}
				// With no enabled camera tagged MainCamera this falls back to the first enabled
				// camera found; Unity returns null in that case.
				return first;
			}
		}

		public void Render()
		{
		}

		static RenderTexture _frame;

		// each frame before OnGUI: the image effects (OnRenderImage) of every enabled camera's scripts, in order
		internal static void _renderImages()
		{
			// One frame texture, made at the screen size of the first call and never filled or
			// resized, is passed to every script as the source image; in Unity the source holds
			// what the camera rendered.
			if (_frame == null) _frame = new RenderTexture(Screen.width, Screen.height, 24);
			foreach (Object o in Engine._findObjects(typeof(Camera), true))
			{
				Camera c = (Camera)o;
				if (!c.enabled) continue;
				foreach (Component comp in c._gameObject._components.ToArray())
				{
					MonoBehaviour mb = comp as MonoBehaviour;
					if (mb != null && !mb._destroyed && mb._started && mb._onEnableCalled && mb._enabled)
						Engine._callWithArgs(mb, "OnRenderImage", new object[] { _frame, c.targetTexture });
				}
			}
		}

		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

		/// <summary>
		/// UsePlayerSettings always resolves to Forward here instead of to the project's setting.
		/// </summary>
		public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }

		internal Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		// Top-down: the camera's x,z sits at the centre of its pixel rect, screen y grows with world z, rays point straight down.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect pr = pixelRect;
			Vector3 cam = transform.position;
			Vector3 origin = new Vector3(cam.x + (position.x - pr.center.x) / PixelsPerUnit, cam.y, cam.z + (position.y - pr.center.y) / PixelsPerUnit);
			return new Ray(origin, new Vector3(0f, -1f, 0f));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			Vector3 cam = transform.position;
			return new Vector3(pr.center.x + (position.x - cam.x) * PixelsPerUnit, pr.center.y + (position.z - cam.z) * PixelsPerUnit, cam.y - position.y);
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);

		internal static void _reset()
		{
			ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		}
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}

	public static class Graphics
	{
		public static Material lastBlitMaterial;
		public static int blitCount;

		public static void Blit(Texture source, RenderTexture dest)
		{
			// Unlike Unity, no pixels reach dest: each Blit only records its material (null for
			// this overload) and increments blitCount.
			lastBlitMaterial = null;
			blitCount++;
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Blit(source, dest, mat, -1);
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
		{
			lastBlitMaterial = mat;
			blitCount++;
		}

		public static void DrawTexture(Rect screenRect, Texture texture)
		{
		}

		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder)
		{
		}

		internal static void _reset()
		{
			lastBlitMaterial = null;
			blitCount = 0;
		}

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			Engine.ResetHooks += _reset;
			Engine.ResetHooks += Shader._reset;
			Engine.ResetHooks += RenderSettings._reset;
			Engine.BeforeGUI += Camera._renderImages;
		}
	}

	public static class GL
	{
		public const int LINES = 1;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
	}
}
