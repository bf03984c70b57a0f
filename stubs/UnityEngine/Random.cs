// Stand-in for UnityEngine.Random (the engine's seedable random numbers; fixed default seed so runs repeat).
using System;

namespace UnityEngine {
	public sealed class Random {
		const int DefaultSeed = 12345;

		static int _seed = DefaultSeed;
		static System.Random _rng = new System.Random(DefaultSeed);

		public static int seed {
			get { return _seed; }
			set { _seed = value; _rng = new System.Random(value); }
		}

		/// <summary>
		/// Each engine reset sets the seed back to the default and restarts the sequence; Unity's
		/// Random has no such reset.
		/// </summary>
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init() { Engine.ResetHooks += () => { seed = DefaultSeed; }; }

		// [0, 1] inclusive
		public static float value { get { return (float)(_rng.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) {
			if (min < max) return (int)(min + _rng.NextInt64((long)max - min));
			if (min > max) return (int)(min - _rng.NextInt64((long)min - max));
			return min;
		}

		public static Vector2 insideUnitCircle {
			get {
				double angle = _rng.NextDouble() * Math.PI * 2.0;
				double radius = Math.Sqrt(_rng.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}
	}
}
