// Stand-in for UnityEngine.PlayerPrefs (kept in a JSON file: OGAT_PREFS, default <dataPath>/playerprefs.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store _store;

		static string _path
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("OGAT_PREFS");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Application.dataPath, "playerprefs.json");
				return p;
			}
		}

		static Store _get()
		{
			if (_store != null) return _store;
			_store = new Store();
			string p = _path;
			if (File.Exists(p))
			{
				try
				{
					Store s = JsonSerializer.Deserialize<Store>(File.ReadAllText(p));
					if (s != null)
					{
						if (s.ints != null) _store.ints = s.ints;
						if (s.floats != null) _store.floats = s.floats;
						if (s.strings != null) _store.strings = s.strings;
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("[PlayerPrefs] could not read " + p + ": " + e.Message);
				}
			}
			return _store;
		}

		static void _remove(string key)
		{
			Store s = _get();
			s.ints.Remove(key);
			s.floats.Remove(key);
			s.strings.Remove(key);
		}

		public static void Save()
		{
			Store s = _get();
			string p = _path;
			string dir = Path.GetDirectoryName(p);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(p, JsonSerializer.Serialize(s, new JsonSerializerOptions { WriteIndented = true }));
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			int v;
			return _get().ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			float v;
			return _get().floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			string v;
			return _get().strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			_remove(key);
			_get().ints[key] = value;
			// Unlike Unity, which keeps changes in memory until Save or quit, each set here
			// rewrites the whole JSON file at once; SetFloat, SetString, DeleteKey and DeleteAll
			// do the same.
			Save();
		}

		public static void SetFloat(string key, float value)
		{
			_remove(key);
			_get().floats[key] = value;
			Save();
		}

		public static void SetString(string key, string value)
		{
			_remove(key);
			_get().strings[key] = value ?? "";
			Save();
		}

		public static bool HasKey(string key)
		{
			Store s = _get();
			return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			_remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			_store = new Store();
			Save();
		}

		internal static void _reset() { _store = null; }
	}
}
