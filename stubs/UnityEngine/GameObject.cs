// Stand-in for UnityEngine.GameObject (components, activation, tags, Find, SendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _constructing;
		internal bool _prefab;
		internal string _tag = "Untagged";
		internal int _layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool constructing)
		{
			_name = name;
			_constructing = constructing;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			Engine._gameObjects.Add(this);
		}

		internal void _setConstructing(bool v)
		{
			_constructing = v;
			foreach (Transform c in _transform._children) c.gameObject._setConstructing(v);
		}

		internal void _activateIfNeeded()
		{
			if (activeInHierarchy) _propagate(true);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return _tag; }
			// Any string is stored as the tag here; Unity rejects a tag that is not defined in the
			// project's tag list.
			set { _tag = value; }
		}

		public int layer
		{
			get { return _layer; }
			// Any int is stored as the layer here; Unity accepts only 0 to 31 and reports an error
			// for other values.
			set { _layer = value; }
		}

		public bool CompareTag(string tag) { return _tag == tag; }

		// ---- activation ----

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; t != null; t = t._parent)
				{
					GameObject g = t._gameObject;
					if (g._destroyed || !g._activeSelf || g._prefab || g._constructing) return false;
				}
				return true;
			}
		}

		// active in its own tree, prefab assets included (component look-ups)
		internal bool _activeTree
		{
			get
			{
				for (Transform t = _transform; t != null; t = t._parent)
				{
					GameObject g = t._gameObject;
					if (g._destroyed || !g._activeSelf) return false;
				}
				return true;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool before = activeInHierarchy;
			_activeSelf = value;
			bool after = activeInHierarchy;
			if (before != after) _propagate(after);
		}

		internal void _propagate(bool nowActive)
		{
			foreach (Component c in _components.ToArray())
			{
				if (c._destroyed || activeInHierarchy != nowActive) continue;
				if (nowActive) Engine._componentActivated(c);
				else Engine._componentDeactivated(c);
			}
			foreach (Transform child in _transform._children.ToArray())
			{
				GameObject cg = child.gameObject;
				if (cg._destroyed || !cg._activeSelf || cg.activeInHierarchy != nowActive) continue;
				cg._propagate(nowActive);
			}
		}

		// ---- components ----

		internal Component _addComponentRaw(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) Serialization.fillDefaults(c, 0);
			c._gameObject = this;
			_components.Add(c);
			if (c is MonoBehaviour) Engine._behaviours.Add((MonoBehaviour)c);
			return c;
		}

		// a Transform of another kind (RectTransform) takes the place of the plain one
		internal Transform _replaceTransform(Type type)
		{
			Transform old = _transform;
			if (old.GetType() == type) return old;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t._gameObject = this;
			t._localPosition = old._localPosition;
			t._localRotation = old._localRotation;
			t._localScale = old._localScale;
			t._parent = old._parent;
			if (t._parent != null) t._parent._children[t._parent._children.IndexOf(old)] = t;
			foreach (Transform c in old._children)
			{
				c._parent = t;
				t._children.Add(c);
			}
			old._children.Clear();
			old._parent = null;
			old._destroyed = true;
			_components[_components.IndexOf(old)] = t;
			_transform = t;
			return t;
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType)) return _replaceTransform(componentType);
			Component c = _addComponentRaw(componentType);
			if (activeInHierarchy) Engine._componentActivated(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (!c._destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in _components)
				if (!c._destroyed && c is T) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in _components)
				if (!c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			var list = new List<Component>();
			foreach (Component c in _components)
				if (!c._destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in _components)
				if (!c._destroyed && c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		internal void _collectInChildren(Type type, bool includeInactive, List<Component> into, bool firstOnly)
		{
			if (!includeInactive && !_activeTree) return;
			foreach (Component c in _components)
			{
				if (!c._destroyed && type.IsInstanceOfType(c))
				{
					into.Add(c);
					if (firstOnly) return;
				}
			}
			foreach (Transform child in _transform._children)
			{
				if (child._destroyed) continue;
				child.gameObject._collectInChildren(type, includeInactive, into, firstOnly);
				if (firstOnly && into.Count > 0) return;
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			_collectInChildren(type, includeInactive, list, true);
			return list.Count > 0 ? list[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<Component>();
			_collectInChildren(typeof(T), includeInactive, list, true);
			return list.Count > 0 ? (T)(object)list[0] : default(T);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			_collectInChildren(type, includeInactive, list, false);
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<Component>();
			_collectInChildren(typeof(T), includeInactive, list, false);
			T[] res = new T[list.Count];
			for (int i = 0; i < res.Length; i++) res[i] = (T)(object)list[i];
			return res;
		}

		public T GetComponentInParent<T>()
		{
			Component c = GetComponentInParent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = _transform; t != null; t = t._parent)
			{
				if (!t.gameObject._activeTree) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		// ---- legacy shortcuts ----

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		// ---- messages ----

		public void SendMessage(string methodName) { Engine._sendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Engine._sendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine._sendMessage(this, methodName, value, true, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { Engine._sendMessage(this, methodName, null, false, options); }

		public void BroadcastMessage(string methodName) { Engine._broadcastMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { Engine._broadcastMessage(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Engine._broadcastMessage(this, methodName, parameter, true, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Engine._broadcastMessage(this, methodName, null, false, options); }

		public void SendMessageUpwards(string methodName) { Engine._sendMessageUpwards(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { Engine._sendMessageUpwards(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Engine._sendMessageUpwards(this, methodName, value, true, options); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Engine._sendMessageUpwards(this, methodName, null, false, options); }

		// ---- find ----

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in Engine._gameObjects.ToArray())
					if (!go._destroyed && go.activeInHierarchy && go._name == name) return go;
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine._gameObjects.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy || go._name != parts[parts.Length - 1]) continue;
				Transform t = go._transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t._parent;
					if (t == null || t.gameObject._name != parts[i]) { ok = false; break; }
				}
				if (ok && fromRoot && t._parent != null) ok = false;
				if (ok) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		/// <summary>
		/// A tag that no object carries, defined or not, gives null in this stub, unlike Unity,
		/// which throws a UnityException for a tag that does not exist.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Engine._gameObjects.ToArray())
				if (!go._destroyed && go.activeInHierarchy && go._tag == tag) return go;
			return null;
		}

		/// <summary>
		/// An undefined tag gives an empty array here rather than the UnityException Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (GameObject go in Engine._gameObjects.ToArray())
				if (!go._destroyed && go.activeInHierarchy && go._tag == tag) list.Add(go);
			return list.ToArray();
		}
	}
}
