// Stand-in for the engine's physics: raycasts against enabled colliders' world bounds, trigger messages each fixed step, rigidbodies that hold what is set and move by their velocity, a straight-line NavMesh. Nothing collides.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2
	}

	public class PhysicMaterial : Object
	{
	}

	public struct RaycastHit
	{
		Vector3 _point;
		Vector3 _normal;
		float _distance;
		internal Collider _collider;

		public Vector3 point { get { return _point; } set { _point = value; } }
		public Vector3 normal { get { return _normal; } set { _normal = value; } }
		public float distance { get { return _distance; } set { _distance = value; } }
		public Collider collider { get { return _collider; } }
		// as in the engine: the hit rigidbody's transform, else the collider's
		public Transform transform
		{
			get
			{
				if (_collider == null) return null;
				Rigidbody rb = _collider.attachedRigidbody;
				return rb != null ? rb.transform : _collider.transform;
			}
		}
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;

		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial material;

		// The rigidbody on this object or the nearest one up the hierarchy.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		internal bool _live
		{
			get { return !_destroyed && enabled && _gameObject != null && _gameObject.activeInHierarchy; }
		}

		internal virtual bool _isSphere { get { return false; } }

		// World sphere (sphere colliders only).
		internal virtual void _sphere(out Vector3 centre, out float radius)
		{
			centre = transform.position;
			radius = 0f;
		}

		// Local box (centre, size) that stands for the shape; the world bounds are its transformed corners.
		internal virtual void _localBox(out Vector3 centre, out Vector3 size)
		{
			centre = Vector3.zero;
			size = Vector3.one;
		}

		internal void _worldBox(out Vector3 min, out Vector3 max)
		{
			if (_isSphere)
			{
				Vector3 c;
				float r;
				_sphere(out c, out r);
				min = c - new Vector3(r, r, r);
				max = c + new Vector3(r, r, r);
				return;
			}
			Vector3 lc, ls;
			_localBox(out lc, out ls);
			Vector3 h = ls * 0.5f;
			Transform t = transform;
			min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(lc.x + ((i & 1) == 0 ? -h.x : h.x), lc.y + ((i & 2) == 0 ? -h.y : h.y), lc.z + ((i & 4) == 0 ? -h.z : h.z));
				Vector3 w = t.TransformPoint(corner);
				min = Vector3.Min(min, w);
				max = Vector3.Max(max, w);
			}
		}

		// Hit distance along a normalized ray; a ray starting inside the shape does not hit it.
		internal bool _raycast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 o = ray.origin, d = ray.direction;
			if (_isSphere)
			{
				Vector3 c;
				float r;
				_sphere(out c, out r);
				Vector3 oc = o - c;
				float cc = Vector3.Dot(oc, oc) - r * r;
				if (cc <= 0f) return false;
				float b = Vector3.Dot(oc, d);
				float disc = b * b - cc;
				if (b > 0f || disc < 0f) return false;
				float t = -b - (float)Math.Sqrt(disc);
				if (t < 0f || t > maxDistance) return false;
				distance = t;
				normal = (o + d * t - c).normalized;
				return true;
			}
			Vector3 min, max;
			// Boxes and capsules are tested against the axis-aligned bounds of their transformed
			// box, so a rotated box or a capsule's rounded ends can be hit where Unity, which
			// tests the exact shape, would miss.
			_worldBox(out min, out max);
			if (o.x > min.x && o.x < max.x && o.y > min.y && o.y < max.y && o.z > min.z && o.z < max.z) return false;
			float tmin = 0f, tmax = maxDistance;
			int axis = -1;
			float sign = 0f;
			for (int a = 0; a < 3; a++)
			{
				float oa = o[a], da = d[a], lo = min[a], hi = max[a];
				if (Math.Abs(da) < 1e-12f)
				{
					if (oa < lo || oa > hi) return false;
					continue;
				}
				float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
				float s = -1f;
				if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = a; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			distance = tmin;
			Vector3 n = Vector3.zero;
			if (axis >= 0) n[axis] = sign;
			normal = n;
			return true;
		}

		internal bool _hit(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float dist;
			Vector3 n;
			if (!_raycast(ray, distance, out dist, out n)) return false;
			hitInfo._collider = this;
			hitInfo.distance = dist;
			hitInfo.point = ray.origin + ray.direction * dist;
			hitInfo.normal = n;
			return true;
		}

		internal bool _overlaps(Collider other)
		{
			if (_isSphere && other._isSphere)
			{
				Vector3 c1, c2;
				float r1, r2;
				_sphere(out c1, out r1);
				other._sphere(out c2, out r2);
				return (c1 - c2).sqrMagnitude < (r1 + r2) * (r1 + r2);
			}
			if (_isSphere || other._isSphere)
			{
				Collider s = _isSphere ? this : other, b = _isSphere ? other : this;
				Vector3 c, min, max;
				float r;
				s._sphere(out c, out r);
				b._worldBox(out min, out max);
				Vector3 p = Vector3.Max(min, Vector3.Min(max, c));
				return (p - c).sqrMagnitude < r * r;
			}
			Vector3 amin, amax, bmin, bmax;
			_worldBox(out amin, out amax);
			other._worldBox(out bmin, out bmax);
			return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override void _localBox(out Vector3 c, out Vector3 s)
		{
			c = center;
			s = size;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool _isSphere { get { return true; } }

		internal override void _sphere(out Vector3 c, out float r)
		{
			Transform t = transform;
			c = t.TransformPoint(center);
			Vector3 s = t.lossyScale;
			r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override void _localBox(out Vector3 c, out Vector3 s)
		{
			c = center;
			float d = radius * 2f;
			float len = Math.Max(height, d);
			s = new Vector3(direction == 0 ? len : d, direction == 1 ? len : d, direction == 2 ? len : d);
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyConstraints constraints;
		public Vector3 centerOfMass;
		public RigidbodyInterpolation interpolation;
		public CollisionDetectionMode collisionDetectionMode;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 position)
		{
			// MovePosition and MoveRotation set the transform at once here, while Unity applies
			// them during the next physics update.
			transform.position = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			// The velocity changes at the moment of the call here, whereas Unity gathers forces
			// and changes the velocity only in the next physics step, so reading velocity right
			// after AddForce gives a different value than in Unity.
			if (isKinematic) return;
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: velocity += force / m * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / m; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}

		// No rotation is simulated, so the force acts on the velocity only.
		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
		}

		// One fixed step: linear drag, frozen axes, then the move by the velocity.
		internal void _step(float dt)
		{
			// useGravity has no effect here, because no gravity is ever added, whereas Unity
			// accelerates a non-kinematic body with useGravity set by Physics.gravity each step;
			// angularVelocity, angularDrag and the rotation constraints are not applied either, so
			// the body never turns by itself.
			if (isKinematic) return;
			if (drag > 0f) velocity *= Mathf.Clamp01(1f - drag * dt);
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
			if (velocity.sqrMagnitude > 0f) transform.position = transform.position + velocity * dt;
		}
	}

	/// <summary>
	/// Joints here only hold their settings and nothing ties connectedBody to this body, while in
	/// Unity a joint constrains the motion of the two bodies.
	/// </summary>
	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor;
		public Vector3 axis = Vector3.right;
	}

	public struct SoftJointLimit
	{
		public float limit;
		public float spring;
		public float damper;
		public float bounciness;
	}

	public class CharacterJoint : Joint
	{
		public Vector3 swingAxis = Vector3.up;
		public SoftJointLimit lowTwistLimit;
		public SoftJointLimit highTwistLimit;
		public SoftJointLimit swing1Limit;
		public SoftJointLimit swing2Limit;
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		// ---- queries ----

		static List<Collider> _liveColliders()
		{
			var res = new List<Collider>();
			foreach (Object o in Engine._findObjects(typeof(Collider), true))
			{
				Collider c = (Collider)o;
				if (c._live) res.Add(c);
			}
			return res;
		}

		static List<RaycastHit> _cast(Ray ray, float maxDistance, int layerMask, bool all)
		{
			var hits = new List<RaycastHit>();
			if (ray.direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
			foreach (Collider c in _liveColliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (!c._hit(ray, out h, maxDistance)) continue;
				if (!all && hits.Count > 0)
				{
					if (h.distance < hits[0].distance) hits[0] = h;
					continue;
				}
				hits.Add(h);
			}
			if (all) hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			List<RaycastHit> hits = _cast(ray, distance, layerMask, false);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			return RaycastAll(ray, distance, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			return _cast(ray, distance, layerMask, true).ToArray();
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance)
		{
			return RaycastAll(new Ray(origin, direction), distance, DefaultRaycastLayers);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			return RaycastAll(new Ray(origin, direction), distance, layerMask);
		}

		// ---- fixed step: rigidbodies move, then trigger messages ----

		struct Pair : IEquatable<Pair>
		{
			public Collider a, b;

			public Pair(Collider x, Collider y)
			{
				if (x.GetInstanceID() < y.GetInstanceID()) { a = x; b = y; }
				else { a = y; b = x; }
			}

			public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode() { return a.GetInstanceID() * 397 ^ b.GetInstanceID(); }
		}

		// pairs meeting at the last step, in the order they met
		static List<Pair> _touching = new List<Pair>();
		static HashSet<Pair> _ignored = new HashSet<Pair>();

		// Held; an ignored pair also gets no trigger messages.
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null) return;
			Pair p = new Pair(collider1, collider2);
			if (ignore) _ignored.Add(p);
			else _ignored.Remove(p);
		}

		static void _fixedStep()
		{
			float dt = Time.fixedDeltaTime;
			foreach (Object o in Engine._findObjects(typeof(Rigidbody), true))
				((Rigidbody)o)._step(dt);
			_triggers();
		}

		static void _triggers()
		{
			List<Collider> live = _liveColliders();
			var index = new Dictionary<Collider, int>(ReferenceEqualityComparer.Instance);
			var bodies = new Rigidbody[live.Count];
			var triggers = new List<Collider>();
			for (int i = 0; i < live.Count; i++)
			{
				index[live[i]] = i;
				bodies[i] = live[i].attachedRigidbody;
				if (live[i].isTrigger) triggers.Add(live[i]);
			}
			// as in the engine: a pair needs a rigidbody on one side, and colliders of one rigidbody never meet
			var now = new List<Pair>();
			var nowSet = new HashSet<Pair>();
			for (int i = 0; i < live.Count; i++)
			{
				if (bodies[i] == null) continue;
				Collider a = live[i];
				List<Collider> others = a.isTrigger ? live : triggers;
				foreach (Collider b in others)
				{
					int j = index[b];
					if (j == i) continue;
					Rigidbody rb = bodies[j];
					if (rb != null && j < i) continue;
					if (rb != null && ReferenceEquals(rb, bodies[i])) continue;
					if (!a._overlaps(b)) continue;
					Pair p = new Pair(a, b);
					if (_ignored.Contains(p)) continue;
					if (nowSet.Add(p)) now.Add(p);
				}
			}
			var before = new HashSet<Pair>(_touching);
			var exits = new List<Pair>();
			// as in the engine: a collider destroyed or switched off inside a trigger sends no exit
			foreach (Pair p in _touching)
				if (!nowSet.Contains(p) && index.ContainsKey(p.a) && index.ContainsKey(p.b)) exits.Add(p);
			_touching = now;
			foreach (Pair p in now)
			{
				string msg = before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
				_send(p.a, msg, p.b);
				_send(p.b, msg, p.a);
			}
			foreach (Pair p in exits)
			{
				_send(p.a, "OnTriggerExit", p.b);
				_send(p.b, "OnTriggerExit", p.a);
			}
		}

		// To the collider's own object, and to its rigidbody's object when that is a parent.
		static void _send(Collider to, string msg, Collider other)
		{
			GameObject go = to._gameObject;
			if (go == null || go._destroyed) return;
			go.SendMessage(msg, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = to.attachedRigidbody;
			if (rb != null && !rb._destroyed && rb.gameObject != go)
				rb.gameObject.SendMessage(msg, other, SendMessageOptions.DontRequireReceiver);
		}

		static void _reset()
		{
			_touching = new List<Pair>();
			_ignored = new HashSet<Pair>();
		}

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void _init()
		{
			Engine.FixedStep += _fixedStep;
			Engine.ResetHooks += _reset;
		}
	}

	// ---- NavMesh: the whole world is walkable, paths are straight lines ----

	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public struct NavMeshHit
	{
		public Vector3 position;
		public Vector3 normal;
		public float distance;
		public bool hit;
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] _corners = new Vector3[0];
		internal NavMeshPathStatus _status = NavMeshPathStatus.PathInvalid;

		public Vector3[] corners { get { return (Vector3[])_corners.Clone(); } }
		public NavMeshPathStatus status { get { return _status; } }
	}

	public static class NavMesh
	{
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask)
		{
			// This always succeeds at the source point, ignoring maxDistance and allowedMask and
			// leaving distance at 0; Unity returns false when no NavMesh lies within maxDistance.
			hit = new NavMeshHit();
			hit.position = sourcePosition;
			hit.normal = Vector3.up;
			hit.hit = true;
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			// Every path here is complete and straight, with no check of passableMask; Unity
			// follows the baked mesh and can report a partial or invalid path.
			path._corners = new Vector3[] { sourcePosition, targetPosition };
			path._status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}
}
