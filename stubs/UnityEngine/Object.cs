// Stand-in for UnityEngine.Object (the engine's base object: null rules, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId;

		internal int _instanceId;
		internal string _name = "";
		internal bool _destroyed;
		internal bool _dontDestroyOnLoad;
		internal HideFlags _hideFlags;

		public Object()
		{
			_instanceId = ++_nextId;
		}

		internal static void _resetIds() { _nextId = 0; }

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public HideFlags hideFlags
		{
			get { return _hideFlags; }
			set { _hideFlags = value; }
		}

		public int GetInstanceID() { return _instanceId; }

		public override string ToString()
		{
			if (_destroyed) return "null";
			return name + " (" + GetType().FullName + ")";
		}

		internal static bool _isNull(Object o)
		{
			return (object)o == null || o._destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = _isNull(a), bn = _isNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !_isNull(o);
		}

		public override bool Equals(object other)
		{
			if (other == null) return _destroyed;
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() { return _instanceId; }

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return _instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return _instantiate(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)_instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)_instantiate(original, true, position, rotation);
		}

		static Object _instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (_isNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcGo == null && srcComp != null) srcGo = srcComp.gameObject;
			if (srcGo == null)
			{
				// a plain asset: shallow copy of its fields
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var map0 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				map0[original] = copy;
				Cloner.CopyFields(original, copy, map0);
				copy._name = original._name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = Cloner.CloneTree(srcGo, map);
			root._name = srcGo._name + "(Clone)";
			Transform rt = root.transform;
			Transform st = srcGo.transform;
			rt._localScale = st._localScale;
			if (place)
			{
				rt._localPosition = position;
				rt._localRotation = rotation;
			}
			else
			{
				rt._localPosition = st.position;
				rt._localRotation = st.rotation;
			}
			root._setConstructing(false);
			root._activateIfNeeded();
			if (srcComp != null) return (Object)map[srcComp];
			return root;
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (_isNull(obj)) return;
			Engine._scheduleDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (_isNull(obj)) return;
			Engine._destroyNow(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it
			// is true.
			DestroyImmediate(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (_isNull(target)) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
			else target._dontDestroyOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine._findObjects(type, true)) return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> list = Engine._findObjects(type, true);
			Array arr = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
			return (Object[])arr;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}

	// Copies GameObject trees and field values for Instantiate.
	internal static class Cloner
	{
		static readonly HashSet<Type> _coreTypes = new HashSet<Type> {
			typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform)
		};

		static readonly Dictionary<Type, FieldInfo[]> _fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = _cloneGo(src, null, map, pairs);
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			return root;
		}

		static GameObject _cloneGo(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src._name, true);
			map[src] = go;
			go._activeSelf = src._activeSelf;
			go._tag = src._tag;
			go._layer = src._layer;
			go._hideFlags = src._hideFlags;
			Transform st = src.transform, t = go.transform;
			if (st.GetType() != typeof(Transform))
			{
				t = go._replaceTransform(st.GetType());
				pairs.Add(new KeyValuePair<Component, Component>(st, t));
			}
			map[st] = t;
			t._localPosition = st._localPosition;
			t._localRotation = st._localRotation;
			t._localScale = st._localScale;
			if (parent != null)
			{
				t._parent = parent;
				parent._children.Add(t);
			}
			foreach (Component c in src._components.ToArray())
			{
				if (c is Transform || c._destroyed) continue;
				Component nc = go._addComponentRaw(c.GetType());
				nc._name = c._name;
				if (c is Behaviour) ((Behaviour)nc)._enabled = ((Behaviour)c)._enabled;
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in st._children.ToArray())
			{
				if (child._destroyed) continue;
				_cloneGo(child.gameObject, t, map, pairs);
			}
			return go;
		}

		static FieldInfo[] _fields(Type type)
		{
			FieldInfo[] res;
			if (_fieldCache.TryGetValue(type, out res)) return res;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (_coreTypes.Contains(t)) continue;
				// Every instance field is gathered, including private, readonly and NonSerialized
				// ones, so all of them are copied; Unity's Instantiate copies only serialized
				// fields and leaves the others with their initial values.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					list.Add(f);
			}
			res = list.ToArray();
			_fieldCache[type] = res;
			return res;
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in _fields(src.GetType()))
			{
				object v = f.GetValue(src);
				f.SetValue(dst, _copyValue(v, map));
			}
		}

		static bool _isPlainSerializable(Type t)
		{
			if (t.IsValueType || t.IsArray || t == typeof(string)) return false;
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (!t.IsDefined(typeof(SerializableAttribute), false)) return false;
			string ns = t.Namespace ?? "";
			return !(ns == "System" || ns.StartsWith("System.") || ns == "UnityEngine");
		}

		static object _copyValue(object v, Dictionary<object, object> map)
		{
			// A null field of a serializable class stays null in the clone here, while Unity's
			// serializer gives the clone a new, empty instance of that class.
			if (v == null) return null;
			object mapped;
			if (v is Object)
			{
				if (map.TryGetValue(v, out mapped)) return mapped;
				return v;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (map.TryGetValue(v, out mapped)) return mapped;
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return v;
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(_copyValue(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (object e in l) nl.Add(_copyValue(e, map));
				return nl;
			}
			if (_isPlainSerializable(t))
			{
				// the engine copies a serializable class by value, whatever constructors it has
				object nv = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				map[v] = nv;
				CopyFields(v, nv, map);
				return nv;
			}
			// Other reference values, such as dictionaries, are shared with the original here, as
			// are multi-dimensional arrays above; Unity does not serialize these, so its clone
			// keeps what its constructor and field initializers set.
			return v;
		}
	}
}
