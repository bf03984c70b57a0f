// Stand-in for the engine's player loop (frame order, lifecycle messages, destruction, level loads); the host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static event Action FrameStart;
		internal static event Action FixedStep;
		internal static event Action BeforeGUI;
		internal static event Action AfterGUI;
		internal static event Action FrameEnd;
		internal static event Action ResetHooks;

		internal class PendingInvoke
		{
			public MonoBehaviour target;
			public string method;
			public double due;
			public float rate;
		}

		struct PendingDestroy
		{
			public Object obj;
			public double due;
		}

		internal static readonly List<GameObject> _gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();
		static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
		static readonly HashSet<Object> _beingDestroyed = new HashSet<Object>();
		// the thread the host runs the world on
		internal static System.Threading.Thread _mainThread = System.Threading.Thread.CurrentThread;

		// ---- host entry ----

		public static void RunFrame()
		{
			_mainThread = System.Threading.Thread.CurrentThread;
			Time._advance();
			_hook(FrameStart);

			_runStarts();
			Time._inFixed = true;
			// FixedUpdate runs exactly once each frame here; Unity runs it zero or more times a
			// frame, once for each fixed timestep that the elapsed time covers.
			_each("FixedUpdate");
			_hook(FixedStep);
			Coroutines._run(1);
			Time._inFixed = false;

			_runStarts();
			_each("Update");
			_runInvokes();
			Coroutines._run(0);
			_each("LateUpdate");

			_hook(BeforeGUI);
			// OnGUI is called once a frame here; Unity calls it several times a frame, once for
			// each GUI event such as layout and repaint.
			_each("OnGUI");
			_hook(AfterGUI);

			Coroutines._run(2);
			_runDestroys();
			Application._processLevelLoad();
			_hook(FrameEnd);
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		// host: a GameObject that stands for a prefab asset: it and everything put under it stay asleep
		// (no Awake, no messages, not found by Find*) and Instantiate makes live copies of it
		public static GameObject NewPrefab(string name)
		{
			GameObject go = new GameObject(name);
			go._prefab = true;
			return go;
		}

		public static void Reset()
		{
			_mainThread = System.Threading.Thread.CurrentThread;
			foreach (GameObject go in _gameObjects.ToArray())
				if (!go._destroyed && go._transform._parent == null) _destroyNow(go);
			foreach (GameObject go in _gameObjects.ToArray()) go._destroyed = true;
			foreach (MonoBehaviour mb in _behaviours) mb._destroyed = true;
			_gameObjects.Clear();
			_behaviours.Clear();
			_invokes.Clear();
			_destroys.Clear();
			_beingDestroyed.Clear();
			Coroutines._clear();
			Time._reset();
			PlayerPrefs._reset();
			Resources._reset();
			AssetBundle._reset();
			Application._reset();
			Debug._reset();
			Object._resetIds();
			_hook(ResetHooks);
		}

		static void _hook(Action a)
		{
			if (a == null) return;
			foreach (Action d in a.GetInvocationList())
			{
				try { d(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		// ---- message methods (found by reflection, private included, cached per type) ----

		static readonly Dictionary<(Type, string), MethodInfo[]> _methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] _candidates(Type type, string name)
		{
			MethodInfo[] res;
			var key = (type, name);
			if (_methodCache.TryGetValue(key, out res)) return res;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					if (m.GetParameters().Length > 1) continue;
					bool overridden = false;
					foreach (MethodInfo o in list)
						if (o.GetBaseDefinition() == m.GetBaseDefinition() && m.IsVirtual) { overridden = true; break; }
					if (!overridden) list.Add(m);
				}
			}
			res = list.ToArray();
			_methodCache[key] = res;
			return res;
		}

		// argc 0: no parameter; 1: one parameter that takes arg (or none); -1: either, no argument given.
		internal static MethodInfo _findMethod(Type type, string name, int argc, object arg)
		{
			MethodInfo[] cands = _candidates(type, name);
			if (argc == 1)
			{
				foreach (MethodInfo m in cands)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length != 1) continue;
					Type pt = ps[0].ParameterType;
					if (arg == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(arg)) return m;
				}
			}
			foreach (MethodInfo m in cands)
				if (m.GetParameters().Length == 0) return m;
			if (argc == -1)
				foreach (MethodInfo m in cands)
					if (m.GetParameters().Length == 1) return m;
			return null;
		}

		internal static void _call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			if (m.GetParameters().Length == 0) args = null;
			else if (args == null) args = new object[] { null };
			object r;
			try
			{
				r = m.Invoke(mb, args);
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException ?? ex, mb);
				return;
			}
			catch (ArgumentException ex)
			{
				Debug.LogError("Failed to call function " + m.Name + " of class " + mb.GetType().Name + ": " + ex.Message);
				return;
			}
			IEnumerator e = r as IEnumerator;
			if (e != null && !mb._destroyed && mb._gameObject.activeInHierarchy) Coroutines._start(mb, e, m.Name);
		}

		// Calls the named message on one script if it has it (0 or 1 argument); true when found.
		internal static bool _message(MonoBehaviour mb, string name, object arg, bool hasArg)
		{
			MethodInfo m = _findMethod(mb.GetType(), name, hasArg ? 1 : -1, arg);
			if (m == null) return false;
			_call(mb, m, hasArg ? new object[] { arg } : null);
			return true;
		}

		// Calls the named method with any arguments on one script (RPCs, OnSerializeNetworkView); true when found.
		internal static bool _callWithArgs(MonoBehaviour mb, string name, object[] args)
		{
			Type type = mb.GetType();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length != args.Length) continue;
					bool ok = true;
					for (int i = 0; i < ps.Length && ok; i++)
						ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
					if (!ok) continue;
					_call(mb, m, args);
					return true;
				}
			}
			return false;
		}

		static void _each(string message)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if (mb._destroyed || !mb._started || !mb._onEnableCalled || !mb._enabled) continue;
				MethodInfo m = _findMethod(mb.GetType(), message, 0, null);
				if (m != null) _call(mb, m, null);
			}
		}

		static void _runStarts()
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if (mb._destroyed || mb._started || !mb._onEnableCalled || !mb._enabled) continue;
				mb._started = true;
				MethodInfo m = _findMethod(mb.GetType(), "Start", 0, null);
				if (m != null) _call(mb, m, null);
			}
		}

		static void _runInvokes()
		{
			foreach (PendingInvoke inv in _invokes.ToArray())
			{
				if (!_invokes.Contains(inv)) continue;
				MonoBehaviour mb = inv.target;
				if (mb._destroyed) { _invokes.Remove(inv); continue; }
				if (Time._time + 1e-6 < inv.due || !mb._gameObject.activeInHierarchy) continue;
				if (inv.rate > 0f) inv.due += inv.rate;
				else _invokes.Remove(inv);
				MethodInfo m = _findMethod(mb.GetType(), inv.method, 0, null);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called.");
					continue;
				}
				_call(mb, m, null);
			}
		}

		// ---- lifecycle ----

		internal static void _componentActivated(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			if (!mb._awoken)
			{
				mb._awoken = true;
				MethodInfo m = _findMethod(mb.GetType(), "Awake", 0, null);
				if (m != null) _call(mb, m, null);
				if (mb._destroyed || !mb._gameObject.activeInHierarchy) return;
			}
			if (mb._enabled && !mb._onEnableCalled)
			{
				mb._onEnableCalled = true;
				MethodInfo m = _findMethod(mb.GetType(), "OnEnable", 0, null);
				if (m != null) _call(mb, m, null);
			}
		}

		internal static void _componentDeactivated(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			if (mb._onEnableCalled)
			{
				mb._onEnableCalled = false;
				MethodInfo m = _findMethod(mb.GetType(), "OnDisable", 0, null);
				if (m != null) _call(mb, m, null);
			}
			Coroutines._stopAll(mb);
		}

		internal static void _enabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb._destroyed || !mb._awoken || mb._gameObject == null || !mb._gameObject.activeInHierarchy) return;
			if (mb._enabled && !mb._onEnableCalled)
			{
				mb._onEnableCalled = true;
				MethodInfo m = _findMethod(mb.GetType(), "OnEnable", 0, null);
				if (m != null) _call(mb, m, null);
			}
			else if (!mb._enabled && mb._onEnableCalled)
			{
				mb._onEnableCalled = false;
				MethodInfo m = _findMethod(mb.GetType(), "OnDisable", 0, null);
				if (m != null) _call(mb, m, null);
			}
		}

		// ---- SendMessage ----

		static bool _sendTo(GameObject go, string name, object arg, bool hasArg)
		{
			bool found = false;
			foreach (Component c in go._components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb._destroyed) continue;
				if (_message(mb, name, arg, hasArg)) found = true;
			}
			return found;
		}

		static void _noReceiver(GameObject go, string name, SendMessageOptions options)
		{
			if (options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!", go);
		}

		internal static void _sendMessage(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			if (go._destroyed) return;
			bool found = go.activeInHierarchy && _sendTo(go, name, arg, hasArg);
			if (!found) _noReceiver(go, name, options);
		}

		internal static void _broadcastMessage(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			if (go._destroyed) return;
			bool found = _broadcast(go, name, arg, hasArg);
			if (!found) _noReceiver(go, name, options);
		}

		static bool _broadcast(GameObject go, string name, object arg, bool hasArg)
		{
			if (go._destroyed || !go.activeInHierarchy) return false;
			bool found = _sendTo(go, name, arg, hasArg);
			foreach (Transform child in go._transform._children.ToArray())
				if (_broadcast(child.gameObject, name, arg, hasArg)) found = true;
			return found;
		}

		internal static void _sendMessageUpwards(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
		{
			if (go._destroyed) return;
			bool found = false;
			for (Transform t = go._transform; t != null; t = t._parent)
				if (t.gameObject.activeInHierarchy && _sendTo(t.gameObject, name, arg, hasArg)) found = true;
			if (!found) _noReceiver(go, name, options);
		}

		// Sends a message to every script on active objects (OnLevelWasLoaded, OnApplicationQuit, network callbacks).
		internal static void _sendToAll(string name, object arg, bool hasArg)
		{
			foreach (MonoBehaviour mb in _behaviours.ToArray())
			{
				if (mb._destroyed || mb._gameObject == null || !mb._gameObject.activeInHierarchy) continue;
				_message(mb, name, arg, hasArg);
			}
		}

		// ---- destruction ----

		internal static void _scheduleDestroy(Object obj, float t)
		{
			_destroys.Add(new PendingDestroy { obj = obj, due = Time._time + t });
		}

		static void _runDestroys()
		{
			for (int pass = 0; pass < 10 && _destroys.Count > 0; pass++)
			{
				var due = new List<Object>();
				for (int i = 0; i < _destroys.Count; i++)
				{
					if (_destroys[i].due <= Time._time + 1e-6)
					{
						due.Add(_destroys[i].obj);
						_destroys.RemoveAt(i);
						i--;
					}
				}
				if (due.Count == 0) break;
				foreach (Object o in due) _destroyNow(o);
			}
		}

		internal static void _destroyNow(Object obj)
		{
			if (Object._isNull(obj) || _beingDestroyed.Contains(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				var gos = new List<GameObject>();
				_collectTree(go, gos);
				foreach (GameObject g in gos) _beingDestroyed.Add(g);
				foreach (GameObject g in gos)
					foreach (Component c in g._components.ToArray())
						_disableForDestroy(c);
				foreach (GameObject g in gos)
					foreach (Component c in g._components.ToArray())
						_onDestroy(c);
				Transform p = go._transform._parent;
				if (p != null) p._children.Remove(go._transform);
				foreach (GameObject g in gos)
				{
					foreach (Component c in g._components) _markDestroyed(c);
					g._destroyed = true;
					_gameObjects.Remove(g);
					_beingDestroyed.Remove(g);
				}
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				_beingDestroyed.Add(comp);
				_disableForDestroy(comp);
				_onDestroy(comp);
				if (comp._gameObject != null) comp._gameObject._components.Remove(comp);
				_markDestroyed(comp);
				_beingDestroyed.Remove(comp);
				return;
			}
			obj._destroyed = true;
		}

		static void _collectTree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go._transform._children.ToArray())
				if (!child._destroyed) _collectTree(child.gameObject, into);
		}

		static void _disableForDestroy(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb._destroyed) return;
			if (mb._onEnableCalled)
			{
				mb._onEnableCalled = false;
				MethodInfo m = _findMethod(mb.GetType(), "OnDisable", 0, null);
				if (m != null) _call(mb, m, null);
			}
		}

		static void _onDestroy(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb._destroyed || !mb._awoken) return;
			MethodInfo m = _findMethod(mb.GetType(), "OnDestroy", 0, null);
			if (m != null) _call(mb, m, null);
		}

		static void _markDestroyed(Component c)
		{
			c._destroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			Coroutines._stopAll(mb);
			_invokes.RemoveAll(i => i.target == (object)mb);
			_behaviours.Remove(mb);
		}

		// Objects of a type among the live GameObjects and their components (scene order).
		internal static List<Object> _findObjects(Type type, bool onlyActive)
		{
			var res = new List<Object>();
			foreach (GameObject go in _gameObjects.ToArray())
			{
				if (go._destroyed || (onlyActive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) res.Add(go);
				foreach (Component c in go._components)
					if (!c._destroyed && type.IsInstanceOfType(c)) res.Add(c);
			}
			return res;
		}

		// Destroys every root object not marked DontDestroyOnLoad (a level load).
		internal static void _destroySceneObjects()
		{
			foreach (GameObject go in _gameObjects.ToArray())
				if (!go._destroyed && go._transform._parent == null && !go._dontDestroyOnLoad && !go._prefab) _destroyNow(go);
		}
	}
}
