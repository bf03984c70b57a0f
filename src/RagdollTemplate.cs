/*
 * Publishes its latest awakened or enabled instance as the static template that RagdollSetup
 * copies from.
 */
using UnityEngine;

public class RagdollTemplate : MonoBehaviour {
	public static RagdollTemplate instance = null;

	void Awake() {
		instance = this;
	}
	void OnEnable() {
		instance = this;
	}
}
