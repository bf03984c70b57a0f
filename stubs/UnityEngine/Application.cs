// Stand-in for UnityEngine.Application (data path, level loading without scene files, quit, page calls, log callbacks).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		// host: set by Quit()
		public static bool quitRequested;
		// host: every OpenURL / ExternalCall / ExternalEval, as logged
		public static readonly List<string> externalCalls = new List<string>();
		// host: the build's level list (LoadLevel(int) picks from it; an unknown name is appended)
		public static readonly List<string> levels = new List<string>();
		// host: called with the level name when a loaded level comes in, before OnLevelWasLoaded is sent
		public static event Action<string> levelLoaded;

		public static event LogCallback logMessageReceived;
		static LogCallback _registered;

		static string _loadedLevelName = "";
		static int _loadedLevel;
		static string _pendingLevel;
		static AsyncOperation _pendingOp;

		public static string dataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("OGAT_DATA");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "Data");
				return p;
			}
		}

		/// <summary>
		/// Returns dataPath itself, unlike Unity, where persistentDataPath is a separate writable
		/// per-user folder.
		/// </summary>
		public static string persistentDataPath { get { return dataPath; } }

		public static bool isWebPlayer { get { return false; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always LinuxPlayer, whatever system actually runs it, unlike Unity, which reports the
		/// real platform.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string absoluteURL { get { return ""; } }
		public static string srcValue { get { return ""; } }

		public static int targetFrameRate { get; set; } = -1;

		public static string loadedLevelName { get { return _loadedLevelName; } }
		public static int loadedLevel { get { return _loadedLevel; } }
		public static int levelCount { get { return levels.Count; } }

		public static void LoadLevel(string name)
		{
			_pendingLevel = name;
			_pendingOp = null;
		}

		public static void LoadLevel(int index)
		{
			LoadLevel(index >= 0 && index < levels.Count ? levels[index] : index.ToString());
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			LoadLevel(name);
			_pendingOp = new AsyncOperation();
			return _pendingOp;
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return LoadLevelAsync(index >= 0 && index < levels.Count ? levels[index] : index.ToString());
		}

		internal static void _processLevelLoad()
		{
			if (_pendingLevel == null) return;
			if (_pendingOp != null && !_pendingOp.allowSceneActivation)
			{
				_pendingOp._progress = 0.9f;
				return;
			}
			string name = _pendingLevel;
			AsyncOperation op = _pendingOp;
			_pendingLevel = null;
			_pendingOp = null;
			Engine._destroySceneObjects();
			int index = levels.IndexOf(name);
			// A name not in the level list is appended and loaded, unlike Unity, which refuses a
			// level missing from the build settings and logs an error.
			if (index < 0)
			{
				levels.Add(name);
				index = levels.Count - 1;
			}
			_loadedLevelName = name;
			_loadedLevel = index;
			Time._levelLoadTime = Time._time;
			if (levelLoaded != null)
			{
				try { levelLoaded(name); }
				catch (Exception e) { Debug.LogException(e); }
			}
			Engine._sendToAll("OnLevelWasLoaded", index, true);
			if (op != null)
			{
				op._progress = 1f;
				op._isDone = true;
			}
		}

		// no streamed levels: every level is there
		public static float GetStreamProgressForLevel(string levelName) { return 1f; }

		public static void Quit()
		{
			if (quitRequested) return;
			quitRequested = true;
			Engine._sendToAll("OnApplicationQuit", null, false);
		}

		public static void OpenURL(string url)
		{
			// Only records and logs the URL, unlike Unity, which opens it in the system browser;
			// ExternalCall and ExternalEval likewise only record.
			_external("OpenURL " + url);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			var parts = new List<string>();
			foreach (object a in args) parts.Add(a == null ? "null" : a.ToString());
			_external("ExternalCall " + functionName + "(" + string.Join(", ", parts) + ")");
		}

		public static void ExternalEval(string script)
		{
			_external("ExternalEval " + script);
		}

		static void _external(string what)
		{
			externalCalls.Add(what);
			Debug.Log("[Application] " + what);
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			_registered = handler;
		}

		// the engine hands the registered handlers only what is logged on its main thread
		internal static void _log(string condition, string stackTrace, LogType type)
		{
			if (System.Threading.Thread.CurrentThread != Engine._mainThread) return;
			LogCallback r = _registered;
			LogCallback m = logMessageReceived;
			if (r != null) r(condition, stackTrace, type);
			if (m != null) m(condition, stackTrace, type);
		}

		internal static void _reset()
		{
			quitRequested = false;
			externalCalls.Clear();
			levels.Clear();
			levelLoaded = null;
			logMessageReceived = null;
			_registered = null;
			_loadedLevelName = "";
			_loadedLevel = 0;
			_pendingLevel = null;
			_pendingOp = null;
			targetFrameRate = -1;
		}
	}
}
