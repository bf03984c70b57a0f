/*
 * Holds the most recently awakened or enabled instance in a static field and keeps a list of
 * registered zombie NPCs; registerNPC returns the list size after adding, so the first NPC gets 1.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RENNOTIA.OGAT {
public class NPCSync : MonoBehaviour {
	public List<NPCZombie> npcList = new List<NPCZombie>();

	public static NPCSync instance;

	void Awake() {
		instance = this;
	}

	void OnEnable() {
		instance = this;
	}

	public int registerNPC(NPCZombie npc) {
		Debug.Log ("Registering NPC: " + npc.name);
		npcList.Add(npc);

		return npcList.Count;
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
	}
}}
