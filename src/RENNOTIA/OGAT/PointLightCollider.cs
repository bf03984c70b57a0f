/*
 * Keeps Actor.inLight as a count of the lights that are on and whose range covers the actor. A
 * trigger sphere just inside the light's range adds or removes actors as they enter or exit.
 * onLightStateChange adjusts every tracked actor when the light is switched. PlayerInput reads
 * this count to decide whether invisibility may be toggled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RENNOTIA.OGAT {
	public class PointLightCollider : MonoBehaviour {
		SphereCollider coll;
		int _actorLayer;

		List<Actor> lightedActors = new List<Actor>();

		void OnEnable() {
			_actorLayer = LayerMask.NameToLayer("actors");
			if(coll == null) coll = gameObject.AddComponent<SphereCollider>();
			coll.isTrigger = true;
			// The radius is 0.1 smaller than the light's range. For example, a range of 10 gives a
			// trigger radius of 9.9.
			coll.radius = light.range - 0.1f;
		}

		void OnDisable() {
			// Decrements only if the light is on now.
			foreach(var actor in lightedActors) {
				if(light.enabled) actor.inLight--;
			}
			lightedActors.Clear();
		}

		/// <summary>
		/// This must be called on every light switch. Actors are tracked even while the light is
		/// off, so they can be counted once it turns on.
		/// </summary>
		public void onLightStateChange(bool on) {
			if(on) {
				foreach(var actor in lightedActors) {
					actor.inLight++;
				}
			}
			else {
				foreach(var actor in lightedActors) {
					actor.inLight--;
				}
			}
		}

		void OnTriggerEnter(Collider other) {
			if(other.gameObject.layer == _actorLayer) {
				var actor = other.gameObject.GetComponent<Actor>();
				if(actor != null) {
					if(light.enabled) actor.inLight++;
					// The actor is listed whether or not the light is on.
					lightedActors.Add(actor);
				}
			}
		}

		void OnTriggerExit(Collider other) {
			if(other.gameObject.layer == _actorLayer) {
				var actor = other.gameObject.GetComponent<Actor>();
				if(actor != null) {
					if(light.enabled) actor.inLight--;
					lightedActors.Remove(actor);
				}
			}
		}
	}
}
