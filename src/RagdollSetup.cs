/*
 * Turns an animated character into a ragdoll. It copies the rigidbodies, colliders and
 * CharacterJoints of RagdollTemplate.instance onto the bones with the same names, lazily, on the
 * first enable or disable. enableRagdoll removes the Animator, enables the colliders, frees the
 * bodies a frame later and pushes the Head and SpineHigh. Stiffness then rises by about 1 per
 * second as drag. Once it passes 5, the colliders are turned off, the bodies are frozen and the
 * component disables itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RagdollSetup : MonoBehaviour {

	public bool initialized = false;
	public bool ragdollActive = false;

	/// <summary>
	/// Stiffness is used directly as drag, and half of it as angular drag. For example, 2.5 s after
	/// activation drag is 2.5 and angular drag is 1.25; after 5 s everything freezes.
	/// </summary>
	public float stiffness = 0.0f;

	public List<Rigidbody> myRigidbodies = new List<Rigidbody>();
	public List<Collider> myColliders = new List<Collider>();

	void _init() {
		initialized = true;

		var templateTr = RagdollTemplate.instance.transform;
		var rigidbodies = templateTr.GetComponentsInChildren<Rigidbody>();

		foreach(Rigidbody rb in rigidbodies) {
			// Rigidbodies are copied before joints, because each joint's connectedBody is looked
			// up as the rigidbody on the bone with the same name.
			var tr = _findRecursive(transform, rb.name);
			_cloneRigidbody(rb, tr);
		}

		var joints = templateTr.GetComponentsInChildren<CharacterJoint>();

		foreach(CharacterJoint joint in joints) {
			var tr = _findRecursive(transform, joint.name);

			_cloneCapsule(joint.GetComponent<CapsuleCollider>(), tr);
			_cloneBoxCollider(joint.GetComponent<BoxCollider>(), tr);
			_cloneCharJoint(joint, tr);

			// Each bone takes the template bone's layer, so the ragdoll collides on the same
			// layers.
			tr.gameObject.layer = joint.gameObject.layer;
		}

	}

	void FixedUpdate() {
		if(!ragdollActive) return;
		stiffness += 1.0f * Time.deltaTime;
	}

	void Update() {
		if(!ragdollActive) return;
		foreach(var rb in myRigidbodies) {
			rb.drag = stiffness;
			rb.angularDrag = stiffness*0.5f;
		}

		if(stiffness > 5.0f) {
			foreach(var coll in myColliders) {
				coll.enabled = false;
			}
			foreach(var rb in myRigidbodies) {
				rb.isKinematic = true;
			}
			enabled = false;
		}
	}
	void _cloneCharJoint(CharacterJoint orig, Transform bone) {
		var joint = bone.gameObject.AddComponent<CharacterJoint>();
		joint.connectedBody = _findRecursive(transform, orig.connectedBody.name).rigidbody;
		joint.anchor = orig.anchor;
		joint.axis = orig.axis;
		joint.swingAxis = orig.swingAxis;
		joint.lowTwistLimit = orig.lowTwistLimit;
		joint.highTwistLimit = orig.highTwistLimit;
		joint.swing1Limit = orig.swing1Limit;
		joint.swing2Limit = orig.swing2Limit;
	}

	void _cloneRigidbody(Rigidbody orig, Transform bone) {
		var rb = bone.gameObject.AddComponent<Rigidbody>();
		rb.mass = orig.mass;
		rb.drag = orig.drag;
		rb.angularDrag = orig.angularDrag;
		rb.useGravity = orig.useGravity;
		rb.isKinematic = orig.isKinematic;
		rb.interpolation = orig.interpolation;
		rb.collisionDetectionMode = orig.collisionDetectionMode;
		rb.constraints = orig.constraints;
		// Settings are copied, then overridden to kinematic with drag 100, so the bones stay inert
		// until the ragdoll is enabled.
		rb.isKinematic = true;
		rb.drag = 100.0f;
		rb.angularDrag = 100.0f;
		myRigidbodies.Add(rb);
	}

	void _cloneBoxCollider(BoxCollider orig, Transform bone) {

		if(orig == null) return;

		var coll = bone.gameObject.AddComponent<BoxCollider>();
		coll.material = orig.material;
		coll.center = orig.center;
		coll.size = orig.size;
		// Copied colliders start disabled and are switched on only in _enableRagdoll.
		coll.enabled = false;

		myColliders.Add(coll);
	}

	void _cloneCapsule(CapsuleCollider orig, Transform bone) {

		if(orig == null) return;

		var coll = bone.gameObject.AddComponent<CapsuleCollider>();
		coll.material = orig.material;
		coll.center = orig.center;
		coll.radius = orig.radius;
		coll.height = orig.height;
		coll.direction = orig.direction;
		coll.enabled = false;

		myColliders.Add(coll);
	}

	Transform _findRecursive(Transform root, string transformName) {
		if(root.name == transformName) return root;
		// The search does not descend below any transform that has a Renderer.
		if(root.GetComponent<Renderer>() != null) return null; // atm just test for head
		foreach(Transform tr in root) {
			var result = _findRecursive(tr, transformName);
			if(result != null) return result;
		}
		return null;
	}

	public void disableRagdoll() {
		// Does nothing unless the ragdoll is active. It freezes all bodies and turns off all
		// colliders.
		if(!ragdollActive) return;
		if(!initialized) _init();
		ragdollActive = false;
		foreach(var rb in myRigidbodies) {
			rb.isKinematic = true;
		}
		foreach(var coll in myColliders) {
			coll.enabled = false;
		}
	}

	public void enableRagdoll(Vector3 shotDir) {
		StartCoroutine( _enableRagdoll(shotDir) );
	}

	IEnumerator _enableRagdoll(Vector3 shotDir) {
		if(!initialized) _init();
		// The first yield delays removing the Animator by a frame. The second enables the
		// colliders a frame before the bodies become dynamic.
		yield return null;
		Destroy(GetComponent<Animator>());
		stiffness = 0.0f;
		ragdollActive = true;
		enabled = true;

		foreach(var coll in myColliders) {
			coll.enabled = true;
		}

		yield return null;
		foreach(var rb in myRigidbodies) {
			rb.isKinematic = false;
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
			rb.drag = 0.0f;
			rb.angularDrag = 0.0f;
			// The head is pushed along the shot with an upward bias of 0.7 times 22000. SpineHigh
			// is pushed against the shot, at a point 1 unit below it.
			if(rb.name == "Head") rb.AddForce( (shotDir + new Vector3(0,0.7f,0)) * 22000.0f );
			if(rb.name == "SpineHigh") rb.AddForceAtPosition(shotDir*-5000.0f, rb.position + new Vector3(0,-1,0));
		}

	}
}
