// Stand-in for UnityEngine.LayerMask (layer bit masks and the project's layer names).

namespace UnityEngine {
	public struct LayerMask {
		static readonly string[] _names = new string[32];
		static readonly object _lock = new object();

		static LayerMask() {
			_names[0] = "Default";
			_names[1] = "TransparentFX";
			_names[2] = "Ignore Raycast";
			_names[4] = "Water";
			_names[5] = "UI";
		}

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

		// a name not seen before becomes the next free user layer (8 upwards); the numbers stay for the process
		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (_lock) {
				for (int i = 0; i < 32; i++) {
					if (_names[i] == layerName) return i;
				}
				for (int i = 8; i < 32; i++) {
					if (_names[i] == null) {
						_names[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}

		public static string LayerToName(int layer) {
			if (layer < 0 || layer > 31) return "";
			lock (_lock) {
				return _names[layer] ?? "";
			}
		}

		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string name in layerNames) {
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
