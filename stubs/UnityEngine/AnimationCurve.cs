// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (a curve of keys, evaluated linearly between them).
using System;

namespace UnityEngine {
	public struct Keyframe {
		float m_Time;
		float m_Value;
		float m_InTangent;
		float m_OutTangent;

		public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve {
		Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve() { m_Keys = new Keyframe[0]; }

		public Keyframe[] keys {
			get { return (Keyframe[])m_Keys.Clone(); }
			set {
				Keyframe[] k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
				m_Keys = k;
			}
		}

		public Keyframe this[int index] { get { return m_Keys[index]; } }

		public int length { get { return m_Keys.Length; } }

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key) {
			for (int i = 0; i < m_Keys.Length; i++) {
				if (m_Keys[i].time == key.time) return -1;
			}
			int index = 0;
			while (index < m_Keys.Length && m_Keys[index].time < key.time) index++;
			Keyframe[] k = new Keyframe[m_Keys.Length + 1];
			Array.Copy(m_Keys, 0, k, 0, index);
			k[index] = key;
			Array.Copy(m_Keys, index, k, index + 1, m_Keys.Length - index);
			m_Keys = k;
			return index;
		}

		/// <summary>
		/// Interpolates in a straight line between neighbouring keys and ignores inTangent and
		/// outTangent, unlike Unity, which evaluates a Hermite curve shaped by those tangents; only
		/// straight-segment curves match.
		/// </summary>
		public float Evaluate(float time) {
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			for (int i = 1; i < n; i++) {
				if (time <= m_Keys[i].time) {
					Keyframe a = m_Keys[i - 1], b = m_Keys[i];
					float span = b.time - a.time;
					if (span <= 0f) return b.value;
					return a.value + (b.value - a.value) * ((time - a.time) / span);
				}
			}
			return m_Keys[n - 1].value;
		}
	}
}
