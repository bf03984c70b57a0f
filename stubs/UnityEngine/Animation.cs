// Stand-in for the engine's Animator (parameters and layer weights held in dictionaries; no state machine runs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	// No state machine runs, so every layer reports the default state.
	public struct AnimatorStateInfo
	{
		public int nameHash { get { return 0; } }
	}

	public class Animator : Behaviour
	{
		public bool applyRootMotion;
		public RuntimeAnimatorController runtimeAnimatorController;
		Dictionary<string, bool> _bools = new Dictionary<string, bool>();
		Dictionary<string, float> _floats = new Dictionary<string, float>();
		Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
		int _owner;

		public Animator()
		{
			_owner = _instanceId;
		}

		// Instantiate copies fields as they are: a clone takes its own copies of the dictionaries on first use.
		void _own()
		{
			if (_owner == _instanceId) return;
			_owner = _instanceId;
			_bools = new Dictionary<string, bool>(_bools);
			_floats = new Dictionary<string, float>(_floats);
			_layerWeights = new Dictionary<int, float>(_layerWeights);
		}

		// A stable hash of the name (FNV-1a over its UTF-16 units).
		public static int StringToHash(string name)
		{
			unchecked
			{
				uint h = 2166136261;
				foreach (char c in name)
				{
					h ^= c;
					h *= 16777619;
				}
				return (int)h;
			}
		}

		public void SetBool(string name, bool value) { _own(); _bools[name] = value; }

		public bool GetBool(string name)
		{
			_own();
			bool v;
			return _bools.TryGetValue(name, out v) && v;
		}

		public void SetFloat(string name, float value) { _own(); _floats[name] = value; }

		public float GetFloat(string name)
		{
			_own();
			float v;
			return _floats.TryGetValue(name, out v) ? v : 0f;
		}

		public void SetLayerWeight(int layerIndex, float weight) { _own(); _layerWeights[layerIndex] = weight; }

		public float GetLayerWeight(int layerIndex)
		{
			_own();
			float w;
			if (_layerWeights.TryGetValue(layerIndex, out w)) return w;
			return layerIndex == 0 ? 1f : 0f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}
	}
}
