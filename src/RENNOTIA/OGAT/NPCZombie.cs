/*
 * Drives a networked NPC that wanders randomly until a player enters its trigger, then chases the
 * closest player it can see. On enable, every peer registers with NPCSync, but only the server
 * keeps the returned value and broadcasts it, so all peers share one myID. FixedUpdate advances a
 * shared timer and dispatches to the wander or attack handler by state. Trigger enter and exit
 * fill the nearby-player list that the attack handler picks targets from.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RENNOTIA;
using RENNOTIA.OGAT;
using RENNOTIA.Util;

namespace RENNOTIA.OGAT {
public class NPCZombie : MonoBehaviour {
	enum State { WANDERING, ATTACK };

	State _state;
	public Vector3 _movDir = Vector3.zero;
	public int _actorLayer;
	public List<NetPlayer> _nearPlayers = new List<NetPlayer>();
	public float _counter;
	public int myID = -1;
	/// <summary>
	/// Counts attack steps left before the chase is dropped; it is reset to 500 on each sighting
	/// and falls by one per physics step.
	/// </summary>
	public float angry;
	/// <summary>
	/// The NPC keeps steering here after losing sight of the target, until angry reaches zero.
	/// </summary>
	Vector3 lastEnemyPos = Vector3.zero;

	void OnEnable() {
		_actorLayer = LayerMask.NameToLayer("actors");
		int myValue = NPCSync.instance.registerNPC(this);
		if(Network.isServer) {
			myID = myValue; 
			// Buffered, so peers that join later also receive the ID.
			networkView.RPC("setID", RPCMode.AllBuffered, myValue);
		}
	}

	[RPC]
	void setID(int newID) {
		Debug.LogWarning("Ricevo ID dal server: " + newID);
		myID = newID;
	}

	void FixedUpdate() {
		_counter += Time.fixedDeltaTime;

		switch(_state) {
			case State.WANDERING:
			_handleWandering();
			break;
			case State.ATTACK:
			_handleAttack();
			break;
		}
	}

	void _handleWandering() {
		if(_counter > 5.0f) {
			// Subtracting instead of zeroing keeps the leftover time, so direction changes stay
			// five seconds apart.
			_counter -= 5;
			_movDir.x = Mathf.Lerp(_movDir.x, UnityEngine.Random.value * 2.0f -1.0f, .5f);
			_movDir.z = Mathf.Lerp(_movDir.z, UnityEngine.Random.value * 2.0f -1.0f, .5f);
			_movDir.Normalize();
		}
		rigidbody.AddForce(_movDir * 20);

		float heading = Utils.computeActorHeading(_movDir);
		if (heading > 360)
			heading -= 360;
		if (heading < 0)
			heading += 360;
		rigidbody.rotation = Quaternion.Lerp(rigidbody.rotation, Quaternion.Euler(0,heading,0), 0.025f);

		
		if(_nearPlayers.Count > 0) {
			_state = State.ATTACK;
		}
	}
	
	void _handleAttack() {
		angry--;
		Vector3 closest = Vector3.zero;
		float lastMag = float.PositiveInfinity;
		// Drops players destroyed since entering the trigger, so p.actor below is not null.
		_nearPlayers.RemoveAll(np => np == null || np.actor == null);
		foreach(NetPlayer p in _nearPlayers) {
			Vector3 diff = p.actor.transform.position - rigidbody.position;
			float nowMag = diff.magnitude;
			if(nowMag < lastMag) {
				float dot = Vector3.Dot(transform.forward, diff.normalized);
				// A player counts only within 3 units, or when in front of the NPC (positive dot
				// with forward).
				if(nowMag < 3 || dot > 0) {
					lastMag = nowMag;
					closest = p.actor.transform.position;
					lastEnemyPos = closest;
					angry = 500;
				}
			}
		}
		if(angry <= 0) {
			lastEnemyPos = Vector3.zero;
			_state = State.WANDERING;
		}
		else {
			Debug.DrawLine(rigidbody.position, lastEnemyPos, Color.red);
			Vector3 dir = lastEnemyPos - rigidbody.position;
			float magnitude = dir.magnitude;
			dir.Normalize();

			float heading = Utils.computeActorHeading(dir);			
			if (heading > 360)
				heading -= 360;
			if (heading < 0)
				heading += 360;
			rigidbody.rotation = Quaternion.Lerp(rigidbody.rotation, Quaternion.Euler(0,heading,0), 0.05f);
			
			_movDir = dir;
			// No force is applied within 0.2 units of the target position.
			if(magnitude > .2f) {
				rigidbody.AddForce(_movDir * 50);
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		if(other.gameObject.layer == _actorLayer) {
			// The collider sits on a child of the player, so NetPlayer is looked up on its parent.
			NetPlayer p = other.gameObject.transform.parent.GetComponent<NetPlayer>();
			if(p != null) {
				_nearPlayers.Add(p);
			}
		}
	}

	void OnTriggerExit(Collider other) {
		if(other.gameObject.layer == _actorLayer) {
			NetPlayer p = other.gameObject.transform.parent.GetComponent<NetPlayer>();
			if(p != null) {
				_nearPlayers.Remove(p);
			}
		}
	}
}
}
