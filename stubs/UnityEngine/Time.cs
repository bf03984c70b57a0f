// Stand-in for UnityEngine.Time (deterministic: every frame is one 0.02 s fixed step).
namespace UnityEngine
{
	public static class Time
	{
		internal const float Step = 0.02f;

		internal static double _time;
		internal static double _unscaledTime;
		internal static double _levelLoadTime;
		internal static int _frameCount;
		internal static float _timeScale = 1f;
		internal static float _fixedDeltaTime = Step;
		internal static bool _inFixed;

		public static float time { get { return (float)_time; } }
		public static float deltaTime { get { return _inFixed ? fixedDeltaTime : Step * _timeScale; } }
		/// <summary>
		/// In this stub, unscaledDeltaTime is fixed at 0.02 s and realtimeSinceStartup grows by
		/// that much for each advanced frame, unlike Unity, which measures real elapsed time.
		/// </summary>
		public static float unscaledDeltaTime { get { return Step; } }
		public static float smoothDeltaTime { get { return Step * _timeScale; } }
		public static float realtimeSinceStartup { get { return (float)_unscaledTime; } }
		public static float timeSinceLevelLoad { get { return (float)(_time - _levelLoadTime); } }
		public static int frameCount { get { return _frameCount; } }

		public static float fixedDeltaTime
		{
			get { return _fixedDeltaTime; }
			set { _fixedDeltaTime = value; }
		}

		public static float timeScale
		{
			get { return _timeScale; }
			set { _timeScale = value; }
		}

		internal static void _advance()
		{
			_frameCount++;
			_unscaledTime += Step;
			_time += Step * _timeScale;
		}

		internal static void _reset()
		{
			_time = 0;
			_unscaledTime = 0;
			_levelLoadTime = 0;
			_frameCount = 0;
			_timeScale = 1f;
			_fixedDeltaTime = Step;
			_inFixed = false;
		}
	}
}
