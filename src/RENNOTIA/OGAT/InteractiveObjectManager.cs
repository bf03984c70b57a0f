/*
 * Keeps every InteractiveObject that registers and finds one by id with a linear search. The first
 * match wins, and an unknown id logs an error and returns null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RENNOTIA.OGAT {
	public class InteractiveObjectManager : MonoBehaviour {
		
		public List<InteractiveObject> objects = new List<InteractiveObject>();
		
		public void register(InteractiveObject obj) {
			objects.Add(obj);
		}
		
		public InteractiveObject find(string id) {
			foreach(InteractiveObject obj in objects) {
				if(obj.id == id) return obj;
			}
			
			Debug.LogError("InteractiveObject not found with id "+id);
			return null;
		}
	}
}
