// Stand-in for UnityEngine.Resources (assets the host registered under a path; no asset files).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly List<KeyValuePair<string, Object>> _assets = new List<KeyValuePair<string, Object>>();

		static string _norm(string path)
		{
			return (path ?? "").Replace('\\', '/').Trim('/');
		}

		// host: make an asset loadable under a path ("Folder/Name")
		public static void Register(string path, Object asset)
		{
			_assets.Add(new KeyValuePair<string, Object>(_norm(path), asset));
		}

		// the asset itself, or for a component type the component on a registered GameObject
		static Object _as(Object asset, Type type)
		{
			if (Object._isNull(asset)) return null;
			if (type.IsInstanceOfType(asset)) return asset;
			GameObject go = asset as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string p = _norm(path);
			foreach (var kv in _assets)
			{
				if (kv.Key != p) continue;
				Object o = _as(kv.Value, systemTypeInstance);
				if (o != null) return o;
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string p = _norm(path);
			var list = new List<Object>();
			foreach (var kv in _assets)
			{
				if (p.Length > 0 && kv.Key != p && !kv.Key.StartsWith(p + "/")) continue;
				Object o = _as(kv.Value, systemTypeInstance);
				if (o != null && !list.Contains(o)) list.Add(o);
			}
			Array arr = Array.CreateInstance(systemTypeInstance, list.Count);
			for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
			return (Object[])arr;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return (T[])LoadAll(path, typeof(T));
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = Engine._findObjects(type, false);
			foreach (var kv in _assets)
				if (!Object._isNull(kv.Value) && type.IsInstanceOfType(kv.Value) && !list.Contains(kv.Value)) list.Add(kv.Value);
			Array arr = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
			return (Object[])arr;
		}

		// as the engine: only a single asset is unloaded, never a game object or a component
		public static void UnloadAsset(Object assetToUnload)
		{
			// Apart from this check, the stub unloads nothing, unlike Unity, which frees the
			// asset.
			if (assetToUnload is GameObject || assetToUnload is Component)
				throw new ArgumentException("UnloadAsset takes a single asset, not a game object or a component");
		}

		/// <summary>
		/// Nothing is unloaded, and the operation comes back already done, unlike Unity's, which
		/// completes over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op._isDone = true;
			op._progress = 1f;
			return op;
		}

		internal static void _reset()
		{
			_assets.Clear();
		}
	}
}
