// Stand-in for small engine services: Screen, SystemInfo, QualitySettings, Caching, AssetBundle, Cursor, TextAsset, AsyncOperation and enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public enum ColorSpace
	{
		Uninitialized = -1,
		Gamma = 0,
		Linear = 1,
	}

	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1,
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Always 1280 by 720, even after SetResolution, whose width and height are ignored. Unity
		/// reports the real window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static bool fullScreen { get; set; }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			fullScreen = fullscreen;
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Every SystemInfo value here is fixed, whereas Unity reports the running device.
		/// </summary>
		public static string operatingSystem { get { return "Linux"; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static int graphicsShaderLevel { get { return 50; } }
		public static int graphicsMemorySize { get { return 4096; } }
		public static int systemMemorySize { get { return 16384; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsShadows { get { return true; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
		public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }
	}

	public static class Caching
	{
		public static long spaceOccupied { get { return 0; } }

		/// <summary>
		/// Deletes nothing and always returns true, whereas Unity clears the cached downloads.
		/// </summary>
		public static bool CleanCache()
		{
			return true;
		}
	}

	public static class Cursor
	{
		/// <summary>
		/// Empty, so the cursor never changes, unlike in Unity.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}

	public class ScriptableObject : Object
	{
	}

	public class TextAsset : Object
	{
		string _text;

		// host: a text asset (e.g. for Resources.Register)
		public TextAsset(string text)
		{
			_text = text ?? "";
		}

		public string text { get { return _text; } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool _isDone;
		internal float _progress;

		public bool isDone { get { return _isDone; } }
		public float progress { get { return _progress; } }
		public bool allowSceneActivation { get; set; } = true;

		internal override bool keepWaiting { get { return !_isDone; } }
	}

	public sealed class AssetBundle : Object
	{
		static readonly Dictionary<string, Object[]> _registry = new Dictionary<string, Object[]>();

		Object[] _assets;

		AssetBundle(Object[] assets)
		{
			_assets = assets;
		}

		// host: what the bundle at that URL holds
		public static void Register(string url, params Object[] assets)
		{
			_registry[url] = assets;
		}

		// for WWW.assetBundle: the registered bundle, or null
		internal static AssetBundle FromUrl(string url)
		{
			Object[] assets;
			if (url == null || !_registry.TryGetValue(url, out assets)) return null;
			AssetBundle b = new AssetBundle(assets);
			b.name = url;
			return b;
		}

		internal static AssetBundle FindByUrl(string url)
		{
			return FromUrl(url);
		}

		public Object[] LoadAll()
		{
			return (Object[])_assets.Clone();
		}

		/// <summary>
		/// Empty, so nothing is unloaded, unlike in Unity.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
		}

		internal static void _reset()
		{
			_registry.Clear();
		}
	}
}
