// Stand-in for UnityEngine.Transform (hierarchy and local/world position, rotation, scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 _localPosition = Vector3.zero;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();

		internal Transform() { }

		// ---- hierarchy ----

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (Object._isNull(p)) p = null;
			if (p == _parent) return;
			for (Transform t = p; t != null; t = t._parent)
				if (t == (object)this) return;
			GameObject go = _gameObject;
			bool before = go.activeInHierarchy;
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			if (_parent != null) _parent._children.Remove(this);
			_parent = p;
			if (p != null) p._children.Add(this);
			if (worldPositionStays)
			{
				rotation = wr;
				position = wp;
				if (p != null)
				{
					Vector3 ps = p.lossyScale;
					_localScale = new Vector3(_div(ws.x, ps.x), _div(ws.y, ps.y), _div(ws.z, ps.z));
				}
				else _localScale = ws;
			}
			bool after = go.activeInHierarchy;
			if (before != after) go._propagate(after);
		}

		static float _div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null) t = t._parent;
				return t;
			}
		}

		public int childCount { get { return _children.Count; } }

		/// <summary>
		/// An out-of-range index throws the List's ArgumentOutOfRangeException in this stub, unlike
		/// Unity, which throws a UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return _children[index]; }

		public Transform Find(string name)
		{
			if (name == null) return null;
			Transform cur = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in cur._children)
					if (!c._destroyed && c._gameObject._name == part) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}

		public IEnumerator GetEnumerator()
		{
			return _children.ToArray().GetEnumerator();
		}

		public void DetachChildren()
		{
			foreach (Transform c in _children.ToArray()) c.SetParent(null, true);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t._parent)
				if (t == (object)parent) return true;
			return false;
		}

		// ---- local ----

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return _localRotation.eulerAngles; }
			set { _localRotation = Quaternion.Euler(value); }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		// ---- world ----

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			// This stub multiplies scales axis by axis and ignores rotation in the chain, unlike
			// Unity, which derives the scale from the world matrix. The two differ under a rotated
			// parent with non-uniform scale: a child turned 90° inside a parent scaled (2, 1, 1)
			// reports (2, 1, 1) here, while Unity reports about (1, 2, 1).
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return _parent == null ? local : _parent.localToWorldMatrix * local;
			}
		}

		// ---- conversions ----

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
			return _parent == null ? q : _parent.TransformPoint(q);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = _parent == null ? p : _parent.InverseTransformPoint(p);
			Vector3 r = Quaternion.Inverse(_localRotation) * (q - _localPosition);
			return new Vector3(_div(r.x, _localScale.x), _div(r.y, _localScale.y), _div(r.z, _localScale.z));
		}

		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }

		// ---- moves ----

		public void Translate(Vector3 translation)
		{
			position = position + TransformDirection(translation);
		}

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public void Rotate(Vector3 eulerAngles)
		{
			_localRotation = _localRotation * Quaternion.Euler(eulerAngles);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude < 1e-10f) return;
			rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
